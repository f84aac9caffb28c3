/*
 * Contract for a disposable audio recorder with start and stop calls. It raises OnSendMessageToWeb
 * with an object payload.
 */
using System;

namespace valviRel.UI.WebViews
{
    public interface IWrappedSystemAudioRecorder : IDisposable
    {
        event EventHandler<object> OnSendMessageToWeb;
        void StartRecording();
        void StopRecording();
    }
}
