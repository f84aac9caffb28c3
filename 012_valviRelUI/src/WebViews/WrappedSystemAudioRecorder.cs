/*
 * Wraps a system audio recorder so that it can be started and stopped repeatedly behind one stable
 * object. Each start builds a fresh inner recorder whose web messages are re-raised as this
 * wrapper's OnSendMessageToWeb event.
 */
using System;
using Tandem.Audio;
using Serilog.Extensions.Logging;
using Serilog;
using Serilog.Events;
using Valvirel.Library.Extensions;

namespace valviRel.UI.WebViews
{
    public class WrappedSystemAudioRecorder : IWrappedSystemAudioRecorder, IDisposable
    {
        /// <summary>
        /// Either the current recorder or null after a stop.
        /// </summary>
        private SystemAudioRecorder _systemAudioRecorder;
        public event EventHandler<object> OnSendMessageToWeb;

        /// <summary>
        /// A new recorder is created on every start. If a start comes in while recording, the
        /// previous instance is disposed before being replaced.
        /// </summary>
        public void StartRecording()
        {
            StopRecording();
            // Bridges the global Serilog logger into the logger factory that the recorder expects.
            var serilogLoggerFactory = new SerilogLoggerFactory(Log.Logger);
            _systemAudioRecorder = new SystemAudioRecorder(serilogLoggerFactory);
            // Each new instance gets its own forwarding handler, so subscribers to the wrapper's
            // event keep receiving messages across restarts; the sender becomes this wrapper.
            _systemAudioRecorder.OnSendMessageToWeb += (_, message) =>
            {
                OnSendMessageToWeb?.Invoke(this, message);
            };

            // Start errors go through PerformSafe.Action with an Error-level message, and the new
            // instance stays assigned.
            PerformSafe.Action(
                () =>
                {
                    _systemAudioRecorder.StartRecording();
                },
                "[Scribe][SwitchSystemAudioRecording] Error starting system audio recorder",
                LogEventLevel.Error
            );
        }

        public void StopRecording()
        {
            // Safe to call repeatedly or before any start, because of the null-conditional call.
            _systemAudioRecorder?.Dispose();
            _systemAudioRecorder = null;
        }

        public void Dispose()
        {
            // Disposes whichever recorder is current; if none was ever started, there is nothing
            // to dispose.
            _systemAudioRecorder?.Dispose();
        }
    }
}
