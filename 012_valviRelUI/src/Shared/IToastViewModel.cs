/*
 * Declares a toast with heading, message, theme, width and settable offsets. Display takes its
 * heading, message and theme, and two further methods either close it after a configured time or
 * keep it open.
 */
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace valviRel.UI.Shared
{
    public interface IToastViewModel
    {
        string Heading { get; }
        string Message { get; }
        bool ShouldDisplay { get; }
        ToastTheme Theme { get; }
        double Width { get; }
        double HorizontalOffset { get; set; }
        double VerticalOffset { get; set; }
        void CloseAutomaticallyAfterConfiguredTime();
        void Display(string heading, string message, ToastTheme theme);
        void KeepOpenIndefinitely();
    }
}
