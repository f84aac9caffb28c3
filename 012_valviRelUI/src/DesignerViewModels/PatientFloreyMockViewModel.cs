/*
 * Supplies fixed values for a questionnaire-sending message form. It inherits the send flow from
 * PatientSenderViewModel. The constructor fills the message text parts, the attachment, the brush,
 * the template selector and two schedule rows. The overridden send always succeeds at once, and
 * the profanity check always returns false.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientServices;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientFloreyMockViewModel : PatientSenderViewModel, IPatientFloreyViewModel
	{
		public bool DelayCheckboxState { get; set; } = true;
		/// <summary>
		/// The constructor overwrites this initialiser, so readers see 143/600, not 100/612.
		/// </summary>
		public string TextMessageLetterInfoShort { get; } = "100/612";

		public ISearchableMenuViewModel FloreyTemplateSelectorModel { get; }
		public bool ShowCodesMessage { get; }
		public ImmutableArray<string> CodeDescriptions { get; }
		public string TextMessageGeneratedHeader { get; set; }
		public string TextMessageBody { get; set; }
		public string TextMessageGeneratedLinks { get; }
		public string TextMessageSignoff { get; set; }
		public Brush TextMessageLetterInfoBrush { get; }
		public string TextMessageTail { get; }
		public override ISendBarViewModel SendBar { get; } = new SendBarMockViewModel();
		/// <summary>
		/// Starts as the fixed sample item from ContactMethodListItemMockViewModel. It is settable,
		/// so a binding can replace it.
		/// </summary>
		public ContactMethodListItem SelectedContactMethod { get; set; } = new ContactMethodListItemMockViewModel();

		public bool IsTemplateEmpty => false;
		public bool ShowScheduleDates => true;
		public ImmutableArray<FloreyScheduleViewModel> ScheduleDates { get; }
		/// <summary>
		/// This command is null while ShowAddDateHyperlink is true.
		/// </summary>
		public ICommand AddNewScheduleDate => null;
		public bool ShowAddDateHyperlink => true;
		public AttachmentViewModel AttachmentLink { get; }
		
		public bool DelayCheckboxVisibility => true;
		
		public string DelayMessageText => "Delay this message until 9am tomorrow";
		
		public string DelayMessageHoverText => "Weekend delay";

		/// <summary>
		/// Completes synchronously with a succeeded Result and no awaiting or side effects.
		/// </summary>
		protected override Task<Result> _Send() => Task.FromResult(Result.Succeed());
		protected override bool _MessageContainsProfaneLanguage() => false;

		public CornerRadius MessageBoxCornerRadius => new CornerRadius(4);

		/// <summary>
		/// The base class receives default for its first four arguments, a pre-send callback that
		/// returns default, and an observable that emits true once. It also receives the
		/// design-time scheduler.
		/// </summary>
		public PatientFloreyMockViewModel() : base(default, default, default, default, new GetPreSendParams(() => default), AnalyticPropertyValue.AppOrigin.Desktop, Observable.Return(true), DesignTimeScheduler.Instance)
		{
			ShowCodesMessage = true;
			CodeDescriptions = ImmutableArray.Create("Did not attend");
			TextMessageGeneratedHeader = "Please DO NOT reply to this email address as it will NOT be delivered to your healthcare provider";
			TextMessageBody = "Dear sir,\nYou are proper ill. Here's a florey";
			TextMessageGeneratedLinks = "Please click the link: florey.example/help";
			AttachmentLink = AttachmentViewModel.CreateFloreyAttachment();
			TextMessageSignoff = "All the best.";
			TextMessageLetterInfoShort = "143/600";
			TextMessageTail = "Blackwell and Partners Surgery";
			TextMessageLetterInfoBrush = BrushesHelper.Green.Intensity100;
			FloreyTemplateSelectorModel = new SearchableMenuMockViewModel();
			// DateTime.Now is read separately for each row. The two send dates are now and nine
			// days from now, so the second always sits nine days ahead.
			ScheduleDates = new[] { _CreateSchedule(DateTime.Now), _CreateSchedule(DateTime.Now.AddDays(9)) }.ToImmutableArray();
		}

		/// <summary>
		/// Both the creation time and the short-send-time formatter read DateTime.Now at their own
		/// moment. A row built today shows "now" for the first date, and the second shows a
		/// nine-day gap. The other arguments are default, 0 and empty actions.
		/// </summary>
		private static FloreyScheduleViewModel _CreateSchedule(DateTime sendDate) => new FloreyScheduleViewModel(default, DateTime.Now, sendDate,
			_ => HumanFriendlyTimeSpan.GetShortSendTime(_, DateTime.Now), Actions.Empty, 0, Actions.Empty);

		/// <summary>
		/// There is always an empty array. QuickReplyTemplateSelector below is never assigned, so
		/// it stays null.
		/// </summary>
		public ImmutableArray<ContactMethodListItem> AllContactMethods => ImmutableArray<ContactMethodListItem>.Empty;
		public MessageTemplateSelectorViewModel QuickReplyTemplateSelector { get; }
		/// <summary>
		/// This is expression-bodied, so each read builds a new SelectAssigneeMockViewModel. No
		/// instance persists between reads.
		/// </summary>
		public ISelectAssigneeViewModel AssignTo => new SelectAssigneeMockViewModel();
	}
}
