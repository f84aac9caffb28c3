/*
 * Serves both the patient-messages and patient-sender interfaces with sample data: one scheduled
 * message editor, a mock assignee picker, a contact method and a send bar. The quick-reply advice
 * message is taken from that single editor, so both bindings reach the same advice object. The
 * template selectors, the add command and the send button are never assigned and stay null.
 */
using System.Collections.Immutable;
using System.Linq;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientMessagesMockViewModel : IPatientMessagesViewModel, IPatientSenderViewModel
	{
		public PatientMessagesMockViewModel()
		{
			ScheduledMessages = ImmutableArray.Create<IScheduledMessageEditorViewModel>(new ScheduledMessageEditorMockViewModel());
			// Depends on the array built above holding an editor. On an empty array FirstOrDefault
			// gives null, and reading AdviceMessage from it would throw.
			QuickReplyAdviceMessage = ScheduledMessages.FirstOrDefault().AdviceMessage;
		}

		public MessageTemplateSelectorViewModel TemplateSelector { get; }
		public MessageTemplateSelectorViewModel QuickReplyTemplateSelector { get; }
		public ISelectAssigneeViewModel AssignTo { get; } = new SelectAssigneeMockViewModel();
		public ImmutableArray<IScheduledMessageEditorViewModel> ScheduledMessages { get; }
		public System.Windows.Input.ICommand AddMessage { get; }
		public bool ShowCodesMessage { get; }
		public bool ShowSingleMessage { get; } = true;
		public ImmutableArray<string> CodeDescriptions { get; } = ImmutableArray<string>.Empty;
		public bool ShowContactMethodSelector { get; } = true;
		/// <summary>
		/// The option list is empty, while SelectedContactMethod below is still set to an item that
		/// is not among these options.
		/// </summary>
		public ImmutableArray<ContactMethodListItem> AllContactMethods { get; } = ImmutableArray<ContactMethodListItem>.Empty;
		public ContactMethodListItem SelectedContactMethod { get; set; } = new ContactMethodListItemMockViewModel();
		public IAdviceMessageViewModel QuickReplyAdviceMessage { get; set; }
		public ISendBarViewModel SendBar { get; } = new SendBarMockViewModel();

		public bool ShowSpinner { get; set; }
		public PatientAdviceButtonViewModel SendMessage { get; }
	}
}
