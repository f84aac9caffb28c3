using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Services.AmbientScribe.Dto.Inbound;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers
{
    /// <summary>
    /// Handles messages of type <see cref=" UpdateHotkeyMessageCommand"/>  in the Scribe stream. 
    /// It parses incoming hotkey strings from Scribe, converts them to global hotkey commands, and 
    /// passes them to a global hotkey service which will register interest in these global hotkeys.
    /// </summary>
    public class UpdateHotkeyMessageHandler : ScribeMessageHandlerBase<UpdateHotkeyMessageCommand>, IUpdateHotkeyMessageHandler
    {
        private IGlobalHotkeyService _hotkeyService;
        
        public UpdateHotkeyMessageHandler(IGlobalHotkeyService hotkeyService)
        {
            _hotkeyService = hotkeyService;
        }

        protected override Task HandleMessageCore(UpdateHotkeyMessageCommand request)
        {
            // Each hotkey is parsed on its own, so a bad or blank string for one leaves the other
            // still applied.
            _ParseAndSetHotkey(request.PasteTranscriptHotkey, HotkeyCommand.TransferDictationContent);
            _ParseAndSetHotkey(request.RecordingHotkey, HotkeyCommand.StartStopDictation);

            return Task.CompletedTask;
        }

        private void _ParseAndSetHotkey(string hotkeyString, HotkeyCommand hotkeyType)
        {
            // A blank string means no change is requested, so the hotkey already registered stays
            // as it is.
            if (hotkeyString.IsNullEmptyOrWhiteSpace())
            {
                return;
            }

            // Parsing ignores case, so "f9" and "F9" both map to Key.F9. Enum.TryParse also
            // accepts numeric strings, so "5" turns into whatever Key has value 5.
            if (Enum.TryParse<Key>(hotkeyString, true, out var hotkey))
            {
                _hotkeyService.SetHotkey(hotkeyType, hotkey);
                return;
            }

            // A failed parse only logs a warning, and the message still completes successfully.
            Log.Warning("Failed to parse hotkey '{HotkeyString}' for type '{HotkeyType}'", hotkeyString, hotkeyType);
        }
    }
}
