/*
 * Gives the designer fixed text for a dialog that collects an outcome label. OtherLabelText starts
 * null and SecondaryButtonText starts as "Cancel"; both are settable.
 */
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using ReactiveUI;
using System.Reactive;

namespace valviRel.UI.DesignerViewModels
{
    public class ConversationOtherLabelMockViewModel : ViewModelBase, IConversationOtherLabelViewModel
    {
        public string Title => "Enter outcome";
        public string OtherLabelText { get; set; }
        public string PrimaryButtonText => "Save";
        public string SecondaryButtonText { get; set; } = "Cancel";
    }
}
