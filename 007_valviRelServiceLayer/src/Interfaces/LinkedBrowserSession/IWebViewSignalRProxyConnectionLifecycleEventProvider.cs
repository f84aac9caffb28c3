/*
 * Declares an observable of SignalR lifecycle event responses for the web view's proxied
 * connection.
 */
using System;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWebViewSignalRProxyConnectionLifecycleEventProvider
    {
        IObservable<SignalRLifecycleEventsResponse> ConnectionState();
    }
}
