/*
 * Contract for sending scheduled patient messages. It holds an immutable list of scheduled message
 * editors, with AddMessage for adding another, and a template selector for them. A separate
 * quick-reply path has its own advice message and template selector. Assignee selection, codes
 * display, an optional contact-method selector with its list and settable choice, a spinner flag
 * and a send bar complete it.
 */
using valviRel.UI.MessagePatient.Compose;
using System.Collections.Immutable;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.MessagePatient
{
    public interface IPatientMessagesViewModel : IPatientSenderViewModel
    {
        MessageTemplateSelectorViewModel TemplateSelector { get; }
        ImmutableArray<IScheduledMessageEditorViewModel> ScheduledMessages { get; }
        ISelectAssigneeViewModel AssignTo { get; }
        ICommand AddMessage { get; }
        bool ShowSpinner { get; set; }
        bool ShowCodesMessage { get; }
        ImmutableArray<string> CodeDescriptions { get; }
        bool ShowContactMethodSelector { get; }
        ImmutableArray<ContactMethodListItem> AllContactMethods { get; }
        ContactMethodListItem SelectedContactMethod { get; set; }
        IAdviceMessageViewModel QuickReplyAdviceMessage { get; }
        MessageTemplateSelectorViewModel QuickReplyTemplateSelector { get; }
        ISendBarViewModel SendBar { get; }
    }
}
