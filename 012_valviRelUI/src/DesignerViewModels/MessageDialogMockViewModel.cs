/*
 * Supplies a message dialog's title, message and primary caption as constants for the designer.
 * Only SecondaryButtonText can change; it starts at "Cancel". CustomDialogMockViewModel uses this
 * class as its content.
 */
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using ReactiveUI;
using System.Reactive;

namespace valviRel.UI.DesignerViewModels
{
    public class MessageDialogMockViewModel : ViewModelBase, IMessageDialogViewModel
    {
        public string Title => "Message dialog title";
        public string Message => "A message to display to the user with one or two buttons that can be clicked!!!";
        public string PrimaryButtonText => "Confirm";
        public string SecondaryButtonText { get; set; } = "Cancel";
    }
}
