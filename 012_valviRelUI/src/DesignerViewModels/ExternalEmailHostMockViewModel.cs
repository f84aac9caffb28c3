/*
 * Implements IExternalEmailHostViewModel by building one sample patient and email conversation in
 * the constructor. It then fills at most one right-hand-side member, chosen by
 * _RightHandSideDisplay. The topic, compose, sent-confirmation and assigned-confirmation view
 * models are constructed with null for every service through the None helper, so only their
 * display state is set. The rest of the host is constant: the read-only banner flags, one practice
 * inbox folder, the subfolder bar and the subject text. To show a different right-hand pane,
 * change the value _RightHandSideDisplay returns.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.Shared.Email;
using valviRel.Shared.Patient;
using valviRel.UI.ExternalEmail;
using valviRel.UI.PatientThread;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using valviRel.UI.Shared.ClinicianMessaging;
using valviRel.UI.Shared.PatientMatching;
using valviRel.UI.Shared.Recording;
using ReactiveUI;

namespace valviRel.UI.DesignerViewModels
{
    public class ExternalEmailHostMockViewModel : IExternalEmailHostViewModel
    {
        public ExternalEmailHostMockViewModel()
        {
            // The identity has one NHS number and no other identifiers. It feeds both the patient
            // info and the patient key below.
            var patientIdentity = new PatientIdentity(new NhsNumber("1658971265"), Array.Empty<IPatientIdentifer>());
            // The date of birth is DateTime.Now minus 40 years, so it moves with the clock instead
            // of being a fixed date.
            var patientInfo = new PatientInfo(patientIdentity, "Mr", "John", "Smith", "Mr John Smith", "Johnny", valviRel.Shared.MedicalRecord.Gender.Male, DateOfBirthData.From(DateTime.Now.AddYears(-40)), "");
            // SystemPatient must be assigned before the switch, because the compose, sent and
            // assigned branches read it.
            SystemPatient = PatientThreadPatient.Create(PatientKey.Create(patientIdentity), patientInfo);
            // The conversation has no messages or events and is assigned to a sample user. The
            // static _GenId property is read once here and yields a new GUID string.
            var patientConversation = new PatientEmailConversation(SystemPatient,
                new valviRel.ServiceLayer.Entities.EmailConversation("123", "123", "caseref", "subject",
                    ImmutableArray<valviRel.ServiceLayer.Entities.EmailMessage>.Empty,
                    ImmutableArray<ConversationEvent>.Empty,
                    new UserAssignee(new PatientThreadUser("1", "Name", "email@clinic.example")),
                    false,
                    _GenId));
            PatientDetails = new PatientDetailsViewModel(patientInfo, true, false);

            // _RightHandSideDisplay returns None, so only the None branch runs until that method
            // is changed.
            var rhsDisplay = _RightHandSideDisplay();
            switch (rhsDisplay)
            {
                case RightHandSideDisplay.Topic:
                    // Each None<T>() call is just a typed null, so the topic view model gets no
                    // services. Its two conversation callbacks both route to _IgnoreConversation,
                    // which does nothing.
                    SelectedTopic = new ExternalEmailTopicViewModel(None<IDesktopSchedulerProvider>(),
                        None<IExternalEmailService>(),
                        None<IChainWebAppService>(),
                        None<IDialogService>(),
                        (conversation, _, __) => _IgnoreConversation(conversation),
                        _IgnoreConversation,
                        null, null, null, null, null, null,
                        false,
                        "",
                        default(Subfolder),
                        None<IClinicianMessagingService>(),
                        ExternalEmailHostViewModel.SolvelinInteractionMode.Normal);
                    break;
                case RightHandSideDisplay.Compose:
                    // The attachment service and scheduler are held in locals because each is
                    // passed twice, once to AttachmentsFromProvider and once directly to the
                    // compose view model.
                    var attachmentService = None<IAttachmentService>();
                    var settingsService = None<ISettingsService>();
                    var systemPatient = SystemPatient;
                    var schedulerProvider = None<IDesktopSchedulerProvider>();
                    ComposeViewModel = new ExternalEmailComposeViewModel(None<IExternalEmailService>(),
                        None<IClinicianMessagingService>(),
                        None<IClinicalSystemService>(),
                        schedulerProvider,
                        None<IDialogService>(),
                        None<ISystemCalls>(),
                        None<IUriOpenerService>(),
                        attachmentService,
                        new AttachmentsFromProvider(attachmentService, schedulerProvider, systemPatient.PatientIdentity),
                        settingsService,
                        None<ISecureEmailAddressValidator>(),
                        None<IClinicianMessagingDomainValidator>(),
                        None<IRecordViewService>(),
                        None<IFuzzySearchService>(),
                        None<IChainWebAppService>(),
                        None<ILocalPersistence>(),
                        None<IContactSearchService>(),
                        null,
                        () => { },
                        systemPatient,
                        null, null, false, null, null, null, null)
                    {
                        // The object initializer sets Body after the constructor returns, so this
                        // text replaces any value the constructor set.
                        Body = @"Hi
this is a med review


thanks
dr valvirel"
                    };
                    break;
                case RightHandSideDisplay.SentConfirmation:
                    // Passes the sample conversation's case reference, so the sent pane shows the
                    // same case.
                    SentConfirmation = new ExternalEmailSentConfirmationViewModel(null, null, SystemPatient, patientConversation.CaseReference, null, "to@example.com", true, true, false);
                    break;
                case RightHandSideDisplay.Loading:
                    // Only the flag is set and no right-hand view model is created; IsLoading is
                    // get-only, so the constructor is the only place it can be set.
                    IsLoading = true;
                    break;
                case RightHandSideDisplay.AssignedConfirmation:
                    AssignedConfirmation = new AssignedConfirmationViewModel("Dr valvirel", patientConversation.CaseReference, SystemPatient, null);
                    break;
                case RightHandSideDisplay.None:
                    // EmptyRightPaneText is left null, and none of the pane view models is
                    // created.
                    EmptyRightPaneText = null;
                    break;
                default:
                    // Reached only for a value outside the six enum members, such as a cast
                    // integer.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public bool ShowReadOnlyBanner => true;
        public bool ShowReadOnlyText => true;
        public bool ShowReadAndReplyOnlyText => false;
        public int ReadOnlyBannerHeight => 140;
        public bool IsComposeButtonHidden => true;
        public bool IsComposeButtonEnabled { get; } = true;
        public PatientMatchingViewModel PatientMatching { get; set; }
        public PatientDetailsViewModel PatientDetails { get; }
        public bool IsLoading { get; }

        public ExternalEmailTopicViewModel SelectedTopic { get; }
        public ExternalEmailComposeViewModel ComposeViewModel { get; }
        public ExternalEmailSentConfirmationViewModel SentConfirmation { get; }
        public AssignedConfirmationViewModel AssignedConfirmation { get; }
        /// <summary>
        /// One folder with an unread count of 2 and a predicate that returns true for any argument.
        /// </summary>
        public ImmutableArray<EmailFolderViewModel> LeftPaneFolders { get; } =
            ImmutableArray.Create(new EmailFolderViewModel("1", "Practice inbox", IconKind.Mailbox, _ => true){UnreadCount = 2});

        public ButtonViewModel ComposeButton { get; } = new ButtonViewModel(null, "New Message", "");
        public UseCasesViewModel UseCasesViewModel => null;
        public string EmptyRightPaneText { get; }
        public EmailFolderViewModel SelectedInbox { get; set; }
        public IButtonBarViewModel SubfolderBar { get; } = new ButtonBarMockViewModel();
        public bool IsFilteredToCurrentPatient { get; set; }
        public bool ExcludeRead { get; set; }
        public bool IsEnabled { get; } = true;
        public ExternalEmail.ConversationList.ConversationListViewModel ConversationList { get; }
        public PatientThreadPatient SystemPatient { get; set; }
        public string ClinicalSystem { get; } = "ALTATEC";
        public string Subject { get; } = "This is the subject";
        public Uri SolveLinUnassignedArticleUri { get; }
        public bool LoadingConversation { get; set; }
        public bool LoadConversationFailed { get; set; }
        /// <summary>
        /// Reports Compose no matter which branch the constructor took.
        /// </summary>
        public ExternalEmailHostViewModel.RhsDisplay CurrentRhsDisplay { get; } =
            ExternalEmailHostViewModel.RhsDisplay.Compose;

        public ReactiveCommand<string, GetConversationResult> GetConversationCommand { get; }

        /// <summary>
        /// Returns null typed as T, so each service argument can be passed as null without a cast.
        /// </summary>
        static T None<T>() where T:class => null;
        static RightHandSideDisplay _RightHandSideDisplay() => RightHandSideDisplay.None;
        /// <summary>
        /// A static property, so each read creates a new GUID string.
        /// </summary>
        static string _GenId => Guid.NewGuid().ToString();

        static void _IgnoreConversation(PatientEmailConversation conversation)
        {
        }

        /// <summary>
        /// Matches the constructor's switch cases one for one; a member added without a case falls
        /// to the default throw.
        /// </summary>
        private enum RightHandSideDisplay
        {
            None,
            Topic,
            Compose,
            SentConfirmation,
            Loading,
            AssignedConfirmation
        }
    }
}
