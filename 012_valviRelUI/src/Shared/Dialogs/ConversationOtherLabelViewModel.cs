/*
 * Dialog view model with a fixed title and primary button text plus settable OtherLabelText and
 * SecondaryButtonText, both null until assigned; the chosen button is recorded through
 * BaseDialogViewModel.
 */
namespace valviRel.UI.Shared.Dialogs
{
    public class ConversationOtherLabelViewModel : BaseDialogViewModel, IConversationOtherLabelViewModel
    {
        public ConversationOtherLabelViewModel(string title, string primaryButtonText)
        {
            Title = title;
            PrimaryButtonText = primaryButtonText;
        }

        public string Title { get; }

        public string OtherLabelText { get; set; }

        public string PrimaryButtonText { get; }

        public string SecondaryButtonText { get; set; }
    }
}
