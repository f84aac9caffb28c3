/*
 * Commands that a global hotkey can trigger, used by IGlobalHotkeyService.
 */
namespace valviRel.ServiceLayer.Services
{
    public enum HotkeyCommand
    {
        StartStopDictation,
        TransferDictationContent
    }
}
