/*
 * Dialog view model with a fixed title, message and primary button text; SecondaryButtonText is
 * settable and null until assigned, and the chosen button is recorded through BaseDialogViewModel.
 */
namespace valviRel.UI.Shared.Dialogs
{
    public class MessageDialogViewModel : BaseDialogViewModel, IMessageDialogViewModel
    {
        public MessageDialogViewModel(string title, string message, string primaryButtonText)
        {
            Title = title;
            Message = message;
            PrimaryButtonText = primaryButtonText;
        }

        public string Title { get; }

        public string Message { get; }

        public string PrimaryButtonText { get; }

        public string SecondaryButtonText { get; set; }
    }
}
