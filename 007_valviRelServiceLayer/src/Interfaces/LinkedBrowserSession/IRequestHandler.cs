/*
 * Declares a handler that exposes outbound native-to-web messages as an observable, tagged with
 * its inbound message type.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IRequestHandler
    {
        IObservable<NativeToWebMessage> GetObservableMessages();

        WebToNativeMessageType MessageType { get; }
    }
}
