/*
 * Hosts the clinician messaging inbox: a left pane of three folders, a paged conversation list, a
 * subfolder bar, and a right-hand side that shows one of six displays (empty, compose, topic, sent
 * confirmation, use cases, assigned confirmation). The current subfolder, selected conversation
 * and display are kept together in one latest-value tuple. That tuple is combined with the
 * service's patient-state stream, and the combined stream rebuilds the topic view, tracks the
 * patient open in the clinical system and refreshes the patient header. Selecting a conversation
 * in the list runs a cancellable load command, whose result feeds the topic display. Compose,
 * reply, archive, assign and match actions each clear the right-hand side first and then push a
 * new display into the tuple. The constructor sets up every subscription, and Dispose tears all of
 * them down together.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.ClinicianMessaging;
using valviRel.Shared.Constants;
using valviRel.Shared.Email;
using valviRel.UI.ExternalEmail.ConversationList;
using valviRel.UI.PatientThread;
using valviRel.UI.Pharmacy;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Attachments;
using valviRel.UI.Shared.PatientMatching;
using MahApps.Metro.Controls.Dialogs;
using ReactiveUI;
using Serilog;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// The constructor passes the patient workflow window tracker to the base class. Every other
    /// dependency is stored here and handed on to the child view models this class creates for
    /// compose, topic, use cases and confirmations.
    /// </summary>
    public class ExternalEmailHostViewModel : PatientInteractionViewModelBase, IExternalEmailHostViewModel
    {
        /// <summary>
        /// Normal shows the compose button and lets the first patient tick open the use-cases view.
        /// Either of the other two modes hides compose, shows the read-only banner and makes that
        /// first tick open the empty display instead. The mode is also passed to each topic view
        /// model.
        /// </summary>
        public enum SolvelinInteractionMode
        {
            Normal,
            ReadAndReplyOnly,
            ReadOnly,
        }

        /// <summary>
        /// Held as the third element of the selection tuple and read back through
        /// CurrentRhsDisplay. Only UseCases disables the compose button.
        /// </summary>
        public enum RhsDisplay
        {
            Empty,
            Compose,
            Topic,
            SentConfirmation,
            UseCases,
            AssignedConfirmation,
        }
        
        /// <summary>
        /// Read by _UpdateInitialAttachments after a compose view opens. Files attaches first only
        /// when the attach-first feature is on, and PatientRecordSummary only when record view is
        /// enabled. None does nothing.
        /// </summary>
        public enum InitialAttachments
        {
            None,
            Files,
            PatientRecordSummary
        }
        
        /// <summary>
        /// Built at the end of the constructor. It bundles the disposal of every subscription, the
        /// child view models, the email session and the selection state, so Dispose only needs to
        /// call it.
        /// </summary>
        private readonly IDisposable _dispose;
        /// <summary>
        /// Static, so every instance reports through the same email tracker.
        /// </summary>
        private static readonly Valvirel.Library.Extensions.Analytics.Trackers.AnalyticsEmailTracker _tracker = valviRel.ServiceLayer.Services.DesktopAnalytics.Tracker.Email();

        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private readonly IExternalEmailService _externalEmailService;
        private readonly IClinicalSystemService _clinicalSystemService;
        private readonly IChainWebAppService _chainWebAppService;
        /// <summary>
        /// Invoked afresh each time a dialog is needed, rather than cached once, and also when a
        /// child view model is built.
        /// </summary>
        private readonly Func<IDialogService> _fnGetDialogService;
        /// <summary>
        /// The Action&lt;bool&gt; argument receives whether a suggested patient was picked, for
        /// tracking. The task returns the chosen patient; callers treat a null patient or a null
        /// identity as a cancelled search.
        /// </summary>
        private readonly Func<Action<bool>, Task<PatientThreadPatient>> _fnSearchForPatient;
        /// <summary>
        /// Collects the subscriptions made in the constructor and in _SetUpGetConversationCommand
        /// so that _dispose can release them in one call.
        /// </summary>
        private readonly CompositeDisposable _compositeDisposable = new();
        private readonly Valvirel.Library.Extensions.ISystemCalls _systemCalls;
        private readonly IUriOpenerService _uriOpenerService;
        private readonly IAttachmentService _attachmentService;
        private readonly ISettingsService _settingsService;
        private readonly IRecordViewService _recordViewService;
        private readonly ISecureEmailAddressValidator _secureEmailAddressValidator;
        private readonly IClinicianMessagingDomainValidator _clinicianMessagingDomainValidator;
        private readonly ISubjectParser _subjectParser;
        private readonly IFuzzySearchService _fuzzySearchService;
        private readonly ILocalPersistence _localPersistence;
        
        private readonly IClinicianMessagingService _clinicianMessagingService;
        private readonly IContactSearchService _contactSearchService;
        /// <summary>
        /// Visitor that pulls a user id out of an assignee. The "Assigned to you" folder compares
        /// that id with the signed-in user's id.
        /// </summary>
        private readonly UserIdAssigneeVisitor _userAssigneeMatcher = new();

        /// <summary>
        /// Single source of truth for the right-hand side. CurrentRhsDisplay and Subject are
        /// derived from it, and the main patient-state subscription consumes its observable.
        /// </summary>
        private readonly LatestValueObservable<(Subfolder Subfolder, PatientEmailConversation SelectedEmailConversation, RhsDisplay RhsDisplay)>
            _latestSelectedSubfolderAndConversation;

        /// <summary>
        /// Feeds the mark-as-read pipeline. Topic views push conversations into it through
        /// _MarkConversationAsRead, and the pipeline drops repeats before calling the service.
        /// </summary>
        private readonly DisposeSafeSubject<PatientEmailConversation> _subjectMarkAsRead;
        private readonly Action _openFeedbackWindow;
        private readonly PrincipalSystemType _principalSystem;
        private readonly Func<PatientIdentity, Task> _fnOpenInPrincipalSystem;
        private readonly Action _fnOpenDirectory;
        private readonly SolvelinInteractionMode _interactionMode;
        private readonly UserIdentity _userIdentity;
        /// <summary>
        /// Keyed by patient identity. It is moved when SystemPatient changes and called again
        /// whenever a topic or compose view is built for a patient.
        /// </summary>
        private readonly CachedAttachmentsFromProvider _attachmentProviderCache;
        /// <summary>
        /// If set, a compose view to this recipient is opened once, after loading finishes.
        /// _isInitialRecipientEmailPrepopulated stops it from being opened a second time.
        /// </summary>
        private readonly IEmailable _initialRecipient;
        

        private ExternalEmailTopicViewModel _selectedTopic;
        private PatientDetailsViewModel _patientDetails;
        private ExternalEmailSentConfirmationViewModel _sentConfirmation;
        private ImmutableArray<EmailFolderViewModel> _leftPaneFolders;
        private bool _isLoading;
        private bool _isInitialRecipientEmailPrepopulated;
        private bool _isEnabled;
        private string _clinicalSystem;
        private string _emptyRightPaneText;
        /// <summary>
        /// These three flags are written only by the app-settings subscription in the constructor.
        /// They are read when compose attachments are added and when the unmatch button is built.
        /// </summary>
        private bool _isAttachFirstFeatureEnabled;
        private bool _isGpOptedInToRecordView;
        private bool _isUnmatchEnabled;
        private ExternalEmailComposeViewModel _composeViewModel;
        private UseCasesViewModel _useCasesViewModel;
        private ButtonViewModel _composeButton;


        public ButtonViewModel ComposeButton
        {
            get => _composeButton;
            private set => SetProperty(ref _composeButton, value);
        }

        public ButtonSpinnerViewModel OpenInPrincipalSystem { get; set; }
        public ButtonSpinnerViewModel UnmatchButton { get; set; }

        /// <summary>
        /// No setter raises a change for this property. Instead, the tuple's change callback in the
        /// constructor raises it whenever the display changes.
        /// </summary>
        public bool IsComposeButtonEnabled => CurrentRhsDisplay != RhsDisplay.UseCases;
        public bool IsComposeButtonHidden => _interactionMode != SolvelinInteractionMode.Normal;
        public IButtonBarViewModel SubfolderBar { get; }
        /// <summary>
        /// Tracked separately from the tuple's Subfolder. Changes to it drive the list's subfolder
        /// filter, and new topic summaries and analytics read its value.
        /// </summary>
        private readonly LatestValueObservable<Subfolder> _latestSelectedSubfolder;
        private PatientContactDetails _patientContactDetails;
        /// <summary>
        /// Page size handed to ConversationListViewModel.
        /// </summary>
        private const int _conversationsPerRequest = 20;
        /// <summary>
        /// Set only from the load command's IsExecuting stream. The view can show a spinner from it
        /// while a conversation is fetched.
        /// </summary>
        private bool _loadingConversation;
        /// <summary>
        /// Cleared when a load starts and set when a load returns unsuccessfully.
        /// </summary>
        private bool _loadConversationFailed;
        public bool LoadingConversation
        {
            get => _loadingConversation;
            set => SetProperty(ref _loadingConversation, value);
        }

        public bool LoadConversationFailed
        {
            get => _loadConversationFailed;
            set => SetProperty(ref _loadConversationFailed, value);
        }

        /// <summary>
        /// Takes a case reference and yields the loaded conversation. It is executed by the
        /// list-selection trigger and again after a successful unarchive.
        /// </summary>
        public ReactiveCommand<string, GetConversationResult> GetConversationCommand { get; private set; }

        private string _subject;

        public string Subject
        {
            get => _subject;
            private set => SetProperty(ref _subject, value);
        }

        private bool _isFilteredToCurrentPatient;

        public bool IsFilteredToCurrentPatient
        {
            get => _isFilteredToCurrentPatient;
            // When the filter is on, the list is filtered by SystemPatient's key. The key is null
            // when the filter is turned off or when no patient is open in the clinical system.
            // Analytics record both the new state and whether a patient was open.
            set => SetPropertyWithAction(ref _isFilteredToCurrentPatient, value, isFilteredToCurrentPatient =>
            {
                var key = isFilteredToCurrentPatient ? SystemPatient?.Key : null;
                _SetFilter(ConversationList?.CurrentFilter.WithPatient(key));
                _tracker.TrackClinicianConversationPatientFilterToggle(isFilteredToCurrentPatient,
                    SystemPatient != null);
            });
        }

        private bool _excludeRead;

        public bool ExcludeRead
        {
            get => _excludeRead;
            // Toggles the list filter that excludes read conversations, then records the toggle.
            set => SetPropertyWithAction(ref _excludeRead, value, excludeRead =>
            {
                _SetFilter(ConversationList?.CurrentFilter.WithExcludeRead(excludeRead));
                _tracker.TrackClinicianConversationUnreadFilterToggle(excludeRead);
            });
        }

        private PatientThreadPatient _systemPatient;

        public PatientThreadPatient SystemPatient
        {
            get => _systemPatient;
            // The patient filter is reapplied with the new key only while the filter is on. The
            // attachment cache is always told the previous and new identities so it can move to
            // the new patient.
            set => SetPropertyWithActionNewAndPrevious(ref _systemPatient, value, pair =>
            {
                if (IsFilteredToCurrentPatient) 
                    _SetFilter(ConversationList?.CurrentFilter.WithPatient(pair.New?.Key));
                
                _attachmentProviderCache.HandleCachedAttachmentsForProvider(pair.Previous?.PatientIdentity, pair.New?.PatientIdentity);
            });
        }
        
        public Uri SolveLinUnassignedArticleUri { get; } = new("https://support.example/en/articles/unassigned-messages");

        /// <summary>
        /// Order matters here. SelectedInbox is set before ConversationList exists, so its setter's
        /// _SetFilter call does nothing. The list is therefore created with that folder's id
        /// already in its filter. GetConversationCommand and the selection subscriptions need
        /// ConversationList, so they come after it.
        /// </summary>
        public ExternalEmailHostViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            PrincipalSystemType principalSystem,
            IExternalEmailService externalEmailService,
            IClinicalSystemService clinicalSystemService,
            IChainWebAppService chainWebAppService,
            Valvirel.Library.Extensions.ISystemCalls systemCalls,
            IUriOpenerService uriOpenerService,
            ISettingsService settingsService,
            IAttachmentService attachmentService,
            IRecordViewService recordViewService,
            ISecureEmailAddressValidator secureEmailAddressValidator,
            IClinicianMessagingDomainValidator clinicianMessagingDomainValidator,
            IPatientWorkflowWindowTracker patientWorkflowWindowTracker,
            ISubjectParser subjectParser,
            IFuzzySearchService fuzzySearchService,
            ILocalPersistence localPersistence,
            IContactSearchService contactSearchService,
            Func<IDialogService> fnGetDialogService,
            Func<Action<bool>, Task<PatientThreadPatient>> fnSearchForPatient,
            Func<PatientIdentity, Task> fnOpenInPrincipalSystem,
            Action fnOpenDirectory,
            Action openFeedbackWindow,
            UserIdentity userIdentity,
            IEmailable initialRecipient,
            UseCase? initialUseCase,
            PatientTriageRequestDetailsWrapper triageAnswers,
            string workspaceName,
            Action fnOpenReadOnlyInfoWindow,
            SolvelinInteractionMode interactionMode = SolvelinInteractionMode.Normal)
            : base(patientWorkflowWindowTracker)
        {
            _schedulerProvider = schedulerProvider;
            _externalEmailService = externalEmailService;
            _clinicalSystemService = clinicalSystemService;
            _chainWebAppService = chainWebAppService;
            _fnGetDialogService = fnGetDialogService;
            _fnSearchForPatient = fnSearchForPatient;
            _systemCalls = systemCalls;
            _uriOpenerService = uriOpenerService;
            _attachmentService = attachmentService;
            _settingsService = settingsService;
            _secureEmailAddressValidator = secureEmailAddressValidator;
            _clinicianMessagingDomainValidator = clinicianMessagingDomainValidator;
            _openFeedbackWindow = openFeedbackWindow;
            _userIdentity = userIdentity;
            _recordViewService = recordViewService;
            _subjectParser = subjectParser;
            _fuzzySearchService = fuzzySearchService;
            _localPersistence = localPersistence;
            _contactSearchService = contactSearchService;
            // The factory builds one AttachmentsFromProvider per patient identity that the cache
            // asks for.
            _attachmentProviderCache = new CachedAttachmentsFromProvider(systemCalls, id =>
                new AttachmentsFromProvider(_attachmentService, _schedulerProvider, id));
            _initialRecipient = initialRecipient;
            // The messaging service is obtained once here. _LoadTemplateFromUseCase, however, asks
            // the external email service for it again on each call.
            _clinicianMessagingService = externalEmailService.GetClinicianMessagingService();
            _principalSystem = principalSystem;
            _fnOpenInPrincipalSystem = fnOpenInPrincipalSystem;
            _fnOpenDirectory = fnOpenDirectory;
            // The user group is used in two places: the Unassigned folder's predicate and the
            // choice of banner text.
            var userGroup = _externalEmailService.GetClinicianMessagingToAssignUserGroup();
            var unassignedMatcher = new UnassignedVisitor(userGroup);

            // The view starts enabled but loading. IsLoading is cleared by the main subscription
            // once the patient state reports its initial tick.
            _isEnabled = true;
            _isLoading = true;
            _interactionMode = interactionMode;

            // Set here before SelectedInbox is assigned. The SelectedInbox setter then recomputes
            // it from the folder name and the stored "closed" preference.
            _showUnassignedNotificationsBanner = false;

            // Starts on Open. The comparer suppresses updates that would repeat the same
            // subfolder.
            _latestSelectedSubfolder =
                new LatestValueObservable<Subfolder>(Subfolder.Open, (first, second) => first == second, null);

            // The initial value is Open, no conversation, and the Empty display. Two values count
            // as equal when subfolder, case reference, display and the patient's local id all
            // match, so a conversation reloaded with the same reference and patient is not treated
            // as a change. The callback raises changes for the display-derived properties and
            // recomputes Subject from the newest value.
            _latestSelectedSubfolderAndConversation = new(
                (Subfolder.Open, null, RhsDisplay.Empty),
                (first,second)=>
                    first.Subfolder == second.Subfolder
                    && first.SelectedEmailConversation?.CaseReference == second.SelectedEmailConversation?.CaseReference
                    &&first.RhsDisplay == second.RhsDisplay
                    && first.SelectedEmailConversation?.Patient.Key.LocalId == second.SelectedEmailConversation?.Patient.Key.LocalId,
                latest =>
                {
                    OnPropertyChanged(nameof(CurrentRhsDisplay));
                    OnPropertyChanged(nameof(IsComposeButtonEnabled));
                    _UpdateSubject(latest.SelectedEmailConversation, latest.RhsDisplay);
                }
            );
            
            // These folders are fixed for the view's lifetime. Each has a predicate over topic
            // summaries: "Assigned to you" matches only when the user has an id and the assignee
            // resolves to it, "Unassigned" defers to the group visitor, and "All" accepts
            // everything. The first folder becomes the initial SelectedInbox.
            LeftPaneFolders = ImmutableArray.Create(
                new EmailFolderViewModel(
                    "Assigned to you",
                    "Assigned to you",
                    IconKind.Person,
                    topicSummary => {
                        var assignee = topicSummary.EmailConversation.Assignee.Accept(_userAssigneeMatcher);
                        return userIdentity?.Id != null && assignee == userIdentity.Id;
                    }),

                new EmailFolderViewModel(
                    "Unassigned",
                    "Unassigned",
                    IconKind.Question,
                    topicSummary => topicSummary.EmailConversation.Assignee.Accept(unassignedMatcher)
                ),

                new EmailFolderViewModel(
                    "All",
                    "All",
                    IconKind.Mailbox,
                    topicSummary => true));

            // The latest contact details are cached so that each new compose view can be given
            // them.
            externalEmailService
                .GetObservablePatientContactDetails()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(n => _patientContactDetails = n)
                .DisposeWith(_compositeDisposable);

            // Each notification pairs a folder id (Item1) with its unread count (Item2).
            // SingleOrDefault throws if two folders share an id. An unknown id is only logged.
            externalEmailService
                .GetObservableClinicianMessagingFolderNotifications()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(folder =>
                {
                    var matchingFolder = LeftPaneFolders.SingleOrDefault(x => x.Id == folder.Item1);

                    if (matchingFolder == null)
                    {
                        Log.Warning("ExternalEmailHostViewModel: Folder with {Id} not found", folder.Item1);
                        return;
                    }
                        
                    matchingFolder.UnreadCount=folder.Item2;
                })
                .DisposeWith(_compositeDisposable);

            SelectedInbox = LeftPaneFolders.First();
            ConversationList = new ConversationListViewModel(
                _clinicianMessagingService,
                schedulerProvider,
                userIdentity,
                new ConversationFilter(folderId: SelectedInbox.Id),
                _conversationsPerRequest,
                workspaceName);

            // Only non-null, non-empty case references reach the load command. Clearing the
            // selection therefore never starts a load.
            GetConversationCommand = _SetUpGetConversationCommand(
                schedulerProvider,
                ConversationList.WhenAnyValue(x => x.SelectedConversation)
                    .Select(x => x?.CaseReference)
                    .Where(x => !x.IsNullOrEmpty()));

            // This subscription only records analytics for the selection: message count, current
            // subfolder, whether anything is unread, and whether the patient is unmatched. Loading
            // the conversation is handled by the trigger above.
            ConversationList
                .WhenAnyValue(x => x.SelectedConversation)
                .Where(x => x!=null)
                .Subscribe(conversation =>
                {
                    _tracker.TrackSelectedConversationFromSummaryList(
                        conversation.MessageCount,
                        _latestSelectedSubfolder.LatestValue.GetDescription(),
                        conversation.UnreadCount > 0,
                        conversation.PatientIdentity.IsUnmatched());
                    
                });

            EmptyRightPaneText = "No conversation selected";

            // The no-op callback means patient searches started from the use-cases view record no
            // suggested-patient analytics.
            UseCasesViewModel = _CreateUseCasesViewModel(
                () => fnSearchForPatient(_ => { }));

            ComposeButton = _CreateComposeButtonViewModel();

            ClinicalSystem = clinicalSystemService.DetectPrincipalSystemType().GetDescription();

            // One button per Subfolder value. _UpdateSubfolderSelection later sets SelectedIndex
            // to the enum's integer value, so each button's position must equal its value's
            // number.
            SubfolderBar = new ButtonBarViewModel(EnumExtensions.GetValues<Subfolder>().ToImmutableArray(
                folder => new ButtonBarItem(folder.ToString(), new RelayCommand(() =>
                {
                    _UpdateSubfolderSelection(folder);
                }))));

            // Group members are told how to stop the notifications, and everyone else is told how
            // to start getting them.
            UnassignedNotificationsBannerText =
                userGroup.CurrentUserIsInUserGroup
                    ? "You have been added to this team to triage unassigned incoming messages.\r\n\nIf you do not want to get notifications from this view, please ask your practice admin to"
                    : "These conversations are unassigned incoming messages.\r\n\nIf you want to get notifications from this view, ask your practice admin to";
            // Hides the banner for now and records that the user closed it. SelectedInbox reads
            // that record, so the banner stays hidden on later visits to Unassigned.
            ReadUnassignedNotificationsBannerCommand = new RelayCommand(() =>
            {
                ShowUnassignedNotificationsBanner = false;
                _externalEmailService.SetUserHasClosedUnassignedBanner();
            });

            // Being Lazy, the body runs only on the first tick after the initial patient state has
            // arrived; later awaits reuse the completed task. In Normal mode it opens the
            // use-cases view, and in the restricted modes the empty view.
            var lazyDisplayUseCases = LazyHelper.Create(() =>
            {
                _ClearRightHandSide();
                var displayRhs =
                    _interactionMode == SolvelinInteractionMode.Normal ? RhsDisplay.UseCases : RhsDisplay.Empty;
                _UpdateRhsDisplay(displayRhs);
                _tracker.TrackOpenedEmail(SystemPatient != null);
                return Task.CompletedTask;
            });

            // This is null when the view was opened with neither triage answers nor a use case.
            var lazyOpenTemplate = _SetupPharmacyTemplateFromInbox(triageAnswers, initialUseCase);
            // The email session stays open for the view's whole lifetime and is closed in
            // _dispose.
            var serviceSession = _externalEmailService.BeginEmailSession();
            _subjectMarkAsRead = DisposeSafe.CreateSubject<PatientEmailConversation>();
            // Each subfolder change is written into the list's current filter.
            var changeSubfolderSub = _latestSelectedSubfolder.GetObservable()
                .Subscribe(x => { _SetFilter(ConversationList?.CurrentFilter.WithSubFolder(x)); });

            // CombineLatest emits on either side's change, after both have produced a value. Each
            // emission is handled on the dispatcher in order: re-select the topic, reset to use
            // cases if the clinical-system patient switched, record the new system patient, run
            // the one-time startup views, refresh the patient header, and finally open the initial
            // compose if one is pending.
            var sub = externalEmailService.GetObservablePatientState()
                .CombineLatest(_latestSelectedSubfolderAndConversation.GetObservable(),
                    (patientState, conversation) => new
                    {
                        InitialCurrentPatientStateTicked = patientState.Item1,
                        SystemPatient = patientState.Item2,
                        conversation.SelectedEmailConversation,
                        SelectedSubfolder = conversation.Subfolder,
                        conversation.RhsDisplay
                    })
                .SubscribeAsync(schedulerProvider.Dispatcher, async data =>
                {
                    // This is null when no conversation is selected.
                    var caseReference = data.SelectedEmailConversation?.CaseReference;

                    IsLoading = !data.InitialCurrentPatientStateTicked;
                    // The topic is rebuilt only when the selected case reference differs from the
                    // reference of every view currently shown. For example, if a compose view for
                    // case "A" is open and the tuple also holds "A", nothing is rebuilt. If
                    // nothing is selected and nothing is shown, both sides are null, so nothing
                    // happens either.
                    if (caseReference != _selectedTopic?.CaseReference &&
                        caseReference != ComposeViewModel?.CaseReference &&
                        caseReference != _sentConfirmation?.CaseReference &&
                        caseReference != _assignedConfirmation?.CaseReference)
                    {
                        if (data.SelectedEmailConversation?.Patient != null)
                            _SelectTopic(data.SelectedEmailConversation, data.SelectedSubfolder);
                        else 
                            SelectedTopic = null;
                    }
                    // The check runs only when the clinical system now reports a patient who is
                    // not the current SystemPatient, the compose patient, or the selected
                    // conversation's patient. In that case the right-hand side resets to use cases
                    // with no conversation, so that a view about the previous patient is not left
                    // on screen.
                    if (data.SystemPatient?.PatientIdentity != null &&
                        !data.SystemPatient.PatientIdentity.IdentifiesSamePatient(SystemPatient?.PatientIdentity) &&
                        !data.SystemPatient.PatientIdentity.IdentifiesSamePatient(ComposeViewModel?.Patient
                            .PatientIdentity) &&
                        !data.SystemPatient.PatientIdentity.IdentifiesSamePatient(data.SelectedEmailConversation?.Patient
                            ?.PatientIdentity))
                    {
                        _latestSelectedSubfolderAndConversation.UpdateFromExisting(existing =>
                            (existing.Subfolder, null, RhsDisplay.UseCases));
                        _ClearRightHandSide();
                    }

                    // Assigned after the comparison above, which must see the previous
                    // SystemPatient. The property setter then updates the filter and the
                    // attachment cache.
                    SystemPatient = data.SystemPatient;

                    // The use-cases view is awaited before the template, so that a startup
                    // template's compose view replaces the use-cases view rather than being
                    // cleared by it.
                    if (data.InitialCurrentPatientStateTicked)
                    {
                        await lazyDisplayUseCases.Value;
                        if (lazyOpenTemplate != null) await lazyOpenTemplate.Value;
                    }

                    // The header shows the first patient found in this order: compose, sent
                    // confirmation, assigned confirmation, selected conversation, then the
                    // clinical-system patient.
                    var topPatient = ComposeViewModel?.Patient
                                     ?? _sentConfirmation?.Patient
                                     ?? _assignedConfirmation?.Patient
                                     ?? data.SelectedEmailConversation?.Patient
                                     ?? data.SystemPatient;
                    _UpdateTopPatientDetails(topPatient, data.SelectedEmailConversation);

                    // Runs only after loading has finished, and only once, because
                    // _StartComposeToRecipient sets the flag when it completes.
                    if (!IsLoading && _initialRecipient != null && !_isInitialRecipientEmailPrepopulated)
                    {
                        await _StartComposeToRecipient(initialRecipient);
                    }
                });

            // Nulls are dropped, then repeats are suppressed by keying on the case reference plus
            // the set of email and event ids. Pushing the same conversation twice sends nothing
            // the second time, but a new email or event changes the set and triggers another call.
            // Only the items still flagged unread are sent.
            var markAsReadSub = ObservableHelpers.WhereNotNull(_subjectMarkAsRead.SafeObservable())
                .DistinctUntilChangedSafe(conv =>
                    (conv.CaseReference, conv.Emails.Select(e => e.UniqueId)
                        .Concat(conv.Events.Select(e => e.Id)).ToImmutableHashSet()))
                .SubscribeAsync(schedulerProvider.Dispatcher, conversation =>
               _clinicianMessagingService.MarkRead(
                    conversation.Id,
                    conversation.Emails.Where(x=> x.IsUnread).ToArray(),
                    conversation.Events.Where(x=> x.IsUnread).ToArray()));

            // Every settings update overwrites the three feature flags. Unmatch is on only when
            // its feature is enabled and its kill switch is not.
            var settingsSub = settingsService.GetObservableAppSettings().Subscribe(data =>
            {
                _isAttachFirstFeatureEnabled = data.IsFeatureEnabled(FeatureName.AttachFirstEnabled);
                _isGpOptedInToRecordView = data.IsFeatureEnabled(FeatureName.IsGpEnabledForRecordView);
                _isUnmatchEnabled = data.IsFeatureEnabled(FeatureName.SolvelinUnmatch) &&
                                    !data.IsFeatureEnabled(FeatureName.SolvelinUnmatchKillSwitch);
            });

            OpenReadOnlyInformation = new RelayCommand(fnOpenReadOnlyInfoWindow);

            // Releases the shared subscriptions first, then the child view models, the individual
            // subscriptions, the selection state and subject, the email session and the settings
            // subscription.
            _dispose = Disposable.Create(() =>
            {
                _compositeDisposable.Dispose();
                _selectedTopic?.Dispose();
                _sentConfirmation?.Dispose();
                _composeViewModel?.Dispose();
                sub.Dispose();
                changeSubfolderSub.Dispose();
                markAsReadSub.Dispose();
                _latestSelectedSubfolderAndConversation?.Dispose();
                _subjectMarkAsRead.Dispose();
                serviceSession.Dispose();
                settingsSub.Dispose();
            });
        }

        /// <summary>
        /// Local disposal runs before the base class disposes.
        /// </summary>
        public override void Dispose()
        {
            _dispose.Dispose();
            base.Dispose();
        }

        /// <summary>
        /// Does nothing while ConversationList is null, which happens only during construction
        /// before the list is assigned.
        /// </summary>
        private void _SetFilter(ConversationFilter filter)
        {
            if (ConversationList != null)
                ConversationList.CurrentFilter = filter;
        }

        /// <returns>null if triageDetails/useCase is null</returns>
        private Lazy<Task> _SetupPharmacyTemplateFromInbox(PatientTriageRequestDetailsWrapper triageDetails, UseCase? useCase)
        {
            // Triage answers take precedence over a use case. For a use case, the template load
            // starts immediately, while opening it waits until the Lazy is first awaited.
            Lazy<Task> lazyOpenTemplate = null;
            if (triageDetails != null)
            {
                lazyOpenTemplate = LazyHelper.Create(async () =>
                 {
                     await _OpenComposeViewWithTemplate(_CreateCpcsTemplateWithTriageDetails(triageDetails));
                 });
            }
            else if (useCase != null)
            {
                var loadTemplateTask = _LoadTemplateFromUseCase(useCase.Value);
                lazyOpenTemplate = LazyHelper.Create(async () =>
               {
                   var template = await loadTemplateTask;
                   await _OpenComposeViewWithTemplate(template);
               });
            }
            
            return lazyOpenTemplate;
        }
 
       
        /// <summary>
        /// Returns early when the recipient is null or has the address already in the compose view.
        /// With no compose view open, a recipient whose address is also null counts as a match and
        /// is ignored as well. Otherwise the user is asked before any draft is discarded.
        /// </summary>
        public async Task ResetComposeWindowForNewRecipient(IEmailable recipient)
        {
            if (recipient == null || recipient.EmailAddress == ComposeViewModel?.SendTo.EmailAddress)
            {
                return;
            }
            
            if (!await _ShowDialogIfOverwrtingMessage())
            {
                return;
            }
            
            await _StartComposeToRecipient(recipient);
        }

        /// <summary>
        /// The template is fetched before the user is asked. A failed fetch yields null, and the
        /// compose view still opens, just without a template.
        /// </summary>
        public async Task ResetComposeWindowForNewTemplate(UseCase? emailUseCase)
        {
            if (emailUseCase == null)
            {
                return;
            }

            var template = await _LoadTemplateFromUseCase(emailUseCase.Value);
            
            if (!await _ShowDialogIfOverwrtingMessage())
            {
                return;
            }
            
            await _OpenComposeViewWithTemplate(template);
        }
        
        /// <summary>
        /// The triage template is built locally, so only the user's confirmation can stop the
        /// compose view from opening.
        /// </summary>
        public async Task ResetComposeWindowForTriageForm(PatientTriageRequestDetailsWrapper triageAnswers)
        {
            if (triageAnswers == null)
            {
                return;
            }

            var template = _CreateCpcsTemplateWithTriageDetails(triageAnswers);
            
            if (!await _ShowDialogIfOverwrtingMessage())
            {
                return;
            }
            
            await _OpenComposeViewWithTemplate(template);
        }

        /// <summary>
        /// Returns true without a dialog when the compose view looks untouched: no recipient
        /// address, a body not edited by hand, and no attachments. It also returns true when no
        /// compose view exists, because every check then comes out as untouched. Otherwise the user
        /// is asked, and any answer except Affirmative, including a dialog error (mapped to
        /// Canceled), returns false.
        /// </summary>
        private async Task<bool> _ShowDialogIfOverwrtingMessage()
        {
            if (string.IsNullOrWhiteSpace(ComposeViewModel?.SendTo.EmailAddress) &&
                ComposeViewModel?.BodyContentHasBeenManuallyAmended != true &&
                ComposeViewModel?.AttachFile?.HasAttachments != true)
            {
                return true;
            }
            
            var dialogService = _fnGetDialogService();
            var result = await dialogService.CreateMessageDialog(
                "Would you like to start a new email?",
                "It looks like you are in the middle of composing an email to another contact. Would you like to discard it and start a new email?",
                MessageDialogStyle.AffirmativeAndNegative,
                ex => MessageDialogResult.Canceled,
                new MetroDialogSettings() { DialogMessageFontSize = 12, AffirmativeButtonText = "Start new email"}
            );

            if (result != MessageDialogResult.Affirmative)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses whichever patient is currently open in the clinical system. If there is none, a
        /// patient search runs first.
        /// </summary>
        private async Task _OpenComposeViewWithTemplate(Template template)
        {
            await _SelectPatientIfNeededAndOpenComposeView(SystemPatient, () =>
                _fnSearchForPatient(_ => { }), initialTemplate: template);
        }
        
        /// <summary>
        /// A failed lookup gives null rather than throwing, and callers pass that null on as "no
        /// template".
        /// </summary>
        private async Task<Template> _LoadTemplateFromUseCase(UseCase templateUseCase)
        {
            var result = await _externalEmailService.GetClinicianMessagingService().GetTemplateByUseCase(templateUseCase);
            return result.Success ? result.Template : null;
        }
        
        /// <summary>
        /// Builds the referral template from fixed text with the triage answers inserted. The
        /// %PATIENT_PHONE_NUMBER% token is kept literally in the body.
        /// </summary>
        private static Template _CreateCpcsTemplateWithTriageDetails(PatientTriageRequestDetailsWrapper ptAnswers)
        {
            var formattedTriageDetails = _FormPatientTriageDetails(ptAnswers.Details);
            var body =
                $"Please could you review this patient who is suitable for the Community Pharmacy Consultation Service. I would be grateful if you could contact the patient to arrange this as soon as possible.\n\nDetails of Referral\n\n{formattedTriageDetails}\nPatient's contact number: %PATIENT_PHONE_NUMBER%\n\nPlease reply if the patient is uncontactable or if you are unable to accept this referral.\n\nPlease find more information on how to claim for CPCS referrals received via NHSmail:\n\nhttps://support.example/en/articles/how-to-claim-for-cpcs-referrals";
            return new Template(
                "cpcs-with-triage-id",
                "Pharmacy - refer to Community Pharmacy Consultation Scheme (CPCS)",
                body,
                TemplateType.PharmacyFirst,
                ImmutableArray.Create(new MedicalCodeIdentity("1362511000000107", Scheme.SNOMED)));
        }
        
        /// <summary>
        /// Each answer becomes "Question: Answer", and answers are joined by newlines. For example,
        /// two answers give "Q1: A1\nQ2: A2", and an empty array gives "".
        /// </summary>
        private static string _FormPatientTriageDetails(ImmutableArray<PatientTriageRequestDetails> ptAnswers) =>
            string.Join("\n", ptAnswers.Select(p => $"{p.Question}: {p.Answer}"));

        /// <summary>
        /// Each execution wraps _GetConversation in Observable.FromAsync. TakeUntil ends it as soon
        /// as the list selects a different non-null case reference, and that unsubscription cancels
        /// the token passed to the service. Deselecting (a null reference) does not cancel a load.
        /// Results are delivered on the dispatcher.
        /// </summary>
        private ReactiveCommand<string, GetConversationResult> _SetUpGetConversationCommand(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<string> commandTrigger)
        {
            var command =
                ReactiveCommand.CreateFromObservable<string, GetConversationResult>(caseReference =>
                    Observable.FromAsync(token => _GetConversation(caseReference, token))
                        .TakeUntil(ConversationList
                            .WhenAnyValue(x => x.SelectedConversation)
                            .Select(x => x?.CaseReference)
                            .Where(cr => cr != null && cr != caseReference)),
                    outputScheduler: schedulerProvider.Dispatcher
                );

            // The failure flag is reset at the start of each load, so a previous error disappears
            // while a retry is running.
            command.IsExecuting
                .Subscribe(isExecuting =>
                {
                    if (isExecuting) LoadConversationFailed = false;
                    LoadingConversation = isExecuting;
                })
                .DisposeWith(_compositeDisposable);

            // A successful load is wrapped in a summary for the current subfolder and shown as a
            // topic. A failed load only sets the failure flag and leaves the right-hand side as it
            // was.
            command.Subscribe(result =>
                {
                    if (!result.Success)
                    {
                        LoadConversationFailed = true;
                        return;
                    }

                    var topic = new ExternalEmailTopicSummaryViewModel(result.Conversation, _latestSelectedSubfolder.LatestValue, null);
                    _DisplayTopicView(topic);
                })
                .DisposeWith(_compositeDisposable);

            // Executes through the public property, which is assigned from this method's return
            // value.
            commandTrigger
                .Subscribe(caseReference =>
                {
                    ((ICommand)GetConversationCommand).Execute(caseReference);
                })
                .DisposeWith(_compositeDisposable);

            return command;
        }

        /// <summary>
        /// Measures the fetch and records whether it succeeded, whether it was served from cache,
        /// and how long it took in milliseconds.
        /// </summary>
        private async Task<GetConversationResult> _GetConversation(string caseReference, CancellationToken token)
        {
            var stopwatch = Stopwatch.StartNew();
            var result = await _clinicianMessagingService.GetConversation(caseReference, token);
            _tracker.TrackClinicianConversationLoaded(result.Success, result.FromCache, stopwatch.Elapsed.TotalMilliseconds);
            return result;
        }

        /// <summary>
        /// The view is disabled for the length of the search. The callback records whether a
        /// suggested patient was chosen for this conversation.
        /// </summary>
        private async Task<PatientThreadPatient> _SearchForPatient(string conversationId)
        {
            IsEnabled = false;
            var result = await _fnSearchForPatient(selectedSuggestedPatient =>
            {
                _tracker.TrackClinicianConversationPatientMatchSelect(conversationId, selectedSuggestedPatient);
            });
            IsEnabled = true;
            return result;
        }

        /// <summary>
        /// Unmatched conversations get a matching panel and matched ones clear it. A null summary
        /// clears the right-hand side only when it shows neither compose, use cases nor an
        /// assignment confirmation, so those views survive a lost selection.
        /// </summary>
        private void _DisplayTopicView(ExternalEmailTopicSummaryViewModel topicSummary)
        {
            var conversationId = topicSummary?.EmailConversation.EmailConversationId;
            PatientMatching = topicSummary?.EmailConversation
                                  .Patient.PatientIdentity.IsUnmatched() == true
                ? _CreatePatientMatchingViewModel(conversationId,
                    () => _SearchForPatient(conversationId),
                    topicSummary.EmailConversation)
                : null;

            if (topicSummary == null && CurrentRhsDisplay != RhsDisplay.Compose && CurrentRhsDisplay != RhsDisplay.UseCases && CurrentRhsDisplay != RhsDisplay.AssignedConfirmation)
            {
                _ClearRightHandSide();
                _latestSelectedSubfolderAndConversation.UpdateFromExisting(existing => (
                    existing.Subfolder, null, RhsDisplay.Empty));
                return;
            }

            if (topicSummary == null) return;

            // The compose view and confirmations are cleared here, but the topic is not. The main
            // subscription rebuilds the topic when the new case reference differs from what is
            // shown.
            ComposeViewModel = null;
            SentConfirmation = null;
            AssignedConfirmation = null;

            _latestSelectedSubfolderAndConversation.UpdateFromExisting(existing => (
                existing.Subfolder, topicSummary.EmailConversation, RhsDisplay.Topic));
        }

        /// <summary>
        /// Clears the right-hand side, then builds a topic view for the conversation. The Sent
        /// subfolder is passed in as a flag so the topic view knows it is in the sent folder.
        /// </summary>
        private void _SelectTopic(PatientEmailConversation conversation, Subfolder subfolder)
        {
            _ClearRightHandSide();
            // Scroll target: in Open, the last incoming email; in Sent, the last outgoing one; in
            // Done, the last email. It is null when none match. Any other Subfolder
            // value throws.
            var emailToScrollTo = conversation.Emails.LastOrDefault(x => _FilterEmailToScrollToForSubfolder(x, subfolder));
            SelectedTopic = _CreateExternalEmailTopicViewModel(conversation, conversation.Patient.PatientIdentity,
                emailToScrollTo, subfolder == Subfolder.Sent);
        }

        private static bool _FilterEmailToScrollToForSubfolder(EmailMessage email, Subfolder subfolder) =>
            subfolder switch
            {
                Subfolder.Open => email.EmailMessageType == EmailMessageType.Incoming,
                Subfolder.Sent => email.EmailMessageType == EmailMessageType.Outgoing,
                Subfolder.Done => true,
                _ => throw new ArgumentOutOfRangeException(nameof(subfolder), subfolder, null)
            };

        /// <summary>
        /// Re-selecting the current subfolder does nothing. Otherwise the conversation and display
        /// are reset to Empty before the separate subfolder stream changes the list filter, and the
        /// bar's index is updated to match.
        /// </summary>
        private void _UpdateSubfolderSelection(Subfolder subfolder)
        {
            if (_latestSelectedSubfolderAndConversation.LatestValue.Subfolder == subfolder) 
                return;
            
            _ClearRightHandSide();
            _latestSelectedSubfolderAndConversation.Update((subfolder, null, RhsDisplay.Empty));
            _latestSelectedSubfolder.Update(subfolder);
            SubfolderBar.SelectedIndex = (int)subfolder;
            _tracker.TrackSelectedSubfolder(subfolder.ToString());
        }

        /// <summary>
        /// Called from the tuple's change callback, so Subject follows every change of conversation
        /// or display.
        /// </summary>
        private void _UpdateSubject(PatientEmailConversation conversation, RhsDisplay rhsDisplay)
        {
            var conversationAndDefaultListViewShowing = conversation != null &&
                                                        (rhsDisplay == RhsDisplay.Topic ||
                                                         rhsDisplay == RhsDisplay.Compose);

            // The raw subject is shown only in topic or compose views with a conversation, and
            // only when the patient is unmatched or the subject is not in the format
            // IsValvirelSubject recognises.
            var shouldShowSubject = conversationAndDefaultListViewShowing
                                     && (conversation.Patient.PatientIdentity.IsUnmatched()
                                         || !_subjectParser.IsValvirelSubject(conversation.Subject));

            Subject = shouldShowSubject ? conversation.Subject : null;
        }

        /// <summary>
        /// Keeps the subfolder and conversation, and replaces only the display.
        /// </summary>
        private void _UpdateRhsDisplay(RhsDisplay rhsDisplay)
        {
            _latestSelectedSubfolderAndConversation.UpdateFromExisting(existing =>
                (existing.Subfolder, existing.SelectedEmailConversation, rhsDisplay));
        }

        /// <summary>
        /// The old topic is disposed on change. Clicks are recorded only when a new topic is set,
        /// not when it is cleared.
        /// </summary>
        public ExternalEmailTopicViewModel SelectedTopic
        {
            get => _selectedTopic;
            private set => SetPropertyWithActionAndDisposeOldValueOnChange(ref _selectedTopic, value,
                _ =>
                {
                    if (value != null)
                    {
                        _tracker.TrackClinicianConversationSummaryClick(
                            SelectedTopic.EmailConversationId,
                            !SelectedTopic.Patient.PatientIdentity.IsUnmatched(),
                            SelectedInbox.FolderName,
                            _latestSelectedSubfolder.LatestValue);
                    }
                });
        }

        /// <summary>
        /// The old compose view is disposed whenever this is replaced or cleared.
        /// </summary>
        public ExternalEmailComposeViewModel ComposeViewModel
        {
            get => _composeViewModel;
            set => SetPropertyAndDisposeOldValueOnChange(ref _composeViewModel, value);
        }

        public ExternalEmailSentConfirmationViewModel SentConfirmation
        {
            get => _sentConfirmation;
            private set => SetProperty(ref _sentConfirmation, value);
        }

        private AssignedConfirmationViewModel _assignedConfirmation;

        public AssignedConfirmationViewModel AssignedConfirmation
        {
            get => _assignedConfirmation;
            private set => SetProperty(ref _assignedConfirmation, value);
        }

        public UseCasesViewModel UseCasesViewModel
        {
            get => _useCasesViewModel;
            private set => SetProperty(ref _useCasesViewModel, value);
        }

        public ConversationListViewModel ConversationList { get; }

        public ImmutableArray<EmailFolderViewModel> LeftPaneFolders
        {
            get => _leftPaneFolders;
            private set => SetProperty(ref _leftPaneFolders, value);
        }

        public PatientDetailsViewModel PatientDetails
        {
            get => _patientDetails;
            private set => SetProperty(ref _patientDetails, value);
        }

        private PatientMatchingViewModel _patientMatching;

        public PatientMatchingViewModel PatientMatching
        {
            get => _patientMatching;
            set => SetProperty(ref _patientMatching, value);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public string EmptyRightPaneText
        {
            get => _emptyRightPaneText;
            private set => SetProperty(ref _emptyRightPaneText, value);
        }

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => SetProperty(ref _isEnabled, value);
        }

        public bool ShowReadOnlyBanner => _interactionMode != SolvelinInteractionMode.Normal;

        public bool ShowReadOnlyText => _interactionMode == SolvelinInteractionMode.ReadOnly;
        
        public bool ShowReadAndReplyOnlyText => _interactionMode == SolvelinInteractionMode.ReadAndReplyOnly;

        public int ReadOnlyBannerHeight => ShowReadOnlyBanner ? 140 : 0;

        public ICommand OpenReadOnlyInformation { get; }

        public string ClinicalSystem
        {
            get => _clinicalSystem;
            private set => SetProperty(ref _clinicalSystem, value);
        }

        private bool _showUnassignedNotificationsBanner;
        public bool ShowUnassignedNotificationsBanner
        {
            get => _showUnassignedNotificationsBanner;
            private set => SetProperty(ref _showUnassignedNotificationsBanner, value);
        }

        public RelayCommand ReadUnassignedNotificationsBannerCommand { get; }
        public string UnassignedNotificationsBannerText { get; }
        
        /// <summary>
        /// Read from the tuple, so it reflects the last update even before the main subscription
        /// has processed it.
        /// </summary>
        public RhsDisplay CurrentRhsDisplay => _latestSelectedSubfolderAndConversation.LatestValue.RhsDisplay;

        /// <summary>
        /// A failed match shows an error dialog and returns false, so the caller leaves the
        /// matching panel in place.
        /// </summary>
        private async Task<bool> _TryMatchPatientToConversation(PatientThreadPatient patient,
            PatientEmailConversation conversation)
        {
            var result = await _externalEmailService.MatchPatientToConversationAsync(patient, conversation);
            if (!result.Success)
            {
                var dialogService = _fnGetDialogService.Invoke();
                await dialogService.CreateMessageDialog("Matching failed",
                    "An error occurred when matching this patient to the conversation. Please try again.",
                    MessageDialogStyle.Affirmative,
                    ex => MessageDialogResult.Canceled,
                    new MetroDialogSettings() { DialogMessageFontSize = 12 });
            }

            return result.Success;
        }

        /// <summary>
        /// Disabled means the patient is already open in the principal system. For example, a
        /// system name "X" gives "Open in X" when enabled.
        /// </summary>
        private string _GetOpenInPrincipalSystemHoverText(bool enabled, string principalSystemName)
        {
            if (enabled == false)
                return $"This patient is already open in {principalSystemName}";
            return $"Open in {principalSystemName}";
        }

        /// <summary>
        /// Both search and change-patient run the same search and record different events.
        /// Confirming records an event, then tries the match; on success the header shows the new
        /// patient and the matching panel closes.
        /// </summary>
        private PatientMatchingViewModel _CreatePatientMatchingViewModel(string conversationId,
            Func<Task<PatientThreadPatient>> searchForPatient,
            PatientEmailConversation selectedEmailConversation)
        {
            return new PatientMatchingViewModel(
                async () =>
                {
                    _tracker.TrackClinicianConversationPatientMatchSearch(conversationId);
                    return await searchForPatient();
                },
                async () =>
                {
                    _tracker.TrackClinicianConversationPatientMatchChange(conversationId);
                    return await searchForPatient();
                },
                async patient =>
                {
                    _tracker.TrackClinicianConversationPatientMatchConfirm(conversationId);
                    if (await _TryMatchPatientToConversation(patient, selectedEmailConversation))
                    {
                        _UpdateTopPatientDetails(patient, selectedEmailConversation);
                        PatientMatching = null;
                    }
                },
                "ExternalEmail patient matching");
        }

        /// <summary>
        /// A null patient clears the matching panel. Both a null patient and a patient without an
        /// identity clear the header and the open button.
        /// </summary>
        private void _UpdateTopPatientDetails(PatientThreadPatient topPatient,
            PatientEmailConversation selectedEmailConversation)
        {
            if (topPatient == null)
                PatientMatching = null;

            if (topPatient?.PatientIdentity != null)
            {
                // The open button is enabled only when the header patient is not the one already
                // open in the clinical system. For example, when viewing a conversation about the
                // patient who is already open, the button is disabled and its hover text says so.
                var openInPrincipalSystemEnabled = topPatient.PatientIdentity.IdentifiesSamePatient(SystemPatient?.PatientIdentity)
                    == false;
                OpenInPrincipalSystem = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(()
                    => _fnOpenInPrincipalSystem(topPatient.PatientIdentity),
                    true,
                    _GetOpenInPrincipalSystemHoverText(openInPrincipalSystemEnabled, _principalSystem.GetDescription()),
                    "",
                    openInPrincipalSystemEnabled,
                    "");

                // The unmatch button is shown only when all of these hold: the topic display is
                // active, the unmatch feature is on, a topic is selected whose patient is matched,
                // and the conversation's first email is incoming. Compose views pass a null
                // conversation here, so they never get the button.
                var isConversationViewWithKnownPatient = CurrentRhsDisplay == RhsDisplay.Topic
                                                         && _isUnmatchEnabled
                                                         && SelectedTopic != null
                                                         && SelectedTopic.Patient?.PatientIdentity
                                                             ?.IsUnmatched() != true;

                var canUnmatchThisConversation = selectedEmailConversation != null
                                                 && selectedEmailConversation.Emails.FirstOrDefault()
                                                     ?.EmailMessageType == EmailMessageType.Incoming;

                var isVisibleFlag = isConversationViewWithKnownPatient && canUnmatchThisConversation;

                UnmatchButton = isVisibleFlag
                    ? ButtonFactory.CreateSpinnerWithDisabledWhilePerform(async () =>
                        await _StartUnmatchCurrentConversationFlow(), "Unmatch")
                    : null;

                PatientDetails = new PatientDetailsViewModel(topPatient.PatientInfo, UnmatchButton,
                    OpenInPrincipalSystem);
                return;
            }

            OpenInPrincipalSystem = null;
            PatientDetails = null;
        }

        /// <summary>
        /// Asks for confirmation, unmatches the tuple's current conversation, and on success swaps
        /// the patient header for a matching panel for that conversation. Declining, or having no
        /// conversation, leaves everything unchanged.
        /// </summary>
        private async Task _StartUnmatchCurrentConversationFlow()
        {
            if (SelectedTopic == null)
                return;

            var dialogService = _fnGetDialogService.Invoke();
            var dialogResult = await dialogService.CreateMessageDialog(
                "Would you like to unmatch the current patient from this conversation?",
                default(string),
                MessageDialogStyle.AffirmativeAndNegative,
                _ => MessageDialogResult.Canceled,
                new MetroDialogSettings() { DialogMessageFontSize = 12, AffirmativeButtonText = "Confirm" });

            if (dialogResult != MessageDialogResult.Affirmative)
                return;

            var conversation = _latestSelectedSubfolderAndConversation.LatestValue.SelectedEmailConversation;
            if (conversation == null)
                return;

            var unmatchResult = await _externalEmailService.UnmatchPatientFromConversationAsync(conversation);

            if (!unmatchResult.Success)
            {
                var notificationService = _fnGetDialogService.Invoke();
                // One known server message is replaced with advice. A null or empty error gets a
                // generic retry message, and any other error text is shown as it is.
                var messageContents = unmatchResult.Error switch
                {
                    _ when unmatchResult.Error
                        == "Un-matching patients from conversations that were not manually matched is not allowed."
                        => "A conversation can only be unmatched if it was previously manually matched. If the patient is incorrect, consider replying to the sender and/or removing the message.",
                    null or "" => "An error occurred when unmatching the patient from the conversation. Please try again.",
                    _ => unmatchResult.Error
                };
                await notificationService.CreateMessageDialog("Unmatch failed",
                    messageContents,
                    MessageDialogStyle.Affirmative,
                    ex => MessageDialogResult.Canceled,
                    new MetroDialogSettings() { DialogMessageFontSize = 12 });
                return;
            }

            PatientDetails = null;

            var conversationId = SelectedTopic.EmailConversationId;
            PatientMatching = _CreatePatientMatchingViewModel(conversationId,
                () => _SearchForPatient(conversationId),
                conversation);
        }

        /// <summary>
        /// On success, the right-hand side is emptied and the conversation is deselected in the
        /// tuple. Analytics record both success and failure.
        /// </summary>
        private async Task _ArchiveConversation(PatientEmailConversation conversation)
        {
            var result = await _clinicianMessagingService.Archive(conversation.Id, conversation.RowVersion);
            if (result.Success)
            {
                _ClearRightHandSide();

                _latestSelectedSubfolderAndConversation.UpdateFromExisting(
                    existing => (existing.Subfolder, null, RhsDisplay.Empty));
            }

            _tracker.TrackClickedMarkAsDone(result.Success, conversation.Patient.PatientIdentity.IsUnmatched());
        }

        /// <summary>
        /// On success, the conversation is reloaded through the load command, and the refreshed
        /// topic view replaces the current one.
        /// </summary>
        private async Task _UnarchiveConversation(PatientEmailConversation conversation)
        {
            var result = await _clinicianMessagingService.Unarchive(conversation.Id, conversation.RowVersion);

            if (result.Success)
            {
                ((ICommand)GetConversationCommand).Execute(conversation.CaseReference);
            }

            _tracker.TrackClickedReOpen(result.Success);
        }

        /// <summary>
        /// On success, the topic view is replaced by an assignment confirmation showing the
        /// assignee's name and notes. On failure, an error dialog is shown and the topic stays
        /// open.
        /// </summary>
        private async Task _AssignUserToConversation(PatientEmailConversation conversation, AssigneeBase assignee,
            string notes)
        {
            var result = await _externalEmailService.AssignConversationToUserAsync(conversation, assignee, notes);

            if (result.Success)
            {
                _ClearRightHandSide();
                AssignedConfirmation = new AssignedConfirmationViewModel(assignee.Name,
                    conversation.CaseReference, conversation.Patient,
                    notes);
                _UpdateRhsDisplay(RhsDisplay.AssignedConfirmation);
            }
            else
            {
                var dialogService = _fnGetDialogService();
                await dialogService.CreateMessageDialog("Assignment failed",
                    "An error occurred when assigning this conversation. Please try again.",
                    MessageDialogStyle.Affirmative,
                    ex => MessageDialogResult.Canceled,
                    new MetroDialogSettings() { DialogMessageFontSize = 12 });
            }
        }

        /// <summary>
        /// Only queues the conversation. The pipeline built in the constructor decides whether a
        /// MarkRead call is needed.
        /// </summary>
        private void _MarkConversationAsRead(PatientEmailConversation selectedEmailConversation)
        {
            _subjectMarkAsRead.SafeOnNext(selectedEmailConversation);
        }

        /// <summary>
        /// With no system patient identity, the user must pick a patient first. The view is
        /// disabled during that search, and cancelling it (null patient or identity) opens nothing.
        /// </summary>
        private async Task _SelectPatientIfNeededAndOpenComposeView(
            PatientThreadPatient systemPatient,
            Func<Task<PatientThreadPatient>> fnSearchForPatient,
            IEmailable initialRecipient = null,
            Template initialTemplate = null,
            InitialAttachments initialAttachments = InitialAttachments.None)
        {
            if (systemPatient?.PatientIdentity == null)
            {
                IsEnabled = false;
                var patient = await fnSearchForPatient();
                IsEnabled = true;

                if (patient?.PatientIdentity != null)
                {
                    await _OpenComposeNew(patient, patient.PatientIdentity, initialRecipient, initialTemplate, initialAttachments);
                }
            }
            else
            {
                await _OpenComposeNew(systemPatient, systemPatient.PatientIdentity, initialRecipient, initialTemplate, initialAttachments);
            }
        }

        /// <summary>
        /// A new message has no conversation to reply to, and incoming attachments are not saved to
        /// the record.
        /// </summary>
        private Task _OpenComposeNew(PatientThreadPatient patient, PatientIdentity patientIdentity, IEmailable initialRecipient,
            Template initialTemplate = null, InitialAttachments initialAttachments = InitialAttachments.None)
        {
            return _OpenCompose(patient, patientIdentity, null, false, initialRecipient, initialTemplate, initialAttachments);
        }

        /// <summary>
        /// The matching panel is closed because a reply uses the conversation's existing patient.
        /// </summary>
        private Task _OpenComposeReply(PatientEmailConversation conversationToReplyTo, PatientIdentity patientIdentity,
            bool saveIncomingAttachmentsToRecord)
        {
            PatientMatching = null;
            return _OpenCompose(
                conversationToReplyTo.Patient,
                patientIdentity,
                conversationToReplyTo,
                saveIncomingAttachmentsToRecord);
        }
            
        /// <summary>
        /// Shared by new messages and replies. It clears the right-hand side, builds the compose
        /// view, switches the tuple to Compose, refreshes the header, and only then adds any
        /// initial attachments, which need the compose view to exist.
        /// </summary>
        private async Task _OpenCompose(
            PatientThreadPatient patient,
            PatientIdentity patientIdentity,
            PatientEmailConversation conversationToReplyTo,
            bool saveIncomingAttachmentsToRecord,
            IEmailable initialRecipient = null,
            Template initialTemplate = null,
            InitialAttachments initialAttachments = InitialAttachments.None)
        {
            _ClearRightHandSide();

            // The cache is given the patient's identity and null, and its result becomes the
            // compose view's attachment provider.
            var attachmentProvider = _attachmentProviderCache.HandleCachedAttachmentsForProvider(patient.PatientIdentity, null);

            ComposeViewModel = new ExternalEmailComposeViewModel(
                _externalEmailService,
                _clinicianMessagingService,
                _clinicalSystemService,
                _schedulerProvider,
                _fnGetDialogService(),
                _systemCalls,
                _uriOpenerService,
                _attachmentService,
                attachmentProvider,
                _settingsService,
                _secureEmailAddressValidator,
                _clinicianMessagingDomainValidator,
                _recordViewService,
                _fuzzySearchService,
                _chainWebAppService,
                _localPersistence,
                _contactSearchService,
                (ptp, caseReference, to, emailAddress, saveSuccess, isTestFlow) => _OnSendComplete(ptp, caseReference, to, emailAddress, saveSuccess,
                    conversationToReplyTo == null,
                    isTestFlow
                ),
                _fnOpenDirectory,
                patient,
                patientIdentity,
                conversationToReplyTo,
                saveIncomingAttachmentsToRecord,
                _patientContactDetails,
                _userIdentity?.Email,
                initialRecipient,
                initialTemplate);

            // A reply keeps its conversation in the tuple; a new message puts null there.
            _latestSelectedSubfolderAndConversation.UpdateFromExisting(
                existing => (existing.Subfolder, conversationToReplyTo, RhsDisplay.Compose));
            // Passing null as the conversation means the unmatch button is not offered while
            // composing.
            _UpdateTopPatientDetails(patient, null);

            await _UpdateInitialAttachments(initialAttachments);
        }

        /// <summary>
        /// Each case is skipped unless its feature flag is on. None, and any other value, adds
        /// nothing.
        /// </summary>
        private async Task _UpdateInitialAttachments(InitialAttachments initialAttachments)
        {
            switch (initialAttachments)
            {
                case InitialAttachments.Files:
                    if (_isAttachFirstFeatureEnabled)
                    {
                        await (ComposeViewModel?.AttachFirst() ?? Task.CompletedTask);
                    }
                    break;
                case InitialAttachments.PatientRecordSummary:
                    if (_isGpOptedInToRecordView)
                    {
                        ComposeViewModel?.AttachPatientRecordFirst();
                    }
                    break;
            }
        }

        /// <summary>
        /// Replaces the compose view with a sent confirmation and switches the display to it. The
        /// confirmation then provides the header patient through the main subscription's priority
        /// order.
        /// </summary>
        private void _OnSendComplete(PatientThreadPatient patient, string caseReference, EmailContact to, string emailAddress, bool? saveSuccess, bool firstMessageInConversation, bool isTestFlow)
        {
            _ClearRightHandSide();

            SentConfirmation = new ExternalEmailSentConfirmationViewModel(
                _externalEmailService,
                _schedulerProvider,
                patient,
                caseReference,
                to,
                emailAddress,
                saveSuccess,
                firstMessageInConversation,
                isTestFlow
            );
            _UpdateRhsDisplay(RhsDisplay.SentConfirmation);
        }

        private ExternalEmailTopicViewModel _CreateExternalEmailTopicViewModel(
            PatientEmailConversation conversation,
            PatientIdentity patientIdentity,
            EmailMessage emailToScrollTo,
            bool isInSentFolder)
        {
            // Prepares the attachment cache for this patient before the topic view is built.
            _attachmentProviderCache.HandleCachedAttachmentsForProvider(patientIdentity, null);

            return new ExternalEmailTopicViewModel(
                _schedulerProvider,
                _externalEmailService,
                _chainWebAppService,
                _fnGetDialogService(),
                (conv, identity, saveAttachmentsToRecord) =>
                {
                    _OpenComposeReply(conv, identity, saveAttachmentsToRecord);
                    _tracker.TrackClickedComposeEmail(isReply: true);
                },
                _MarkConversationAsRead,
                _ArchiveConversation,
                _UnarchiveConversation,
                _AssignUserToConversation,
                conversation,
                patientIdentity,
                emailToScrollTo,
                isInSentFolder,
                selectedFolderName: SelectedInbox.FolderName,
                selectedSubfolder: _latestSelectedSubfolder.LatestValue,
                _clinicianMessagingService,
                _interactionMode);
        }

        /// <summary>
        /// The button clears the right-hand side and the list selection, then shows use cases,
        /// where the user picks what to write. It is visible only in Normal mode.
        /// </summary>
        private ButtonViewModel _CreateComposeButtonViewModel() =>
            new(new RelayCommand(() =>
            {
                _ClearRightHandSide();
                ConversationList.SelectedConversation = null;
                _UpdateRhsDisplay(RhsDisplay.UseCases);
                _tracker.TrackClickedComposeEmail(isReply: false);
            }), "New message", "", visible: _interactionMode == SolvelinInteractionMode.Normal, enabled: true);

        /// <summary>
        /// The settings are read once, when the view model is built, so later settings changes do
        /// not update this flag.
        /// </summary>
        private UseCasesViewModel _CreateUseCasesViewModel(
            Func<Task<PatientThreadPatient>> fnSearchForPatient)
        {
            var settings = _settingsService.GetAppSettings();
            // First-reply needs both features, and the clinical system must also be TPP or ALTATEC.
            var isFirstReplyEnabled = settings.AreFeaturesEnabled(FeatureName.IsGpEnabledForRecordView,
                FeatureName.ClinicianInitiateV1Enabled);
            
            var principalSystemType = _clinicalSystemService.DetectPrincipalSystemType();
            var isFirstReplyForTppOrAltatec =
                isFirstReplyEnabled && (principalSystemType == PrincipalSystemType.SystmOne ||
                                       principalSystemType == PrincipalSystemType.Altatec);

            return new UseCasesViewModel(
                _uriOpenerService,
                _settingsService,
                _externalEmailService,
                async (template, initialAttachments) =>
                {
                    _ClearRightHandSide();
                    await _SelectPatientIfNeededAndOpenComposeView(SystemPatient, fnSearchForPatient, initialTemplate: template, initialAttachments: initialAttachments);
                },
                _openFeedbackWindow,
                isFirstReplyForTppOrAltatec,
                principalSystemType);
        }

        /// <summary>
        /// The flag is set after the compose attempt whether or not a patient was picked, so the
        /// initial recipient is tried only once.
        /// </summary>
        private async Task _StartComposeToRecipient(IEmailable recipient)
        {
            _ClearRightHandSide();
            await _SelectPatientIfNeededAndOpenComposeView(
                SystemPatient,
                () => _fnSearchForPatient(_ => { }),
                recipient);
            _isInitialRecipientEmailPrepopulated = true;
        }
        
        /// <summary>
        /// Clears all four right-hand views but leaves the tuple alone. Callers update the display
        /// themselves afterwards.
        /// </summary>
        private void _ClearRightHandSide()
        {
            ComposeViewModel = null;
            SentConfirmation = null;
            SelectedTopic = null;
            AssignedConfirmation = null;
        }

        private EmailFolderViewModel _selectedInbox;

        /// <summary>
        /// isInitialSet is true only for the constructor's first assignment, which is not tracked.
        /// Each change shows the banner only for the Unassigned folder when the user has not closed
        /// it, and moves the list filter to the new folder's id.
        /// </summary>
        public EmailFolderViewModel SelectedInbox
        {
            get => _selectedInbox;
            set
            {
                var isInitialSet = SelectedInbox == null;
                SetPropertyWithAction(ref _selectedInbox, value, folder =>
                {
                    if (!isInitialSet)
                    {
                        _tracker.TrackClinicianConversationFolderClick(folder.FolderName);
                    }
                    ShowUnassignedNotificationsBanner =
                        folder.FolderName == "Unassigned" && !_externalEmailService.GetUserHasClosedUnassignedBanner();
                    _SetFilter(ConversationList?.CurrentFilter.WithFolderId(folder.Id));
                });
            }
        }
    }
}
