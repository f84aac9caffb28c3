/*
 * Declares pasting text through the clipboard, which returns a bool.
 */
namespace Valvirel.Library.Extensions
{
    public interface ISystemCallsClipboard
    {
        bool PasteTextUsingClipboard(string text);
    }
}
