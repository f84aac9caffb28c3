/*
 * Contracts for dialog view models. There is a result holder built on the MahApps
 * MessageDialogResult, and two content shapes that share a title and two button labels. One shape
 * adds a message and the other adds editable other-label text.
 */
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.Shared.Dialogs
{
    public interface IBaseDialogViewModel
    {
        MessageDialogResult? Result { get; }
        void SetResult(MessageDialogResult result);
    }

    public interface IMessageDialogViewModel
    {
        string Title { get; }
        string Message { get; }
        string PrimaryButtonText { get; }
        string SecondaryButtonText { get; set; }
    }

    public interface IConversationOtherLabelViewModel
    {
        string Title { get; }
        string OtherLabelText { get; set; }
        string PrimaryButtonText { get; }
        string SecondaryButtonText { get; set; }
    }
}
