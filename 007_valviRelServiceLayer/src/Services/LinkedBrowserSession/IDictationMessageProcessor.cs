/*
 * A disposable dictation message processor that publishes close-window requests as strings and
 * accepts transfer and recording-toggle requests.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public interface IDictationMessageProcessor : IMessageProcessor, IDisposable
    {
        IObservable<string> GetObservableCloseWindow();
        void OnTransferRequested();
        void OnToggleRecordingRequested();
    }
}
