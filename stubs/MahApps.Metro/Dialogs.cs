// Stand-in for MahApps.Metro's dialog types (not served here): the results, styles and settings
// the UI hands its own dialog window, and the dialog-opened event it listens to.
namespace MahApps.Metro.Controls.Dialogs
{
    public enum MessageDialogResult
    {
        Canceled,
        Negative,
        Affirmative
    }

    public enum MessageDialogStyle
    {
        Affirmative,
        AffirmativeAndNegative
    }

    public class MetroDialogSettings
    {
        public string AffirmativeButtonText { get; set; } = "OK";
        public string NegativeButtonText { get; set; } = "Cancel";
        public double DialogMessageFontSize { get; set; } = double.NaN;
        public MessageDialogResult DefaultButtonFocus { get; set; } = MessageDialogResult.Negative;
        public MessageDialogResult DialogResultOnCancel { get; set; } = MessageDialogResult.Canceled;
    }

    public class DialogStateChangedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The UI shows its dialogs in its own windows, not as overlays, so nothing here raises
    /// DialogOpened.
    /// </summary>
    public static class DialogManager
    {
        public static event EventHandler<DialogStateChangedEventArgs> DialogOpened;
    }
}
