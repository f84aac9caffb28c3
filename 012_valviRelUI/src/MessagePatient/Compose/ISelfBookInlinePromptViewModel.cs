using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// The inline prompt offering a booking link while a message is composed.
    /// </summary>
    public interface ISelfBookInlinePromptViewModel
    {
        bool ShowExperiment { get; }
        ICommand ClosePrompt { get; }
        ICommand AddBookingLink { get; }
        ImageSource CloseIcon { get; }
        ImageSource CloseIconHover { get; }
    }
}
