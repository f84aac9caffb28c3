/*
 * A disposable ambient scribe message processor that publishes whether system audio should be
 * recorded.
 */
using System;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public interface IAmbientScribeMessageProcessor : IMessageProcessor, IDisposable
    {
        IObservable<bool> GetObservableShouldRecordSystemAudio();
    }
}
