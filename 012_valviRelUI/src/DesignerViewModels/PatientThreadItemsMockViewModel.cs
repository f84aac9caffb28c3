/*
 * Builds a fixed set of patient-thread items and constant flags that a XAML view can bind to
 * through IPatientThreadItemsViewModel, with no service calls. The constructor calls CreateItems
 * once, and the result is exposed as Items. CreateItems first makes the raw thread entities
 * (users, SMS, email, NHS App message) with the second group of private helpers. It then wraps
 * each entity in a ThreadItemViewModel through the first group of helpers. Every callback handed
 * to ThreadItemViewModel is a lambda that returns an already completed task. Each generated id
 * comes from _GenId, so the ids differ on every run.
 */
using System;
using System.Linq;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.UI.PatientThread;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientThreadItemsMockViewModel : IPatientThreadItemsViewModel
	{
		/// <summary>
		/// Evaluated on every access, so two reads give two different GUID strings; for example,
		/// _CreateFlorey gets separate ids for its user group and its thread entry.
		/// </summary>
		static string _GenId => Guid.NewGuid().ToString();
		
		/// <summary>
		/// Icon is resolved once, when the instance is created, from the "Line.Calendar" SVG key
		/// and tinted with BrushesHelper.Purple130.
		/// </summary>
		public ImageSource BehaviourChangePillIcon { get; } = SvgIconsHelper.GetIcon("Line.Calendar", BrushesHelper.Purple130);
		
		/// <summary>
		/// Both commands are RelayCommands over Actions.Empty, so binding a button to them executes
		/// that delegate and nothing else.
		/// </summary>
		public ICommand ClickBehaviourChangeOpenCompose { get; } = new RelayCommand(Actions.Empty);
		
		public ICommand ClickBehaviourChangeComposeDismissThreadItem { get; } = new RelayCommand(Actions.Empty);
		
		public PatientThreadItemsMockViewModel()
		{
			// Items is get-only, so it must be set here; building it calls a static method and
			// reads no instance state.
			Items = CreateItems();
			// Empty rather than default, so a binding that enumerates the labels sees zero items.
			ConversationOutcomeLabels = ImmutableArray<PatientThreadLabelViewModel>.Empty;
		}

		public ImmutableArray<ThreadItemViewModel> Items { get; }

		/// <summary>
		/// These three flags are constants: the behaviour-change item is always shown, and saving
		/// and outcome selection are always off.
		/// </summary>
		public bool IsBehaviourChangeThreadItemVisible => true;
		public ImmutableArray<PatientThreadLabelViewModel> ConversationOutcomeLabels { get; }

		public bool IsSavingConversationLabel => false;

		public bool ShowSelectOutcomeTemplate => false;

		public Uri ConversationLabelLearnMoreUri { get; }

		public ImmutableArray<ICommand> TicketLabelButton { get; }

		/// <summary>
		/// Public and static, so other code can get the same item list without an instance; every
		/// call builds fresh view models and new GUIDs.
		/// </summary>
		public static ImmutableArray<ThreadItemViewModel> CreateItems()
		{
			// The helpers index this array up to [3], so it needs at least four users: [0] is the
			// note author, [1] the message sender, and [1]–[3] are tagged.
			var allUsers = new[]
				{_CreateUser("1", "Dr Big Lad", "staff.one@mail.example"), _CreateUser("2", "Nurse Maggy McFee", "nurse.two@mail.example"), _CreateUser("3", "Mr Brian Bone", "staff.one@mail.example"), _CreateUser("4", "Miss Puddle Duck", "user.four@mail.example")};
			// twoDaysAgo is today minus 2 days, and yesterday is assigned today itself. The later
			// values are 3, 4, 5 and 6 days after today.
			var today = DateTime.Today;
			var twoDaysAgo = today.AddDays(-2);
			var yesterday = today;
			var tomorrow = today.AddDays(3);
			var tomorrow2 = today.AddDays(4);
			var tomorrow3 = today.AddDays(5);
			var tomorrow4 = today.AddDays(6);
			// Each message entity takes its thread time from the date passed in and sets its
			// content time one day later, so sms1 (two days ago) has content dated yesterday.
			var sms1 = _CreateSms(allUsers, twoDaysAgo);
			var sms2 = _CreateSms(allUsers, yesterday);
			var sms3 = _CreateSms(allUsers, tomorrow);
			var sms5 = _CreateSms(allUsers, tomorrow4);
			var email = _CreateEmail(allUsers, yesterday);
			var nhsAppMessage = _CreateNhsAppMessage(allUsers, tomorrow4);
			// Each date group starts with an information date line. Only the first line passes
			// isFirstItem, and only the line for the yesterday variable shows the new-message
			// line. Items are listed in the order they are shown, and sms2 appears twice on
			// purpose.
			return new[]
			{
				_CreateInformationDateLine(twoDaysAgo, false, isFirstItem: true),
				_CreateNoteItem(allUsers, twoDaysAgo),
				
				_CreateInformationDateLine(yesterday, true),
				_CreateSms(sms2, false),
				_CreateEmail(email, hasLinkedVideoNote: true),
				_CreateVideoFromEmail(allUsers.First(), email, yesterday),
				_CreateNoteItem(allUsers, yesterday),
				_CreateSms(sms2, false),
				_CreateNoteItem(allUsers, yesterday),
				_CreateNoteItem(allUsers, yesterday, true),
				
				_CreateInformationDateLine(tomorrow, false),
				_CreateNoteActionItem(allUsers, tomorrow),
				_CreateNoteItem(allUsers, tomorrow, true),
				_CreateNoteTextOnly(allUsers.Last(), tomorrow.AddHours(1), "This is a note with text only"),
				_CreateNoteTextOnly(allUsers.First(), tomorrow.AddHours(12), "This is another note with text only"),
				_CreateSms(sms3, false),
				
				_CreateFailedDeliveryReceipt(allUsers.First(), tomorrow2, sms2),
				_CreateTicketAssigned(allUsers[0], allUsers[2], tomorrow2),
				_CreateSms(sms1, false),
				_CreateAsthmaFlorey(allUsers.First(), tomorrow3),
				_CreateCOPDFlorey(allUsers.First(), tomorrow3),
				_CreateMarkdownCOPDFlorey(allUsers.First(), tomorrow3),
				_CreateSms(sms5, true),
				_CreateVideo(allUsers.First(), sms5, tomorrow4),
				_CreateNhsAppMessage(nhsAppMessage)
			}.ToImmutableArray();
		}

		/// <summary>
		/// Wraps an SMS entity as a written-to-record item in multi-patient mode. Both callbacks
		/// finish at once, and the second one reports true.
		/// </summary>
		static ThreadItemViewModel _CreateSms(PatientThreadSMS sms, bool hasLinkedVideoNote = false, string videoUrl = null)
		{
			return ThreadItemViewModel.CreateSms(sms, hasLinkedVideoNote, _ => Task.CompletedTask, WriteToRecordState.Written, () => Task.FromResult(true), videoUrl: videoUrl, isInMultiPatientMode: true);
		}
		
		static ThreadItemViewModel _CreateEmail(PatientThreadEmail email, bool hasLinkedVideoNote = false, string videoUrl = null)
		{
			return ThreadItemViewModel.CreatePatientEmail(email, hasLinkedVideoNote, _ => Task.CompletedTask, WriteToRecordState.Written, () => Task.FromResult(true), videoUrl: videoUrl, isInMultiPatientMode: true);
		}

		/// <summary>
		/// No videoUrl is passed and the linked-video flag is fixed to false, unlike the SMS and
		/// email wrappers.
		/// </summary>
		static ThreadItemViewModel _CreateNhsAppMessage(PatientThreadNhsAppMessage nhsAppMessage)
		{
			return ThreadItemViewModel.CreateNhsAppMessage(nhsAppMessage, false, _ => Task.CompletedTask, WriteToRecordState.Written, () => Task.FromResult(true), isInMultiPatientMode: true);
		}

		/// <summary>
		/// Thin pass-through; isFirstItem defaults to false, so only the caller that marks the head
		/// of the list needs to set it.
		/// </summary>
		static ThreadItemViewModel _CreateInformationDateLine(
			DateTime date,
			bool showNewMessageLine,
			bool isFirstItem = false)
		{
			return ThreadItemViewModel.CreateInformationDateLine(date, showNewMessageLine, isFirstItem);
		}
		
		static PatientThreadUser _CreateUser(string id, string name, string email)
		{
			return new PatientThreadUser(id, name, email);
		}

		/// <summary>
		/// Sender is users[1] and the status is Delivered. Every SMS made here shares the server id
		/// "123", so the entities differ only by date.
		/// </summary>
		static PatientThreadSMS _CreateSms(PatientThreadUser[] users, DateTimeOffset day)
		{
			var content = new PatientThreadContentSMS(users[1],
				"Hello Mr Patient\nYou have all the Sepsis.\nPlease come in so we can apply the leeches.\nDr Olaf.",
				PatientThreadContentMessage.MessageDeliveryStatus.Delivered, day.AddDays(1), phoneNumber: "08987654321",
				medicalRecordWriteStatus: PatientThreadContentMessage.MedicalRecordWriteStatus.Written);
			return new PatientThreadSMS("123", day, content);
		}
		
		/// <summary>
		/// Same layout as the SMS helper but with Read status and a recipient address; the server
		/// id is "234".
		/// </summary>
		static PatientThreadEmail _CreateEmail(PatientThreadUser[] users, DateTimeOffset day)
		{
			var content = new PatientThreadContentEmail(users[1],
				"Hello Miss Patient\nWe need to have a video consultation to check your rash.\nPlease follow the link.\nDr Olaf.",
				PatientThreadContentMessage.MessageDeliveryStatus.Read, day.AddDays(1),
				to:"miss-patient@mail.example", medicalRecordWriteStatus: PatientThreadContentMessage.MedicalRecordWriteStatus.Written);
			return new PatientThreadEmail("234", day, content);
		}

		/// <summary>
		/// The server id "1337" and Read status are fixed. The content time is one day after the
		/// date passed in.
		/// </summary>
		static PatientThreadNhsAppMessage _CreateNhsAppMessage(PatientThreadUser[] users, DateTimeOffset day)
		{
			var content = new PatientThreadContentNhsAppMessage(users[1],
				"This is a message from beyond the beyond. Send by the NhsApp",
				PatientThreadContentMessage.MessageDeliveryStatus.Read, day.AddDays(1), medicalRecordWriteStatus: PatientThreadContentMessage.MedicalRecordWriteStatus.Written);
			return new PatientThreadNhsAppMessage("1337", day, content);
		}

		/// <summary>
		/// Builds a note by users[0] that tags users[1], [2] and [3] inside text segments. The note
		/// is timestamped one day before day, and the receipts are set relative to day.
		/// </summary>
		static ThreadItemViewModel _CreateNoteItem(PatientThreadUser[] users, DateTime day, bool showNoteInGroup = false)
		{
			// Text and tag segments alternate in reading order, so the tags appear inline between
			// the text lines.
			var segments = new NoteSegment[]
			{
				new NoteTextSegment("This Patient\nIs knacked.\n"), 
				new NoteTagSegment(users[1]),
				new NoteTextSegment("\nWhat do you think? "),
				new NoteTagSegment(users[2]),
				new NoteTextSegment(" "),
				new NoteTagSegment(users[3]),
			}.ToImmutableArray();
			// Read states: users[1] read it 3 minutes before day, users[2] read it 2 hours before
			// day, and users[3] has not read it, so the receipts show a mix.
			var note = new PatientThreadNote(
				string.Empty,
				day.AddDays(-1),
				new PatientThreadContentNote(
					users[0],
					false,
					segments,
					false,
					new []
					{
						new NoteUserState(user: users[1], requestsAction: false, read: true, readTimestamp: day.AddMinutes(-3),false, null),
						new NoteUserState(user: users[2], requestsAction: false, read: true, readTimestamp: day.AddHours(-2),false, null),
						new NoteUserState(user: users[3], requestsAction: false, read: false, readTimestamp: null,false, null),
					}.ToImmutableArray(),
					ImmutableArray<NoteUserGroupState>.Empty));
			var vm = _CreateFromNote(note, showNoteInGroup);
			// Calls FlipView on the receipts of the new view model before returning, so every item
			// from this helper has that call already applied.
			vm.ReadReceipts.FlipView();
			return vm;
		}

		/// <summary>
		/// Makes a single text segment with no user or group states, which gives the simplest note
		/// shape. Unlike the other note helpers, it uses date exactly as given.
		/// </summary>
		static ThreadItemViewModel _CreateNoteTextOnly(PatientThreadUser sender, DateTimeOffset date, string text)
		{
			var segments = new NoteSegment[]
			{
				new NoteTextSegment(text),
			}.ToImmutableArray();
			var note = new PatientThreadNote(
				string.Empty,
				date,
				new PatientThreadContentNote(
					sender,
					false,
					segments,
					false,
					ImmutableArray<NoteUserState>.Empty,
					ImmutableArray<NoteUserGroupState>.Empty));
			return _CreateFromNote(note, false);
		}

		/// <summary>
		/// Tags one user and gives that user's state the extra true flag and a timestamp two
		/// seconds before day, unlike the plain note helper, which passes false and null.
		/// </summary>
		static ThreadItemViewModel _CreateNoteActionItem(PatientThreadUser[] users, DateTime day)
		{
			var segments = new NoteSegment[]
			{
				new NoteTextSegment("Action this please "), 
				new NoteTagSegment(users[1]),
			}.ToImmutableArray();
			var note = new PatientThreadNote(
				string.Empty,
				day.AddDays(-1),
				new PatientThreadContentNote(
					users[0],
					false,
					segments,
					false,
					new[]
					{
						new NoteUserState(user: users[1], requestsAction: false, read: true, readTimestamp: day.AddMinutes(-3), true, day.AddSeconds(-2)),
					}.ToImmutableArray(),
					ImmutableArray<NoteUserGroupState>.Empty));
			return _CreateFromNote(note, false);
		}

		/// <summary>
		/// Shared by every note helper. showNoteInGroup defaults to false, and only the group-style
		/// calls in CreateItems set it.
		/// </summary>
		static ThreadItemViewModel _CreateFromNote(PatientThreadNote note, bool showNoteInGroup = false)
		{
			return ThreadItemViewModel.CreateNote(note, showNoteInGroup);
		}

		/// <summary>
		/// Links a failed-delivery receipt to an existing SMS through that SMS's ServerId. The
		/// given user is marked as needing to act and has not read it.
		/// </summary>
		static ThreadItemViewModel _CreateFailedDeliveryReceipt(PatientThreadUser currentUser, DateTime day, PatientThreadSMS linkedSms)
		{
			var link = PatientThreadContentMessageNoteLink.ForSmsNoteLink(
				new []
				{
					new NoteUserState(user: currentUser, requestsAction: true, read: false, readTimestamp: null, false, null),
				}.ToImmutableArray(),
				ImmutableArray<NoteUserGroupState>.Empty,
				messageId: linkedSms.ServerId);

			// The link needs its own fresh id; the SMS is passed again so the view model can show
			// the message that failed.
			var messageNoteLink = PatientThreadMessageNoteLink.CreateFailedDeliveryReceipt(_GenId, day, link);
			return ThreadItemViewModel.CreateSmsNoteLink(messageNoteLink, linkedSms, () => Task.FromResult(true));
		}

		/// <summary>
		/// Builds a questionnaire result whose first answer carries three attachments. The third
		/// attachment has a soft-delete event with a reason and the date.
		/// </summary>
		static ThreadItemViewModel _CreateAsthmaFlorey(PatientThreadUser currentUser, DateTime day)
		{
			var fileAttachments = new[]
			{
				new PatientThreadContentFlorey.PatientAttachment(_GenId),
				new PatientThreadContentFlorey.PatientAttachment(_GenId),
				new PatientThreadContentFlorey.PatientAttachment(_GenId,
					new PatientThreadContentFlorey.PatientAttachment.SoftDeleteEvent(currentUser, "Aliens ate it", day))
			}.ToImmutableArray();
			// The first response's record item gets the attachment count, 3 here, as its last
			// argument. The second response has no attachments but a question/answer pair to write
			// to the record.
			var responses = new[]
			{
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Question 1", "Answer 1", 0, true), fileAttachments,
					ImmutableArray.Create(
						new FloreyWriteToRecordItem(null, null, null, null, FloreyCodeWriteToRecordType.FileAttachment,
							fileAttachments.Length))),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Question 2", "Answer 2", 0, true),
					ImmutableArray.Create(
						new FloreyWriteToRecordItem(null, "Question 2", "Write To Record Answer 2", null,
							FloreyCodeWriteToRecordType.FileAttachment)))
			}.ToImmutableArray();
			// Passes a reference and no markdown, which meets the one-or-the-other check in
			// _CreateFlorey.
			var reference =
				new PatientThreadContentFlorey.FloreyReference("This is a reference for a Florey", "https://www.nhs.uk/");
			return _CreateFlorey("Asthma Questionnaire", currentUser, day, responses, reference);
		}

		/// <summary>
		/// Fourteen responses split into sections 0 to 3. Within section 0, only the CAT score line
		/// keeps the default bold; the other section 0 lines pass displayBold: false.
		/// </summary>
		static ThreadItemViewModel _CreateCOPDFlorey(PatientThreadUser currentUser, DateTime day)
		{
			var responses = new[]
			{
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("CAT score", "15")),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Frequency of cough", "1", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Phlegm on chest", "2", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Tightness of chest", "0", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("When out of breath", "3", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Limited by COPD at home", "3", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Quantity of sleep", "3", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Level of energy", "1", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("mMRC Grade", "3", 1)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Exacerbations in past 12 months", "2", 2)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Admissions due to exacerbations", "No", 2)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Smoking status", "Current status", 3)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("How much smoked", "10-19 cigarettes or equivalent per day", 3)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("How many years smoked", "20", 3))
			}.ToImmutableArray();
			// The reference text ends with a label and a colon, and the URL goes as its own
			// argument, so the link is shown after that text.
			var reference =
				new PatientThreadContentFlorey.FloreyReference(
					"MRC ≥ 3 - consider pulmonary rehabilitation referral" +
					"\n\nThe CAT score helps prioritise patient reviews and guides management considerations." +
					"\n- CAT <10 indicates low impact" +
					"\n- CAT 10-20 indicates medium impact" +
					"\n- CAT 20-30 indicates high impact" +
					"\n- CAT >30 indicates very high impact" +
					"\n\nFor further information on the intereptation of CAT, please refer to the following user guide: ",
					"https://www.catestonline.org/hcp-homepage/clinical-practice.html");
			return _CreateFlorey("COPD CAT Questionnaire", currentUser, day, responses, reference);
		}

		/// <summary>
		/// Uses the same responses as the COPD helper but supplies markdown instead of a reference,
		/// to test the markdown path.
		/// </summary>
		static ThreadItemViewModel _CreateMarkdownCOPDFlorey(PatientThreadUser currentUser, DateTime day)
		{
			var responses = new[]
			{
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("CAT score", "15")),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Frequency of cough", "1", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Phlegm on chest", "2", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Tightness of chest", "0", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("When out of breath", "3", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Limited by COPD at home", "3", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Quantity of sleep", "3", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Level of energy", "1", displayBold: false)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("mMRC Grade", "3", 1)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Exacerbations in past 12 months", "2", 2)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Admissions due to exacerbations", "No", 2)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("Smoking status", "Current status", 3)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("How much smoked", "10-19 cigarettes or equivalent per day", 3)),
				_CreateFloreyResponse(_CreateFloreyResponseDisplay("How many years smoked", "20", 3))
			}.ToImmutableArray();
			// Each "\\\n" in the C# source gives a backslash followed by a newline, which Markdown
			// renders as a hard line break. A "\n\n" starts a new paragraph, so each section is
			// its own block, and the answers within it sit on separate lines.
			var markdownMessage =
				"_A Markdown Patient Thread Florey Response:_" +
				"\n\n**CAT score : 15**" +
				"\\\nFrequency of cough : 1" +
				"\\\nPhlegm on chest : 2" +
				"\\\nTightness of chest : 0" +
				"\\\nWhen out of breath : 3" +
				"\\\nLimited by COPD at home : 3" +
				"\\\nQuantity of sleep : 3" +
				"\\\nLevel of energy : 1" +
				"\n\n**mMRC Grade : 3**" +
				"\n\nExacerbations in past 12 months : 2" +
				"\\\nAdmissions due to exacerbations : No" +
				"\n\nSmoking status : Current status" +
				"\\\nHow much smoked : 10-19 cigarettes or equivalent per day" +
				"\\\nHow many years smoked : 20" +
				"\n\n**Reference:**" +
				"\\\nMRC ≥ 3 - consider pulmonary rehabilitation referral"+
				"\\\nThe CAT score helps prioritise patient reviews and guides management considerations."+
				"\n- CAT <10 indicates low impact"+
				"\n- CAT 10-20 indicates medium impact"+
				"\n- CAT 20-30 indicates high impact"+
				"\n- CAT >30 indicates very high impact"+
				"\n\nFor further information on the interpretation of CAT, please refer to the [user guide](https://www.catestonline.org/hcp-homepage/clinical-practice.html)";
			return _CreateFlorey("COPD CAT Questionnaire", currentUser, day, responses, patientThreadMarkdown: markdownMessage);
		}

		/// <summary>
		/// Three overloads fill in empty arrays for any attachments or record items the caller
		/// leaves out, so every Response gets non-default arrays.
		/// </summary>
		static PatientThreadContentFlorey.Response _CreateFloreyResponse(
			PatientThreadContentFlorey.FloreyResponseDisplay display)
		{
			return new PatientThreadContentFlorey.Response(display, ImmutableArray<PatientThreadContentFlorey.PatientAttachment>.Empty,
				ImmutableArray<FloreyWriteToRecordItem>.Empty);
		}
		static PatientThreadContentFlorey.Response _CreateFloreyResponse(
			PatientThreadContentFlorey.FloreyResponseDisplay display, ImmutableArray<FloreyWriteToRecordItem> recordItems)
		{
			return new PatientThreadContentFlorey.Response(display, ImmutableArray<PatientThreadContentFlorey.PatientAttachment>.Empty,
				recordItems);
		}
		static PatientThreadContentFlorey.Response _CreateFloreyResponse(
			PatientThreadContentFlorey.FloreyResponseDisplay display, ImmutableArray<PatientThreadContentFlorey.PatientAttachment> attach, ImmutableArray<FloreyWriteToRecordItem> recordItems)
		{
			return new PatientThreadContentFlorey.Response(display, attach, recordItems);
		}

		/// <summary>
		/// Wraps responses in a Florey thread item owned by a user group named after the
		/// questionnaire. The current user is marked as needing to act and has not read it.
		/// </summary>
		static ThreadItemViewModel _CreateFlorey(
			string name,
			PatientThreadUser currentUser,
			DateTime day,
			ImmutableArray<PatientThreadContentFlorey.Response> responses,
			PatientThreadContentFlorey.FloreyReference reference = null, string patientThreadMarkdown = null)
		{
			// A reference together with non-blank markdown throws. Either one alone, or neither,
			// is accepted; markdown that is only whitespace counts as absent.
			if (reference != null && !patientThreadMarkdown.IsNullEmptyOrWhiteSpace())
			{	//only one allowed
				throw new ArgumentException("Only one of reference or patientThreadMarkdown can be specified");
			}

			// The group name is passed to the group and also used later as the thread entry's
			// display name.
			var userGroup = new PatientThreadUserGroup(_GenId, name, PatientThreadUserGroup.UserGroupType.Florey);
			var userStates = new[]
			{
				new NoteUserState(user:currentUser, requestsAction:true, read:false, readTimestamp: null,false, null),
			}.ToImmutableArray();
			var userGroupStates =_SingleGroupState(userGroup);
			var completionMethods = ImmutableArray<FloreyCode>.Empty;
			var content = new PatientThreadContentFlorey(
				userStates,
				userGroupStates,
				completionMethods,
				responses,
				false,
				false,
				null,
				null,
				null,
				reference,
				patientThreadMarkdown);
			// The entry gets a different GUID from the group, because _GenId is read again.
			var floreyContent = new PatientThreadFlorey(_GenId, day, content, userGroup.Name, false);
			// Uses a stub patient and Written state. The two-argument callback returns false, and
			// the no-argument callback returns true.
			var vm = ThreadItemViewModel.CreateFlorey(
				Shared.StubPatientInfoWithName("Mr Dummy Patient"),
				floreyContent,
				true,
				null,
				WriteToRecordState.Written,
				_ => Task.CompletedTask,
				(_, __) => Task.FromResult(false),
				() => Task.FromResult(true),
				isInMultiPatientMode: true);
			// Runs only when the view model exposes an attachment. The last one is set to a
			// disabled button with an active spinner; with the asthma data that is the
			// soft-deleted third file.
			var attachment = vm.PatientAttachments.LastOrDefault();
			if (attachment != null) // test setting into a state that is currently useful for XAML design checks
			{
				attachment.IsButtonEnabled = false;
				attachment.IsSpinnerActive = true;
			}

			return vm;
		}

		/// <summary>
		/// Parameters are taken as question, answer, section, bold but passed as section, bold,
		/// question, answer; for example, ("mMRC Grade", "3", 1) gives section 1, bold true.
		/// </summary>
		static PatientThreadContentFlorey.FloreyResponseDisplay _CreateFloreyResponseDisplay(string question,
			string answer, int section = 0, bool displayBold = true)
		{
			return new PatientThreadContentFlorey.FloreyResponseDisplay(section, displayBold, question, answer);
		}

		/// <summary>
		/// Links a video-consult entry to an SMS by its ServerId, owned by a Florey-type group
		/// named "Asthma Review" and pointing to a fixed consult URI.
		/// </summary>
		static ThreadItemViewModel _CreateVideo(PatientThreadUser currentUser, PatientThreadSMS linkedSms, DateTime day)
		{
			var videoChain = new PatientThreadUserGroup(_GenId, "Asthma Review", PatientThreadUserGroup.UserGroupType.Florey);
			var userStates = new[]
			{
				new NoteUserState(user: currentUser, requestsAction: true, read: false, readTimestamp: null, false, null),
			}.ToImmutableArray();
			var userGroupStates = _SingleGroupState(videoChain);
			var link = PatientThreadContentMessageNoteLink.ForSmsNoteLink(userStates, userGroupStates, messageId: linkedSms.ServerId);
			var vc = PatientThreadMessageNoteLink.CreateVideoConsult(_GenId, day, link, new Uri("https://www.consult.example"));
			var vm = ThreadItemViewModel.CreateSmsNoteLink(vc, linkedSms , () => Task.FromResult(true));
			return vm;
		}

		/// <summary>
		/// Email counterpart of _CreateVideo: it uses the email note-link factory and keys the link
		/// to the email's ServerId.
		/// </summary>
		static ThreadItemViewModel _CreateVideoFromEmail(PatientThreadUser currentUser, PatientThreadEmail linkedEmail, DateTime day)
		{
			var videoChain = new PatientThreadUserGroup(_GenId, "Asthma Review", PatientThreadUserGroup.UserGroupType.Florey);
			var userStates = new[]
				{
					new NoteUserState(user: currentUser, requestsAction: true, read: false, readTimestamp: null, false, null),
				}.ToImmutableArray();
			var userGroupStates = _SingleGroupState(videoChain);
			var link = PatientThreadContentMessageNoteLink.ForPatientEmailNoteLink(userStates, userGroupStates, messageId: linkedEmail.ServerId);
			var vc = PatientThreadMessageNoteLink.CreateVideoConsult(_GenId, day, link, new Uri("https://www.consult.example"));
			var vm = ThreadItemViewModel.CreatePatientEmailNoteLink(vc, linkedEmail , () => Task.FromResult(true));
			return vm;
		}

		static ThreadItemViewModel _CreateTicketAssigned(
			PatientThreadUser fromUser,
			PatientThreadUser toUser,
			DateTime day)
		{
			// Records a ticket moving from fromUser to an assignee made from toUser, with no user
			// or group states.
			var content = new PatientThreadContentStateChange(
				false,
				ImmutableArray<NoteUserState>.Empty,
				ImmutableArray<NoteUserGroupState>.Empty,
				PatientThreadContentStateChange.EventType.TicketAssigned,
				fromUser,
				TicketAssignee.FromUser(toUser));
			var stateChange = new PatientThreadStateChange(_GenId, day, content);
			// Unlike the message items, this one is marked NotWritten. Every optional label or
			// related-event argument is null or empty.
			return ThreadItemViewModel.CreateTicketEventChange(
				stateChange,
				null,
				ImmutableArray<PatientThreadLabelViewModel>.Empty,
				null,
				false,
				_ => Task.CompletedTask,
				WriteToRecordState.NotWritten,
				null,
				ImmutableArray<PatientThreadStateChange>.Empty);
		}

		/// <summary>
		/// Returns one group state for the given group that asks for action and is unread, so each
		/// caller gets the same pending-group shape.
		/// </summary>
		static ImmutableArray<NoteUserGroupState> _SingleGroupState(PatientThreadUserGroup userGroup)
		{
			return new[]
			{
				new NoteUserGroupState(userGroup: userGroup, requestsAction:true, read:false, readTimestamp:null),
			}.ToImmutableArray();
		}
	}
}
