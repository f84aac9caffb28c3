/*
 * Florey sender contract, building on the text-message sender. A searchable menu picks the Florey
 * template, and IsTemplateEmpty, ShowCodesMessage and CodeDescriptions report what the selection
 * carries. Schedule dates form an immutable list of view models, with an add command and a flag
 * for the add-date hyperlink. A delay checkbox has its own visibility, settable state and message
 * with hover text. The contract also exposes a spinner, the message box corner radius, a send bar,
 * a quick-reply template selector, contact methods with a settable selection, and an assignee
 * selector.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public interface IPatientFloreyViewModel : IMessagePatientSenderViewModel
    {
        ISearchableMenuViewModel FloreyTemplateSelectorModel { get; }
        bool IsTemplateEmpty { get; }
        bool ShowCodesMessage { get; }
        ImmutableArray<string> CodeDescriptions { get; }
        bool ShowScheduleDates { get; }
        ImmutableArray<FloreyScheduleViewModel> ScheduleDates { get; }
        ICommand AddNewScheduleDate { get; }
        bool ShowAddDateHyperlink { get; }
        AttachmentViewModel AttachmentLink { get; }
        bool DelayCheckboxVisibility { get; }
        bool DelayCheckboxState { get; set; }
        string DelayMessageText { get; }
        string DelayMessageHoverText { get; }
        bool ShowSpinner { get; set; }
        CornerRadius MessageBoxCornerRadius { get; }
        ISendBarViewModel SendBar { get; }
        MessageTemplateSelectorViewModel QuickReplyTemplateSelector { get; }
        ImmutableArray<ContactMethodListItem> AllContactMethods { get; }
        ContactMethodListItem SelectedContactMethod { get; set; }
        ISelectAssigneeViewModel AssignTo { get; }
    }
}
