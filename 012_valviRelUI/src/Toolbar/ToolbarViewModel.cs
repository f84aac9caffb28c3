/*
 * Drives a WPF toolbar. Four streams (user state, app settings, organisation approval and current
 * patient) are combined with CombineLatest and moved to the dispatcher. On each emission the code
 * builds an immutable ToolbarState snapshot and rebuilds buttons, menu commands, status text and
 * icons from it. While logged in, two more streams also replace the snapshot and trigger the same
 * rebuild: clinical-system connection changes and whether any reasons are loaded. Other
 * subscriptions open, resize or hide windows through IWindowFactory when services ask for it, and
 * two dispatcher timers delay showing and hiding the connection status bar. Subscriptions made in
 * the constructor live until Dispose, while the per-login ones are torn down and recreated on
 * every combined emission.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces.Webview;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using valviRel.UI.SyneNor;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Serilog;
using Serilog.Events;
using LatestValueObservable = Valvirel.Library.Extensions.LatestValueObservable;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// Bound by the toolbar view. Most setters are private, so state changes only through the
    /// subscription pipeline and the public handlers the view calls. WindowState, SelectedReason,
    /// MousePositionY and TopRelativeToScreen are the exceptions the view writes directly.
    /// </summary>
    public class ToolbarViewModel : ViewModelBase, IToolbarViewModel, IDisposable
    {
        /// <summary>
        /// Connection health as the toolbar shows it. _ToValidity maps every ConnectionType to
        /// Normal, Connecting, Warning or Error. Unknown is only the value the constructor starts
        /// with, and _UpdateShowConnectionStatusBar treats it like a problem state, so the status
        /// bar is shown.
        /// </summary>
        public enum ValidityType
        {
            Unknown,
            Normal,
            Connecting,
            Warning,
            Error
        }

        /// <summary>
        /// Menu icon paths. The empty image is the default and is also used while authorised or in
        /// any status other than UnAuthorised. The amber image is chosen by _SetIconsState only for
        /// AuthorisedStatus.UnAuthorised.
        /// </summary>
        private const string _menuIconResourceEmpty = @"../Resources/Empty-64.png";
        private const string _menuIconResourceWarning = @"../Resources/icons8-user-64-amber.png";
        private const string _menuIconResourceError = @"../Resources/icons8-user-64-red.png";

        /// <summary>
        /// ChangeCreateNewReasonIcon swaps between these two images as the pointer enters and
        /// leaves the add-content control.
        /// </summary>
        private const string _addReason = @"../Resources/icons8-plus-math-30-grey.png";
        private const string _addReasonHover = @"../Resources/icons8-plus-math-30-green.png";

        /// <summary>
        /// The two link texts label the help link on warning and error items built by
        /// _BuildMessagePatientItem. _loadingPatientMessage is also the title
        /// _OnAnyToolbarStateChange searches for to keep the patient-lookup spinner item across
        /// rebuilds.
        /// </summary>
        private const string _warnLinkText = "Need help?";
        private const string _errorLinkText = "Click here for help";
        private const string _loadingPatientMessage = "Loading Patient...";

        /// <summary>
        /// Relative resource paths loaded as BitmapImage icons for the inbox, compose and ambient
        /// scribe buttons.
        /// </summary>
        private const string _patientThreadIconResource = @"../Resources/Toolbar/Toolbar-Mailbox.png";
        private const string _composeIconResource = @"../Resources/Toolbar/Toolbar-SMS.png";
        private const string _ambientScribeIconResource = @"../Resources/Toolbar/Toolbar-AmbientScribe.png";
        /// <summary>
        /// Incremented each time _CreateMessagePatientWindowForPatient opens a window and sent to
        /// analytics, so it counts opens over the life of this view model.
        /// </summary>
        private int _userOpenedSendSmsOnlyCount;
        private readonly IWindowFactory _windowFactory;
        /// <summary>
        /// Host callbacks. Close is used by the Close command and by a successful chain upgrade.
        /// Restart is used by logout, the browser update notification, the unified inbox logout
        /// stream and the developer settings window.
        /// </summary>
        private readonly Action _fnCloseApp;
        private readonly Action<RestartMode> _fnRestartApp;
        private readonly IServiceProvider _serviceProvider;
        /// <summary>
        /// Supplies the Dispatcher scheduler that every subscription observes on before touching
        /// bound properties, and the ThreadPool scheduler for the 24-hour browser update timer.
        /// </summary>
        private readonly IDesktopSchedulerProvider _schedulerProvider;
        private WindowState _windowState;
        private string _loggedInInitials;
        private bool _isLoggedIn;
        /// <summary>
        /// Replaced on every authorised state rebuild and set to null when logged out. The
        /// SyneNorSearch setter disposes the previous instance.
        /// </summary>
        private SyneNorViewModel _syneNorSearch;
        /// <summary>
        /// Reset to null straight after a selection is handled, so it is only non-null while the
        /// SelectedReason setter's action runs.
        /// </summary>
        private ReasonListItem _selectedReason;

        /// <summary>
        /// One-shot timers that stop themselves on tick. The show timer waits 1 second of hover
        /// before revealing the status bar while connected. The hide timer uses 3 seconds. Each
        /// tick handler checks the Tag so it only acts on its own timer.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _showOnDelayTimer;
        private readonly System.Windows.Threading.DispatcherTimer _hideOnDelayTimer;

        /// <summary>
        /// Immutable snapshot of every input the toolbar needs. Each With method copies the
        /// snapshot and replaces only the named parts. _OnAnyToolbarStateChange reads nothing but
        /// this snapshot, so a change from any one source is rendered together with the latest
        /// values of the others.
        /// </summary>
        private class ToolbarState
        {
            private ToolbarState(
                AuthorisedUserState userState,
                AppSettings appSettings,
                OrganisationUsersApproval approval,
                ProviderStateChange stateChange,
                bool anyLoadedReceptionContent)
            {
                UserState = userState;
                AppSettings = appSettings;
                Approval = approval;
                StateChange = stateChange;
                AnyLoadedReceptionContent = anyLoadedReceptionContent;
            }

            public AuthorisedUserState UserState { get; }

            public AppSettings AppSettings { get; }

            public OrganisationUsersApproval Approval { get; }

            public ProviderStateChange StateChange { get; }

            public bool AnyLoadedReceptionContent { get; }

            public ToolbarState WithProviderStateChange(ProviderStateChange stateChange)
            {
                return _Create(stateChange: stateChange);
            }

            public ToolbarState WithAnyContent(bool hasAnyContent)
            {
                return _Create(anyLoadedContent: hasAnyContent);
            }

            public ToolbarState WithChange(AuthorisedUserState userState, AppSettings appSettings, OrganisationUsersApproval approval)
            {
                return _Create(userState, appSettings, approval);
            }

            /// <summary>
            /// A null argument means keep the current value, so a part can never be set back to
            /// null through these methods. anyLoadedContent is a bool? so that false counts as a
            /// real value: WithAnyContent(false) gives false ?? current, which is false.
            /// </summary>
            private ToolbarState _Create(
                AuthorisedUserState userState = null,
                AppSettings appSettings = null,
                OrganisationUsersApproval approval = null,
                ProviderStateChange stateChange = null,
                bool? anyLoadedContent = null)
            {
                return new ToolbarState(
                    userState ?? UserState,
                    appSettings ?? AppSettings,
                    approval ?? Approval,
                    stateChange ?? StateChange,
                    anyLoadedContent ?? AnyLoadedReceptionContent);
            }

            /// <summary>
            /// Starting snapshot: Unknown user, no settings, not an admin, Closed provider state
            /// and no content. AppSettings stays null until the first WithChange, which
            /// _SetViewModelsFromAppSettings runs before it subscribes the other two inputs.
            /// </summary>
            public static ToolbarState Empty { get; } = new ToolbarState(
                AuthorisedUserState.Unknown,
                null,
                OrganisationUsersApproval.NotAdmin,
                ProviderStateChange.Closed,
                false);
        }

        /// <summary>
        /// Flattened view of a ProviderStateChange, built by _GetStateChangeData. It holds the
        /// header and description texts, the mapped ValidityType and the help action the error and
        /// warning paths open.
        /// </summary>
        private class ConnectionMessageState
        {
            public ConnectionMessageState(string displayText, string helperText, ValidityType validity, HelpAction openHelpPage)
            {
                DisplayText = displayText;
                HelperText = helperText;
                Validity = validity;
                OpenHelpPage = openHelpPage;
            }

            public string DisplayText { get; }

            public string HelperText { get; }

            public ValidityType Validity { get; }

            public HelpAction OpenHelpPage { get; }
        }

        /// <summary>
        /// Latest unsupported version type, or null while none has been reported. A non-null value
        /// switches notDisplayingVersionOutDatedWindow to false, which forces the user state to
        /// Unknown and empties the settings' features downstream.
        /// </summary>
        private readonly LatestValueObservable<UnsuportedVersionType?> _subjectChainUnsupportedType = LatestValueObservable.CreateNullableStructEquality<UnsuportedVersionType>(null);
        /// <summary>
        /// Current snapshot. It is only replaced on the dispatcher, since every source that updates
        /// it is observed there.
        /// </summary>
        private ToolbarState _toolbarState = ToolbarState.Empty;
        /// <summary>
        /// Subscriptions created in the constructor. They are disposed only in Dispose.
        /// </summary>
        private readonly System.IDisposable _runningSubscriptions;
        /// <summary>
        /// Per-login subscriptions from _OnAuthorisedCreateServiceObservables. They are disposed
        /// and recreated on every combined emission.
        /// </summary>
        private IDisposable _appChangeDisposable;
        private string _menuBadgeDisplay;
        private ICommand _addReasonCommand;
        /// <summary>
        /// Makes the first alphanumeric key typed in the search box send its analytics event only
        /// once per view model.
        /// </summary>
        private bool _hasTypedInSearchBoxBefore;

        /// <summary>
        /// Wires every service stream to the UI. _OnLoggedInOrSettingsChange calls
        /// RaiseCanExecuteChanged on commands created by _SetupMenuItemCommands, so those commands
        /// must exist before the first combined emission is handled.
        /// </summary>
        public ToolbarViewModel(
            IServiceProvider serviceProvider,
            IWindowFactory windowFactory,
            Action fnCloseApp,
            Action<RestartMode> fnRestartApp)
        {
            _serviceProvider = serviceProvider;
            _windowFactory = windowFactory;
            _fnCloseApp = fnCloseApp;
            _fnRestartApp = fnRestartApp;
            _schedulerProvider = _serviceProvider.DesktopSchedulerProvider;

            ConnectionStatus = ValidityType.Unknown;
            UserStatusText = "Valvirel";
            // Run once with MousePositionY at 0. That sets TopRelativeToContainer to 0, so 0 > 30
            // is false and the status bar starts at the bottom. No analytics is sent because
            // IsLoggedIn is still false.
            UpdateConnectionStatusBarDirection();

            // True while no unsupported version type is held, and false once MarkVersionInvalid
            // has set one.
            var notDisplayingVersionOutDatedWindow = _subjectChainUnsupportedType.GetObservable().Select(t => t == null);
            // While the version is marked unsupported, every user state is replaced by Unknown.
            // _OnAnyToolbarStateChange treats Unknown as not authorised and clears the logged-in
            // buttons.
            var validAuthStateObservable = serviceProvider
                .IdentityService
                .GetObservableUserState()
                .CombineLatest(notDisplayingVersionOutDatedWindow, (aus, isValid) => isValid ? aus : AuthorisedUserState.Unknown);
            // The settings object still flows while the version is unsupported, but with its
            // features emptied, so feature-gated commands and buttons turn off.
            var validAppSettingsObservable = serviceProvider.SettingsService
                .GetObservableAppSettings()
                .CombineLatest(notDisplayingVersionOutDatedWindow, (set, isValid) => isValid ? set : set.WithEmptyFeatures());
            var orgUsersObservable = serviceProvider.SettingsService.GetObservableOrganisationUserStatus();
            var patientObservable = serviceProvider.ClinicalSystemService.GetObservablePatientChange();

            // CombineLatest emits only after all four sources have emitted at least once, and then
            // on every change of any of them. ObserveOn moves the work to the dispatcher, because
            // the handler sets bound properties and collections.
            var updateTabChangeSubscription = validAuthStateObservable
                .CombineLatest(
                    validAppSettingsObservable,
                    orgUsersObservable,
                    patientObservable,
                    (userState, settings, orgUsers, patient) => (userState, settings, orgUsers, patient))
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(data =>
                {
                    _SetViewModelsFromAppSettings(data.userState, data.settings, data.orgUsers, data.patient);
                });

            // Requests from other parts of the app to open unified compose are turned into window
            // openings on the UI thread.
            var updateVoipSubscription = serviceProvider.WindowLauncherService.GetLaunchUnifiedComposeObservable().ObserveOn(_schedulerProvider.Dispatcher).Subscribe(_ =>
                windowFactory.OpenUnifiedCompose(serviceProvider.WebViewUrlProviderFactory.GetUnifiedComposeUrlProvider()));

            // Resize and hide requests are passed straight to the window factory with the window
            // type they name.
            var resizeSubscription = serviceProvider.WindowResizeService.GetResizeWindowObservable().ObserveOn(_schedulerProvider.Dispatcher).Subscribe(
                (config) => windowFactory.ResizeWindow(config.WindowType, config.Width, config.Height));

            var hideWindowSubscription = serviceProvider.WindowHideService.GetHideWindowObservable().ObserveOn(_schedulerProvider.Dispatcher).Subscribe(
                windowType => windowFactory.HideWindow(windowType));

            // Opens the ambient scribe window in settings mode: no scribe URL provider, only the
            // settings URL provider from the stream.
            var updateScribeSettingsSubscription = serviceProvider.WindowLauncherService.GetLaunchScribeSettingsObservable()
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(settingsUrlProvider =>
                {
                    windowFactory.OpenAmbientScribe(scribeUrlProvider: null, settingsUrlProvider);
                });

            // A request that carries a ContactId opens the external email window for a full
            // EmailContact built from all its fields. Otherwise only the address is wrapped in an
            // Emailable.
            var sendExternalEmailSubscription = serviceProvider
                .OpenSolvelinWindowProvider
                .Changes()
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(r =>
                {
                    if (r.ContactId != null)
                    {
                        EmailContact contact = new EmailContact(
                            r.ContactId,
                            r.EmailAddress,
                            r.DisplayName,
                            r.OrganisationName,
                            r.Service,
                            r.Institution,
                            r.ContactSourceType,
                            r.IsHidden,
                            r.Notes);
                        windowFactory.OpenExternalEmail(contact);
                        return;
                    }
                    windowFactory.OpenExternalEmail(new Emailable(r.EmailAddress));
                });

            // DispatcherTimer ticks run on the dispatcher thread, so the tick handlers can set
            // ShowConnectionStatusBar directly.
            _showOnDelayTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(1), Tag = "Show" };
            _showOnDelayTimer.Tick += _OnShowOnDelayTimerTick;

            _hideOnDelayTimer = new System.Windows.Threading.DispatcherTimer { Interval = TimeSpan.FromSeconds(3), Tag = "Hide" };
            _hideOnDelayTimer.Tick += _OnHideOnDelayTimerTick;

            // Only the StartStopDictation hotkey is acted on. Each press opens dictation with a
            // fresh dictation URL provider.
            IDisposable subscriptionGlobalDictateHotkeyPressed = serviceProvider.GlobalHotkeyService.GetHotkeyPressedObservable()
                .Where(x => x == HotkeyCommand.StartStopDictation)
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(_ => windowFactory.OpenDictation(
                                   serviceProvider.WebViewUrlProviderFactory.GetDictationUrlProvider()));

            // Take(1) makes only the first true value count. SelectMany then starts a 24-hour
            // timer on the thread pool, and when it fires the notification window is shown on the
            // dispatcher. Disposing the subscription before then cancels the pending notification.
            IDisposable subscriptionOpenVersionOutOfDateWindowIfNeeded = serviceProvider.Webview2EnvironmentHandler
                .GetNewBrowserVersionAvailableObservable()
                .GetObservable()
                .Where(newVersionAvailable => newVersionAvailable)
                .Take(1)
                .SelectMany(_ =>
                {
                    Log.Information(
                        "Browser update detected, starting 24-hour countdown before showing notification");
                    return Observable.Timer(
                        TimeSpan.FromHours(24),
                        _schedulerProvider.ThreadPool);
                })
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(_ =>
                {
                    Log.Information("24 hours elapsed, showing browser update notification");
                    windowFactory.ShowBrowserUpdateNotificationWindow(
                        fnRestart: () =>
                        {
                            _fnRestartApp.Invoke(RestartMode.RestartNormal);
                        });
                });

            // Everything created above is grouped so that Dispose can release it in a single call.
            _runningSubscriptions = new CompositeDisposable(
                updateTabChangeSubscription,
                updateVoipSubscription,
                updateScribeSettingsSubscription,
                sendExternalEmailSubscription,
                subscriptionGlobalDictateHotkeyPressed,
                subscriptionOpenVersionOutOfDateWindowIfNeeded,
                resizeSubscription,
                hideWindowSubscription);

            // Runs last, which meets the requirement stated on the constructor: the commands must
            // exist before the first combined emission is handled.
            _SetupMenuItemCommands();
        }

        /// <summary>
        /// Releases the constructor subscriptions, the current per-login subscriptions, the
        /// unsupported-version holder, the search view model and the listed buttons, then detaches
        /// the show timer's tick handler.
        /// </summary>
        public void Dispose()
        {
            _runningSubscriptions.Dispose();
            _appChangeDisposable?.Dispose();
            _subjectChainUnsupportedType.Dispose();
            _syneNorSearch?.Dispose();
            _unifiedInboxButton.Dispose();
            _externalEmailButton.Dispose();
            _unifiedDirectoryButton.Dispose();
            _loginButton.Dispose();
            _showOnDelayTimer.Tick -= _OnShowOnDelayTimerTick;
        }

        /// <summary>
        /// Opens the unsupported-version window and stores the type. Storing it flows through the
        /// combined pipeline to reset user state and features. OnToolbarClicked reopens this window
        /// for as long as the type is set.
        /// </summary>
        public void MarkVersionInvalid(UnsuportedVersionType type)
        {
            _windowFactory.CreateUnsuportedChainVersionWindow(type);
            _subjectChainUnsupportedType.Update(type);
        }

        /// <summary>
        /// Written both from the combined handler and from the snapshot rebuild, in both cases as
        /// status == AuthorisedIdentity.
        /// </summary>
        public bool IsLoggedIn
        {
            get { return _isLoggedIn; }
            private set { SetProperty(ref _isLoggedIn, value); }
        }

        /// <summary>
        /// Both values are written by the view. TopRelativeToContainer adds 37 to the screen top,
        /// and setting it subtracts the same 37. Setting it to 0 therefore leaves
        /// TopRelativeToScreen at -37.
        /// </summary>
        public double MousePositionY { get; set; }
        public double TopRelativeToScreen { get; set; } = 0;
        private double TopRelativeToContainer
        {
            get => TopRelativeToScreen + 37;
            set => TopRelativeToScreen = value - 37;
        }

        public bool ShowConnectionStatusBarAtTop
        {
            // Always the opposite of ShowConnectionStatusBarAtBottom. Both are set together in
            // UpdateConnectionStatusBarDirection.
            get { return _showConnectionStatusBarAtTop; }
            private set { SetProperty(ref _showConnectionStatusBarAtTop, value); }
        }

        public bool ShowConnectionStatusBarAtBottom
        {
            get { return _showConnectionStatusBarAtBottom; }
            private set { SetProperty(ref _showConnectionStatusBarAtBottom, value); }
        }

        public bool IsBatchMessageEnabled
        {
            get { return _batchMessageEnabled; }
            private set
            {
                SetProperty(ref _batchMessageEnabled, value);
            }
        }

        public bool ShowMessageDropDown
        {
            get { return _showMessageDropDown; }
            private set
            {
                // IsMessageDropdownButtonEnabled is derived from this value, so its change is
                // raised here as well.
                SetPropertyWithAction(
                    ref _showMessageDropDown,
                    value,
                    integrationEnabled =>
                    {
                        OnPropertyChanged(nameof(IsMessageDropdownButtonEnabled));
                    });
            }
        }

        public bool ShowBatchMessageSeparator
        {
            get { return _showBatchMessageSeparator; }
            private set
            {
                SetProperty(ref _showBatchMessageSeparator, value);
            }
        }

        /// <summary>
        /// After each snapshot rebuild the list holds at most two items: the connection item and
        /// any patient-lookup spinner. _OpenMessagePatientWindow adds and removes spinners in
        /// between.
        /// </summary>
        private readonly ObservableCollection<MessagePatientToolbarItemViewModel> _messagePatientItems = new ObservableCollection<MessagePatientToolbarItemViewModel>();
        public IEnumerable<MessagePatientToolbarItemViewModel> MessagePatientItems => _messagePatientItems;
        public IObservable<ImmutableArray<MessagePatientToolbarItemViewModel>> MessagePatientObservableChanges(bool withInitialValue)
        {
            // Exposes the collection's changes as ImmutableArray snapshots, optionally starting
            // with the current contents.
            return _messagePatientItems.ToObservableChanges(withInitialValue);
        }

        /// <summary>
        /// Rebuilt on every snapshot change from whether the user id or the organisation id is
        /// missing. _CreateButtonWithChecks reads its IsToolbarConnecting.
        /// </summary>
        public ToolbarLoadState LoadState
        {
            get => _loadState;
            private set => SetProperty(ref _loadState, value);
        }

        public string LoggedInInitials
        {
            get { return _loggedInInitials; }
            private set { SetProperty(ref _loggedInInitials, value); }
        }

        public Brush LoggedInInitialsBrush
        {
            get { return _loggedInInitialsBrush; }
            private set { SetProperty(ref _loggedInInitialsBrush, value); }
        }

        public Brush LoggedInInitialsFillBrush
        {
            get { return _loggedInInitialsFillBrush; }
            private set { SetProperty(ref _loggedInInitialsFillBrush, value); }
        }

        public string MenuIconResource
        {
            get => _menuIconResource;
            private set => SetProperty(ref _menuIconResource, value);
        }

        public string MenuBadgeDisplay
        {
            get { return _menuBadgeDisplay; }
            private set { SetProperty(ref _menuBadgeDisplay, value); }
        }

        public Brush MenuBadgeDisplayBrush
        {
            get { return _menuBadgeDisplayBrush; }
            private set { SetProperty(ref _menuBadgeDisplayBrush, value); }
        }

        public string AddReasonIconResource
        {
            get => _addReasonIconResource;
            private set => SetProperty(ref _addReasonIconResource, value);
        }

        public string AddReasonTooltip
        {
            get => _addReasonTooltip;
            private set => SetProperty(ref _addReasonTooltip, value);
        }

        public SyneNorViewModel SyneNorSearch
        {
            get { return _syneNorSearch; }
            // Replacing the search view model disposes the previous one, which happens on every
            // authorised rebuild.
            private set { SetPropertyAndDisposeOldValueOnChange(ref _syneNorSearch, value); }
        }

        public bool IsSyneNorDropdownVisible
        {
            get { return _isSyneNorDropdownVisible; }
            private set { SetProperty(ref _isSyneNorDropdownVisible, value); }
        }

        public ReasonListItem SelectedReason
        {
            get { return _selectedReason; }
            set
            {
                SetPropertyWithAction(
                    ref _selectedReason,
                    value,
                    reason =>
                    {
                        // The setter's action receives the new value. A null value does nothing.
                        if (reason != null)
                        {
                            _OnReasonSelected(reason);
                            // Clears the field directly after the reason window is opened, without
                            // notifying. The SelectedReason != null check passed to SyneNor is
                            // therefore false again once the selection has been handled.
                            _selectedReason = null;
                        }
                    });
            }
        }

        /// <summary>
        /// Every button starts empty and is replaced on each snapshot rebuild. Each setter disposes
        /// the button it replaces.
        /// </summary>
        private ToolbarButtonViewModel _unifiedInboxButton = ToolbarButtonViewModel.CreateEmpty();
        public ToolbarButtonViewModel UnifiedInboxButton
        {
            get => _unifiedInboxButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _unifiedInboxButton, value);
        }

        private ToolbarButtonViewModel _unifiedComposeButton = ToolbarButtonViewModel.CreateEmpty();
        public ToolbarButtonViewModel UnifiedComposeButton
        {
            get => _unifiedComposeButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _unifiedComposeButton, value);
        }

        private ToolbarButtonViewModel _ambientScribeButton = ToolbarButtonViewModel.CreateEmpty();
        public ToolbarButtonViewModel AmbientScribeButton
        {
            get => _ambientScribeButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _ambientScribeButton, value);
        }

        private ToolbarButtonViewModel _externalEmailButton = ToolbarButtonViewModel.CreateEmpty();

        public ToolbarButtonViewModel ExternalEmailButton
        {
            get => _externalEmailButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _externalEmailButton, value);
        }

        private ToolbarButtonViewModel _unifiedDirectoryButton = ToolbarButtonViewModel.CreateEmpty();

        public ToolbarButtonViewModel UnifiedDirectoryButton
        {
            get => _unifiedDirectoryButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _unifiedDirectoryButton, value);
        }

        private ToolbarButtonViewModel _loginButton = ToolbarButtonViewModel.CreateEmpty();

        public ToolbarButtonViewModel LoginButton
        {
            get => _loginButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _loginButton, value);
        }

        private ToolbarButtonViewModel _syneNorButton = ToolbarButtonViewModel.CreateEmpty();

        public ToolbarButtonViewModel SyneNorButton
        {
            get => _syneNorButton;
            private set => SetPropertyAndDisposeOldValueOnChange(ref _syneNorButton, value);
        }

        public WindowState WindowState
        {
            get => _windowState;
            // Public because the view binds it both ways. The Minimise command sets it to
            // Minimized.
            set => SetProperty(ref _windowState, value);
        }

        public ICommand AddReasonCommand
        {
            // These content commands are null when logged out or when their feature or setting is
            // off. They are recreated on every authorised rebuild.
            get => _addReasonCommand;
            private set => SetProperty(ref _addReasonCommand, value);
        }

        public ICommand ReviewContentCommand
        {
            get => _reviewContentCommand;
            private set => SetProperty(ref _reviewContentCommand, value);
        }

        public ICommand ImportContentCommand
        {
            get => _importContentCommand;
            private set => SetProperty(ref _importContentCommand, value);
        }

        public ICommand ManageContentUsersCommand
        {
            get => _manageContentUsersCommand;
            private set => SetProperty(ref _manageContentUsersCommand, value);
        }

        public string UserStatusText
        {
            get => _userStatusText;
            private set => SetProperty(ref _userStatusText, value);
        }

        public string ConnectionIssueHeader
        {
            get => _connectionIssueHeader;
            private set => SetProperty(ref _connectionIssueHeader, value);
        }

        public string ConnectionIssueDescription
        {
            get => _connectionIssueDescription;
            private set => SetProperty(ref _connectionIssueDescription, value);
        }

        public bool ShowConnectionStatusBar
        {
            get => _showConnectionStatusBar;
            private set => SetProperty(ref _showConnectionStatusBar, value);
        }

        public bool ShowDeveloperSettingOptions
        {
            get => _showDeveloperSettingOptions;
            private set => SetProperty(ref _showDeveloperSettingOptions, value);
        }

        public bool ShowOrganisationSwitcher
        {
            get => _showOrganisationSwitcher;
            private set => SetProperty(ref _showOrganisationSwitcher, value);
        }

        public string ShowPendingApprovalBadge
        {
            get => _showPendingApprovalBadge;
            private set => SetProperty(ref _showPendingApprovalBadge, value);
        }

        public string PrimaryText
        {
            get => _primaryText;
            private set => SetProperty(ref _primaryText, value);
        }

        public string SecondaryText
        {
            get => _secondaryText;
            private set => SetProperty(ref _secondaryText, value);
        }

        public string UsersToApproveText
        {
            get => _usersToApproveText;
            private set => SetProperty(ref _usersToApproveText, value);
        }

        public string SettingsTooltipText
        {
            get => _settingsTooltipText;
            private set => SetProperty(ref _settingsTooltipText, value);
        }

        public ValidityType ConnectionStatus
        {
            get { return _connectionStatus; }
            private set
            {
                // As with ShowMessageDropDown, the derived IsMessageDropdownButtonEnabled is
                // raised whenever the status changes.
                SetPropertyWithAction(
                    ref _connectionStatus,
                    value,
                    integrationEnabled =>
                    {
                        OnPropertyChanged(nameof(IsMessageDropdownButtonEnabled));
                    });
            }
        }

        /// <summary>
        /// Needs both a Normal connection and the dropdown feature. For example, dropdown enabled
        /// with a Warning status gives false.
        /// </summary>
        public bool IsMessageDropdownButtonEnabled => ConnectionStatus == ValidityType.Normal && ShowMessageDropDown;

        /// <summary>
        /// Created once in _SetupMenuItemCommands. The patient-facing ones take a CanExecute that
        /// reads flags refreshed by _OnLoggedInOrSettingsChange, which then calls
        /// RaiseCanExecuteChanged.
        /// </summary>
        public RelayCommand OpenMessageProfessional { get; private set; }
        public RelayCommand OpenTriageRequest { get; private set; }
        public AsyncRelayCommand OpenVideoCallPatient { get; private set; }
        public RelayCommand OpenCallPatient { get; private set; }
        public RelayCommand OpenBatchMessage { get; private set; }
        public RelayCommand OpenSettings { get; private set; }
        public RelayCommand OpenUsers { get; private set; }
        public RelayCommand OpenReporting { get; private set; }
        public RelayCommand OpenHelp { get; private set; }
        public RelayCommand SendFeedback { get; private set; }
        public RelayCommand OpenAbout { get; private set; }
        public RelayCommand OpenSwitchWorkspace { get; private set; }
        public RelayCommand Logout { get; private set; }
        public RelayCommand Minimise { get; private set; }
        public RelayCommand Close { get; private set; }
        public RelayCommand ConnectionIssueHelpCommand { get; private set; }
        public RelayCommand OpenDeveloperSettings { get; private set; }
        public RelayCommand OpenLogsAndAnalytics { get; private set; }
        public RelayCommand OpenMockPatientManager { get; private set; }

        /// <summary>
        /// Each entry point records a toolbar click with its own name before opening. SMS and video
        /// share the message-patient flow and differ only in the tab they select.
        /// </summary>
        public Task OpenMessagePatientWindow()
        {
            _RaiseToolBarClicked("PatientMessaging");
            return _OpenMessagePatientWindow(ActiveWorkflow.SMS);
        }

        public Task OpenVoipWindow()
        {
            _RaiseToolBarClicked("VoiceConsultation");
            return _OpenVoipWindow();
        }

        public Task OpenVideoConsultWindow()
        {
            _RaiseToolBarClicked("VideoConsultation");
            return _OpenMessagePatientWindow(ActiveWorkflow.VideoConsult);
        }

        /// <summary>
        /// Records the initials click, then behaves exactly like a plain toolbar click.
        /// </summary>
        public void OnInitialsClicked()
        {
            _RaiseToolBarClicked("MoreOption");
            OnToolbarClicked();
        }

        public void OnToolbarClicked()
        {
            // While the version is flagged unsupported, clicking reopens that window instead of
            // bringing other windows forward.
            var unsuportedVersionType = _subjectChainUnsupportedType.LatestValue;
            if (unsuportedVersionType != null)
            {
                _windowFactory.CreateUnsuportedChainVersionWindow(unsuportedVersionType.Value);
            }
            else
            {
                _TryBringOpenWindowsIntoFocus();
            }

        }

        private bool _isMouseOver = false;
        private bool _isDragging = false;
        /// <summary>
        /// Forwards hover to the workflow window tracker, then re-runs the show or hide rule for
        /// the connection status bar.
        /// </summary>
        public void OnMouseOverChanged(bool isOver)
        {
            _isMouseOver = isOver;
            _serviceProvider.PatientWorkflowWindowTracker.UpdateIsMouseOverToolbar(isOver);
            _UpdateShowConnectionStatusBar();
        }

        public void OnDragChanged(bool isDragging)
        {
            _isDragging = isDragging;

            // A bar that is already showing is not hidden by the hide timer during a drag.
            if (ShowConnectionStatusBar && isDragging)
            {
                _hideOnDelayTimer.Stop();
            }

            // show when dragging online so that up/down moves can be seen
            if (ConnectionStatus == ValidityType.Normal && isDragging)
            {
                // The bar is shown at once, without the 1-second hover delay.
                _showOnDelayTimer.Stop();
                ShowConnectionStatusBar = true;
            }

            // update position when drag ends
            if (!_isDragging)
            {
                // The direction is only recalculated once the drag ends.
                // UpdateConnectionStatusBarDirection itself refuses to flip the bar mid-drag while
                // the mouse Y is positive.
                UpdateConnectionStatusBarDirection();
            }
        }

        public void UpdateConnectionStatusBarDirection()
        {
            var initialTop = _showConnectionStatusBarAtTop;
            // A non-positive mouse Y pins the container top to 0, which forces the bar to the
            // bottom.
            if (MousePositionY <= 0)
            {
                TopRelativeToContainer = 0;
            }
            // While dragging with the mouse below the screen top, the current direction is kept so
            // the bar does not jump.
            if (_isDragging && MousePositionY > 0)
            {
                return;
            }

            // The bar goes above the toolbar only when there is room. For example,
            // TopRelativeToScreen 10 gives a container top of 47, which is greater than 30, so the
            // bar is at the top. TopRelativeToScreen -10 gives 27, so the bar is at the bottom.
            ShowConnectionStatusBarAtTop = TopRelativeToContainer > 30;
            ShowConnectionStatusBarAtBottom = !ShowConnectionStatusBarAtTop;

            // Analytics is sent only for real direction changes while logged in.
            if (IsLoggedIn && ShowConnectionStatusBarAtTop != initialTop)
                DesktopAnalytics.Tracker.Toolbar().TrackStatusBarDirectionChange(IsLoggedIn, ShowConnectionStatusBarAtTop);
        }

        private void _UpdateShowConnectionStatusBar()
        {
            // While connected, the bar follows hover: it appears after the 1-second show timer and
            // hides at once when the pointer leaves. Every other status, Unknown included, shows
            // the bar at once and cancels any pending show.
            switch (ConnectionStatus)
            {
                case ValidityType.Normal:
                    if (_isMouseOver)
                    {
                        _showOnDelayTimer.Start();
                    }
                    else
                    {
                        _showOnDelayTimer.Stop();
                        ShowConnectionStatusBar = false;
                    }
                    break;

                case ValidityType.Connecting:
                case ValidityType.Warning:
                case ValidityType.Error:
                default:
                    _showOnDelayTimer.Stop();
                    ShowConnectionStatusBar = true;
                    break;
            }
        }

        public void OnSyneNorSearchClicked()
        {
            _RaiseToolBarClicked("AskAnything");

            // When SyneNorSearch is null, null == false is false, so nothing opens. The popup is
            // also not reopened while it is already open.
            if (SyneNorSearch?.IsPopupOpen == false)
            {
                SyneNorSearch?.OpenPopupAndSetText(string.Empty);

                // The analytics event carries the total count of reasons, found by an empty
                // search.
                int totalNumber = _GetTotalNumberOfReasons();
                DesktopAnalytics.Tracker.Content().TrackClickedSyneNorSearch(totalNumber);
            }
        }

        public void ChangeCreateNewReasonIcon(bool isHover)
        {
            AddReasonIconResource = isHover ? _addReasonHover : _addReason;
        }

        private void _RaiseToolBarClicked(string name)
        {
            // Every toolbar analytics event carries whether a clinical-system patient is selected
            // and whether the user is logged in, taken from current state at click time.
            DesktopAnalytics.Tracker.Toolbar().TrackClickedButton(
                    _isSystemPatientSelected,
                    IsLoggedIn,
                    true,
                    name);
        }

        private void _RaiseToolBarDropdownClicked(string name)
        {
            DesktopAnalytics.Tracker.Toolbar().TrackClickedMenuItem(
                                _isSystemPatientSelected,
                                IsLoggedIn,
                                true,
                                name);
        }

        private void _OnShowOnDelayTimerTick(object sender, EventArgs e)
        {
            // Handles only its own timer. It stops the timer before showing the bar, so each Start
            // gives one tick.
            if (!(sender is System.Windows.Threading.DispatcherTimer timer)) return;

            var tag = (string)timer.Tag;
            if (tag != "Show")
            {
                return;
            }

            timer.Stop();
            ShowConnectionStatusBar = true;
        }

        private void _OnHideOnDelayTimerTick(object sender, EventArgs e)
        {
            if (!(sender is System.Windows.Threading.DispatcherTimer timer)) return;

            var tag = (string)timer.Tag;
            // If the status is not Normal when the timer ticks, the handler returns without
            // stopping, so the timer keeps ticking every 3 seconds until a Normal tick hides the
            // bar.
            if (tag != "Hide" || ConnectionStatus != ValidityType.Normal)
            {
                return;
            }

            timer.Stop();
            ShowConnectionStatusBar = false;
        }

        private void _SetViewModelsFromAppSettings(
            AuthorisedUserState userState,
            AppSettings appSettings,
            OrganisationUsersApproval approval,
            PatientIdentity patient)
        {
            // Called on every combined emission. IsLoggedIn is set first because the rebuild in
            // _OnLoggedInOrSettingsChange depends on it.
            var newAuthStatus = userState.AuthorisedStatus;
            IsLoggedIn = newAuthStatus == AuthorisedStatus.AuthorisedIdentity;

            _OnLoggedInOrSettingsChange(userState, appSettings, approval);

            // The per-login subscriptions are recreated on every emission, even when the auth
            // status has not changed, and are empty when not authorised.
            _appChangeDisposable?.Dispose();
            _appChangeDisposable = _OnAuthorisedCreateServiceObservables(newAuthStatus);

            // Stored after the rebuild. Click handlers read the field when clicked, so they see
            // the latest value.
            _isSystemPatientSelected = patient != null;
        }

        private IDisposable _OnAuthorisedCreateServiceObservables(AuthorisedStatus authorisedStatus)
        {
            // Clinical-system state and reason loading are only followed while authorised. When
            // logged out, the last provider state and content flag stay in the snapshot.
            if (authorisedStatus == AuthorisedStatus.AuthorisedIdentity)
            {
                IDisposable changeDisposable = _serviceProvider.ClinicalSystemService.GetObservableStateChanges().ObserveOn(_schedulerProvider.Dispatcher)
                    .Subscribe(_OnClinicalSystemStateChange);

                // Reduces the reason list to whether it has any items, passing only changes, so
                // _OnAnyReasonsLoadedChange sees true and false transitions.
                IDisposable reasonsDisposable = _serviceProvider.ReceptionStreamService
                    .GetObservableAllReasonsForCalling()
                    .Select(x => x.Reasons.Any())
                    .DistinctUntilChangedSafe()
                    .ObserveOn(_schedulerProvider.Dispatcher)
                    .Subscribe(
                        _OnAnyReasonsLoadedChange);

                return changeDisposable.Combine(reasonsDisposable);
            }

            // Not authorised: nothing is subscribed, and Disposable.Empty keeps the dispose call
            // in _SetViewModelsFromAppSettings uniform.
            return Disposable.Empty;
        }

        private void _UpgradeChain(Action fnCloseApp)
        {
            // The app is closed only when the updater reports that it restarted and will run the
            // chain.
            if (_serviceProvider.StartupUpdater.RestartUpdaterAndForceRunChain())
            {
                fnCloseApp();
            }
        }

        /// <summary>
        /// These flags back the CanExecute of the patient-facing menu commands. Their values are
        /// only meaningful after RaiseCanExecuteChanged in _OnLoggedInOrSettingsChange.
        /// </summary>
        private bool _patientTriageEnabled;
        private bool _externalEmailEnabled;
        private bool _batchMessageEnabled;
        private bool _showBatchMessageSeparator;
        private bool _callPatientEnabled;
        private bool _videoCallPatientEnabled;
        private bool _showConnectionStatusBar;
        private ICommand _reviewContentCommand;
        private ICommand _importContentCommand;
        private ICommand _manageContentUsersCommand;
        private string _userStatusText;
        private ValidityType _connectionStatus;
        private string _connectionIssueHeader;
        private string _connectionIssueDescription;
        private bool _showMessageDropDown;
        private bool _showDeveloperSettingOptions;
        private bool _showOrganisationSwitcher;
        private string _showPendingApprovalBadge;
        private string _primaryText;
        private string _secondaryText;
        private string _usersToApproveText;
        private string _settingsTooltipText;
        private bool _isSystemPatientSelected;
        private bool _showConnectionStatusBarAtTop;
        private bool _showConnectionStatusBarAtBottom;
        private bool _isSyneNorDropdownVisible;
        private bool _anyReceptionContent;
        private Brush _loggedInInitialsBrush = Brushes.Transparent;
        private Brush _loggedInInitialsFillBrush = Brushes.Transparent;
        private Brush _menuBadgeDisplayBrush = Brushes.Transparent;
        private string _menuIconResource = _menuIconResourceEmpty;
        private string _addReasonIconResource = _addReason;
        private string _addReasonTooltip = "Add content";
        private ToolbarLoadState _loadState = new ToolbarLoadState(true);

        private void _OnLoggedInOrSettingsChange(AuthorisedUserState userState, AppSettings appSettings, OrganisationUsersApproval approval)
        {
            // The full rebuild runs first, with the new settings. The feature flags and CanExecute
            // refreshes below follow it.
            _toolbarState = _toolbarState.WithChange(userState, appSettings, approval);
            _OnAnyToolbarStateChange();

            // An organisation counts as selected only when it has a ValviRelId. Triage and the
            // message dropdown need one.
            var hasOrgSelected = userState.OrganisationIdentity?.ValviRelId != null;
            _patientTriageEnabled = ToolbarButtonHelper.ShowTriageRequest(appSettings.EnabledFeatures, hasOrgSelected);
            OpenTriageRequest.RaiseCanExecuteChanged();

            IsBatchMessageEnabled = ToolbarButtonHelper.ShowBatchMessage(appSettings.EnabledFeatures);
            OpenBatchMessage.RaiseCanExecuteChanged();

            _externalEmailEnabled = ToolbarButtonHelper.ShowMessageProfessional(appSettings.EnabledFeatures);
            OpenMessageProfessional.RaiseCanExecuteChanged();

            _callPatientEnabled = ToolbarButtonHelper.ShowCallPatient(appSettings.EnabledFeatures);
            OpenCallPatient.RaiseCanExecuteChanged();

            _videoCallPatientEnabled = ToolbarButtonHelper.ShowVideoCallPatient(appSettings.EnabledFeatures);
            OpenVideoCallPatient.RaiseCanExecuteChanged();

            ShowMessageDropDown = ToolbarButtonHelper.ShowMessageDropdown(appSettings.EnabledFeatures, hasOrgSelected);

            // The separator only appears when batch message sits next to at least one other item.
            // For example, batch on with only call patient also on gives true, and batch on with
            // all others off gives false.
            ShowBatchMessageSeparator = IsBatchMessageEnabled && (
                _patientTriageEnabled ||
                _externalEmailEnabled ||
                _callPatientEnabled ||
                _videoCallPatientEnabled);

            // The dictation hotkey is re-registered on every emission with the current
            // organisation identity, which may be null.
            _serviceProvider.DictationService.RegisterDictationToggleHotkey(userState.OrganisationIdentity);
        }

        private void _OnClinicalSystemStateChange(ProviderStateChange stateChange)
        {
            // Only the provider part of the snapshot changes, and the full rebuild runs again.
            _toolbarState = _toolbarState.WithProviderStateChange(stateChange);
            _OnAnyToolbarStateChange();
        }

        private void _OnAnyReasonsLoadedChange(bool hasAnyContent)
        {
            // Returns early when the value has not changed, so the buttons and SyneNor view model
            // are not rebuilt for nothing.
            if (_toolbarState.AnyLoadedReceptionContent == hasAnyContent)
            {
                return;
            }

            // Updates the content flag, which decides whether the search view model and the
            // SyneNor button are created.
            _toolbarState = _toolbarState.WithAnyContent(hasAnyContent);
            _OnAnyToolbarStateChange();
        }

        private void _OnAnyToolbarStateChange()
        {
            // Rebuilds everything the toolbar shows from _toolbarState alone. It runs on the
            // dispatcher and is called by all three input handlers.
            var appSettings = _toolbarState.AppSettings;
            var approval = _toolbarState.Approval;
            var changeData = _GetStateChangeData(_toolbarState.StateChange);

            var authState = _toolbarState.UserState;
            var authorisedStatus = authState.AuthorisedStatus;
            IsLoggedIn = authorisedStatus == AuthorisedStatus.AuthorisedIdentity;

            // The toolbar is still loading while either the user id or the organisation's
            // ValviRelId is missing. For example, a logged-in user with no organisation chosen
            // keeps it loading.
            var areUserOrgLoading = authState.UserIdentity?.Id == null || authState.OrganisationIdentity?.ValviRelId == null;

            LoadState = new ToolbarLoadState(areUserOrgLoading);
            // No connection item is shown while logged out.
            var connectionItem = IsLoggedIn ? _BuildMessagePatientItem(changeData, areUserOrgLoading) : null;
            // A patient-lookup spinner added by _OpenMessagePatientWindow is found by its title
            // and kept, so a rebuild during a lookup does not drop it.
            var loadingItem = _messagePatientItems.FirstOrDefault(x => x.Title == _loadingPatientMessage);

            // Replaces the list with the non-null items, connection item first and spinner second.
            _messagePatientItems.SetState(new[] { connectionItem, loadingItem }.FilterNotNullImmutableList());
            _anyReceptionContent = _toolbarState.AnyLoadedReceptionContent;

            // The initials and menu icons are set before the text, and both use the same mapped
            // validity.
            _SetIconsState(changeData.Validity, approval, _ShowUnapprovedBadge(authState));
            _SetPropertiesForRedesign(appSettings, changeData, authState, approval);

            // Every authorised rebuild creates new commands and buttons. The property setters
            // dispose the buttons they replace.
            if (authorisedStatus == AuthorisedStatus.AuthorisedIdentity)
            {
                ReviewContentCommand = appSettings.IsFeatureEnabled(FeatureName.ReceptionContentReview)
                    ? new RelayCommand(() => _windowFactory.CreateReceptionStreamContentReview(false))
                    : null;

                ImportContentCommand = appSettings.ValviRelInternalToolsEnabled
                    ? new RelayCommand(() => _windowFactory.CreateReceptionStreamContentLoaderWindow())
                    : null;

                ManageContentUsersCommand = appSettings.IsFeatureEnabled(FeatureName.ContentEntityManagement)
                    ? new RelayCommand(_windowFactory.CreateReceptionStreamManageEntities)
                    : null;

                // The middle element of the tuple is not used here.
                var (syneNorViewModel, _, addReasonCommand) = _CreateSyneNorViewModelWhenLoggedIn(_anyReceptionContent, appSettings);
                SyneNorSearch = syneNorViewModel;
                AddReasonCommand = addReasonCommand;
                AddReasonTooltip = "Add content";
                IsSyneNorDropdownVisible = true;

                UnifiedInboxButton = _CreateUnifiedInboxButtonWhenValvirelUserWithFeature(authState, changeData);
                UnifiedComposeButton = _CreateUnifiedComposeButtonWhenValvirelUserWithFeature(authState, changeData);
                AmbientScribeButton = _CreateAmbientScribeButtonWhenValvirelUserWithFeature(appSettings, authState, changeData);
                ExternalEmailButton = _CreateExternalEmailButtonWhenLoggedInResident(appSettings, authState, changeData);
                UnifiedDirectoryButton = _CreateUnifiedDirectoryButtonWhenLoggedInResident(appSettings, authState, changeData);
                SyneNorButton = _CreateSyneNorButtonWhenValvirelUserWithFeature(appSettings, authState, changeData);
                LoginButton = ToolbarButtonViewModel.CreateEmpty();
            }
            else
            {
                // Logged out: all content commands and logged-in buttons are cleared, and only the
                // login button is shown.
                ReviewContentCommand = null;
                ImportContentCommand = null;
                ManageContentUsersCommand = null;
                SyneNorSearch = null;
                AddReasonCommand = null;
                IsSyneNorDropdownVisible = false;

                UnifiedInboxButton = ToolbarButtonViewModel.CreateEmpty();
                UnifiedComposeButton = ToolbarButtonViewModel.CreateEmpty();
                AmbientScribeButton = ToolbarButtonViewModel.CreateEmpty();
                ExternalEmailButton = ToolbarButtonViewModel.CreateEmpty();
                UnifiedDirectoryButton = ToolbarButtonViewModel.CreateEmpty();
                SyneNorButton = ToolbarButtonViewModel.CreateEmpty();
                LoginButton = _CreateLoginButtonWhenLoggedOut();
            }
        }

        private void _SetPropertiesForRedesign(
            AppSettings appSettings,
            ConnectionMessageState changeData,
            AuthorisedUserState authState,
            OrganisationUsersApproval approval)
        {
            void SetTextAndNotification(ValidityType connectionStatus)
            {
                ConnectionStatus = connectionStatus;

                // Status text by validity. Normal shows the user's full name, or "User not found".
                // Connecting shows "Connecting...". Warning, Error and Unknown show "Not
                // connected" when logged in, and "Valvirel" otherwise.
                var newConnectionText = ConnectionStatus switch
                {
                    ValidityType.Normal => authState.UserIdentity?.FullName ?? "User not found",
                    ValidityType.Connecting => "Connecting...",
                    _ => IsLoggedIn ? "Not connected" : "Valvirel",
                };
                UserStatusText = newConnectionText;

                // The issue texts are cleared first, so they only show for a logged-in user with a
                // Warning or Error status.
                ConnectionIssueHeader = ConnectionIssueDescription = null;
                if (IsLoggedIn &&
                    ConnectionStatus is ValidityType.Warning or ValidityType.Error)
                {
                    ConnectionIssueHeader = changeData.DisplayText;
                    ConnectionIssueDescription = changeData.HelperText;
                }

                // A new help command is made on every change so that it targets the current
                // state's help action.
                ConnectionIssueHelpCommand = new RelayCommand(() => _OpenHelpPage(changeData.OpenHelpPage));

                _UpdateShowConnectionStatusBar();
                Log.Information("[Toolbar][OnStateChange] Updated show connection status bar to {ShowConnectionStatusBar}, connected status: {ConnectionStatus}", ShowConnectionStatusBar, ConnectionStatus);
            }

            // Null-safe because the snapshot's settings are null until the first WithChange.
            ShowDeveloperSettingOptions = appSettings?.CanChangeInternalToolsEnabled ?? false;
            ShowOrganisationSwitcher = _ShowOrgSelector(appSettings, authState, changeData);
            // A non-null string ("Y") shows the pending-approval badge. Null hides it.
            ShowPendingApprovalBadge = authState.OrganisationUserState?.Status == valviRel.Shared.DTO.OrganisationUserApprovalStatus.Unapproved ? "Y" : null;
            // With an organisation, the primary text is its name and the secondary text is the
            // user's name. Without one, the user's name moves to the primary text and the
            // secondary text is null.
            PrimaryText = authState.OrganisationIdentity?.Name ?? authState.UserIdentity?.FullName;
            SecondaryText = authState.OrganisationIdentity?.Name is not null
                ? authState.UserIdentity?.FullName
                : null;
            // Only admins see a count. For example, 3 unapproved users give "3 to approve".
            UsersToApproveText = approval.IsUserAdmin
                ? $"{approval.UnapprovedUsers.Length} to approve"
                : null;

            // The tooltip joins the non-null texts with a newline, for example
            // "OrgName\nUserName", and falls back to "Settings" when both are null.
            var texts = new[] { PrimaryText, SecondaryText }.FilterNotNullImmutableArray();
            SettingsTooltipText = texts.IsNullOrEmpty() ? "Settings" : string.Join("\n", texts);

            // Status text, the issue text, the help command and the show or hide logic are
            // refreshed on every state change, so login, name and issue text changes are shown
            // even when validity stays the same.
            SetTextAndNotification(changeData.Validity);
        }

        private void _SetIconsState(ValidityType validity, OrganisationUsersApproval approval, bool showUnapprovedBadge)
        {
            void SetIcons(Brush loggedInInitialsBrush, Brush loggedInInitialsFillBrush, string loggedInInitials, string menuIconResource)
            {
                LoggedInInitialsBrush = loggedInInitialsBrush;
                LoggedInInitialsFillBrush = loggedInInitialsFillBrush;
                LoggedInInitials = loggedInInitials;

                MenuIconResource = menuIconResource;
            }

            // Badge priority: the admin's red count of unapproved users first, then a yellow "!"
            // when this user awaits approval in an organisation that has admins, otherwise no
            // badge.
            if (approval.ShowBadge)
            {
                MenuBadgeDisplayBrush = BrushesHelper.Red.Intensity100;
                MenuBadgeDisplay = $"{approval.UnapprovedUsers.Length}";
            }
            else if (showUnapprovedBadge)
            {
                MenuBadgeDisplayBrush = BrushesHelper.Yellow.Intensity130;
                MenuBadgeDisplay = "!";
            }
            else
            {
                MenuBadgeDisplayBrush = Brushes.Transparent;
                MenuBadgeDisplay = null;
            }

            // Unknown status hits the default arm and gets the logged-out look. Validity Unknown
            // under Authorised throws, but _ToValidity never returns Unknown.
            var authorisedState = _toolbarState.UserState;
            // Initials and their colours only appear while authorised. An UnAuthorised user gets
            // the amber menu icon and no initials.
            switch (authorisedState.AuthorisedStatus)
            {
                case AuthorisedStatus.UnAuthorised:
                    SetIcons(Brushes.Transparent, Brushes.Transparent, null, _menuIconResourceWarning);
                    break;
                case AuthorisedStatus.AuthorisedIdentity:
                    string initials = PersonNameParser.SplitToFirstLastInitials(authorisedState.UserIdentity?.FullName);
                    string resource = _menuIconResourceEmpty;
                    // Normal and Connecting draw white ring and fill. Warning draws an orange ring
                    // and Error a red ring, both without fill.
                    switch (validity)
                    {
                        case ValidityType.Normal:
                        case ValidityType.Connecting:
                            SetIcons(BrushesHelper.GreyScale.White, BrushesHelper.GreyScale.White, initials, resource);
                            break;
                        case ValidityType.Warning:
                            SetIcons(BrushesHelper.Orange.Intensity100, Brushes.Transparent, initials, resource);
                            break;
                        case ValidityType.Error:
                            SetIcons(BrushesHelper.Red.Intensity100, Brushes.Transparent, initials, resource);
                            break;

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                    break;

                default:
                    SetIcons(Brushes.Transparent, Brushes.Transparent, null, _menuIconResourceEmpty);
                    break;
            }
        }

        private ConnectionMessageState _GetStateChangeData(ProviderStateChange providerStateChanges)
        {
            // Only the connection type is mapped. The texts and help action are copied as they
            // are.
            var validity = _ToValidity(providerStateChanges.ConnectionType);
            var displayText = providerStateChanges.HeaderText;
            var helperText = providerStateChanges.DescriptionText;
            var helpAction = providerStateChanges.OpenHelp;
            var stateData = new ConnectionMessageState(displayText, helperText, validity, helpAction);
            return stateData;
        }

        /// <summary>
        /// An open connection with a warning and a clinical system with no login are shown as a
        /// warning. Only a closed connection is shown as an error. Any type not listed here counts
        /// as connected.
        /// </summary>
        private static ValidityType _ToValidity(ConnectionType type)
        {
            switch (type)
            {
                case ConnectionType.OpenWarning:
                case ConnectionType.NoLogin:
                    return ValidityType.Warning;
                case ConnectionType.Closed:
                    return ValidityType.Error;
                case ConnectionType.ConnectionStatus:
                    return ValidityType.Connecting;
                default:
                    return ValidityType.Normal;
            }
        }

        private bool _ShowOrgSelector(
            AppSettings appSettings,
            AuthorisedUserState authorisedState,
            ConnectionMessageState changeData)
        {
            // Logged out never shows the selector.
            if (IsLoggedIn == false)
            {
                return false;
            }

            // With the selector feature off, it still appears for an authorised user who has no
            // organisation id while the connection shows a Warning or Error.
            if (appSettings.IsOrgSelectorEnabled == false)
            {
                if (authorisedState.AuthorisedStatus == AuthorisedStatus.AuthorisedIdentity &&
                    authorisedState.OrganisationIdentity?.ValviRelId == null)
                {
                    return _IsErrorOrWarning(changeData.Validity);
                }

                return false;
            }

            return true;
        }

        private bool _IsErrorOrWarning(ValidityType type)
        {
            return type == ValidityType.Warning || type == ValidityType.Error;
        }

        private static bool _ShowUnapprovedBadge(AuthorisedUserState authorisedState)
        {
            // The yellow badge needs both an Unapproved status and an organisation that has admins
            // able to approve. A null admins flag counts as false.
            if (authorisedState.OrganisationUserState is { Status: OrganisationUserApprovalStatus.Unapproved })
            {
                return authorisedState.OrganisationUserState?.OrganisationHasAdmins ?? false;
            }

            return false;
        }

        private static bool _IsUserApproved(AuthorisedUserState authorisedState)
        {
            // No organisation user state counts as not approved.
            if (authorisedState.OrganisationUserState is { } orgUserState)
            {
                return orgUserState.Status == OrganisationUserApprovalStatus.Approved;
            }

            return false;
        }

        private static bool _IsUserOrgStatusLoading(AuthorisedUserState authorisedState)
        {
            // Loading means there is no organisation user state or its Status is null. Any present
            // Status means loaded.
            if (authorisedState.OrganisationUserState is { Status: { } status })
            {
                return false;
            }

            return true;
        }

        private static bool _IsUserResident(AuthorisedUserState authorisedState)
        {
            // Only Member and Admin roles count. A missing state or role gives false.
            return authorisedState.OrganisationUserState?.Role is OrganisationUserRole.Member or OrganisationUserRole.Admin;
        }

        /// <summary>
        /// Wraps the help action in a completed Task so it fits Func&lt;Task&gt; callbacks and
        /// await.
        /// </summary>
        private Task _OpenHelpPage(ConnectionMessageState state)
        {
            _OpenHelpPage(state.OpenHelpPage);
            return Task.CompletedTask;
        }

        private void _OpenHelpPage(HelpAction helpAction)
        {
            // A new handler is built for every request, from the window factory and the URI
            // opener.
            var handler = new HelpActionHandler(_windowFactory, _serviceProvider.UriOpenerService);
            handler.Handle(helpAction, true);
        }

        /// <summary>
        /// Returns a completed Task so it can be passed where a Func&lt;Task&gt; item action is
        /// expected.
        /// </summary>
        private Task _TryBringOpenWindowsIntoFocus()
        {
            _windowFactory.TryShowOpenWindows();
            return Task.CompletedTask;
        }

        private async Task _OpenVoipWindow()
        {
            var stateData = _GetStateChangeData(_toolbarState.StateChange);
            // On an Error with a help action, the click opens help instead of the call window.
            // This is the same rule _CreateButtonWithChecks applies to buttons.
            if (stateData.Validity == ValidityType.Error && _toolbarState.StateChange.OpenHelp != null)
            {
                await _OpenHelpPage(stateData);
                return;
            }

            _windowFactory.OpenOrShowVoipWindow();
        }

        private async Task _OpenMessagePatientWindow(ActiveWorkflow tab)
        {
            // Started before any lookup, so the analytics elapsed time covers the whole flow up to
            // the window opening.
            var stopWatch = _serviceProvider.SystemCalls.StopwatchStartNew();

            var stateData = _GetStateChangeData(_toolbarState.StateChange);
            if (stateData.Validity == ValidityType.Error && _toolbarState.StateChange.OpenHelp != null)
            {
                await _OpenHelpPage(stateData);
                return;
            }

            Task<PatientThreadCurrentSelection> GetSelection(bool canUseCachedValue)
            {
                return _serviceProvider.PatientThreadService.GetCurrentPatientSelection(canUseCachedValue);
            }

            // An existing message window is reused when the factory can match it against the
            // cached current patient. Then no spinner is added.
            if (await _windowFactory.TryShowExistingMessagePatientWindow(async () =>
            {
                var currentSelection = await GetSelection(true);
                return currentSelection?.Patient?.PatientIdentity;

            }, tab))
            {
                return;
            }

            // Shows the "Loading Patient..." spinner item while the patient is resolved.
            // _OnAnyToolbarStateChange keeps it across rebuilds by its title.
            var item = MessagePatientToolbarItemViewModel.WithLoadingMessage(_loadingPatientMessage, () => Task.CompletedTask);
            _messagePatientItems.Add(item);
            // removeSpinner.Action is passed to the window opener as its onWindowOpened callback,
            // and is also called when the flow ends on any path below.
            var removeSpinner = SingleAction.Create(() => _messagePatientItems.Remove(item));

            async Task<(PatientThreadCurrentSelection, PatientThreadPatient)> GetCurrentPatientThreadPatientSelection()
            {
                var currentPatientSelection = await GetSelection(true);
                var patientSelection = currentPatientSelection?.Patient;

                // The cached selection is used unless it says no patient is selected. Only then is
                // it asked again without the cache. For example, a cached NoPatientSelected with
                // no patient triggers a fresh lookup, while any other none-selected reason is
                // returned as it is.
                if (patientSelection != null ||
                    currentPatientSelection?.NoneSelectedReason != NoneSelectedReason.NoPatientSelected)
                {
                    return (currentPatientSelection, patientSelection);
                }

                currentPatientSelection = await GetSelection(false);
                return (currentPatientSelection, currentPatientSelection?.Patient);
            }

            // Called by the patient selector. It gets or creates the thread patient for the chosen
            // identity and opens nothing when that returns null. It passes no stopwatch, so
            // analytics records zero elapsed time.
            async Task OpenMessageWindowForSpecificPatient(PatientInfo patientInfo, bool isFromPatientSelector)
            {
                var smsPatientThreadPatient =
                    await _serviceProvider.PatientThreadService.GetCreatePatientThreadPatient(patientInfo.PatientIdentity);

                if (smsPatientThreadPatient != null)
                {
                    await _CreateMessagePatientWindowForPatient(smsPatientThreadPatient, tab, true, null,
                        removeSpinner.Action);
                }
            }

            // A resolved patient opens the window straight away. Otherwise the selector opens,
            // carrying the reason and resolve action from the last selection.
            var (selection, patient) = await GetCurrentPatientThreadPatientSelection();
            if (patient != null)
            {
                await _CreateMessagePatientWindowForPatient(patient, tab, false, stopWatch, removeSpinner.Action);
            }
            else
            {
                _windowFactory.CreatePatientSelectorWindow(
                    OpenMessageWindowForSpecificPatient,
                    Actions.Empty,
                    selection?.NoneSelectedReason,
                    selection?.ResolveAction,
                    titlePrefix: "Send SMS message");
            }

            // Removes the spinner on both branches once the window or selector has been requested.
            removeSpinner.Action();
        }

        private async Task _CreateMessagePatientWindowForPatient(
            PatientThreadPatient smsPatient,
            ActiveWorkflow tabSelection,
            bool isFromPatientSelector,
            IStopWatch stopWatch,
            Action onWindowOpened)
        {
            // The count is incremented only after the open call returns, so a failing open is not
            // counted.
            await _windowFactory.OpenPatientThreadSMSOnly(smsPatient, tabSelection, onWindowOpened);
            int userOpenedSendSmsOnlyCount = ++_userOpenedSendSmsOnlyCount;

            // A null stopwatch, as on the selector path, is reported as TimeSpan.Zero.
            DesktopAnalytics.Tracker.TrackMessageOpenPatientThreadSms(
                isFromPatientSelector,
                userOpenedSendSmsOnlyCount,
                isSendSMSOnlyWindow: true,
                stopWatch?.Elapsed ?? TimeSpan.Zero);
        }

        /// <summary>
        /// Builds the menu commands once for the life of the view model. Handlers read
        /// _toolbarState and the windows' state when clicked, not when the commands are created.
        /// </summary>
        private void _SetupMenuItemCommands()
        {
            OpenMessageProfessional = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Message professional");
                    // Safe to read here only because this command is enabled after a settings
                    // change has set the flag, and by then AppSettings is non-null in the
                    // snapshot.
                    if (_toolbarState.AppSettings.IsFeatureEnabled(FeatureName.ValvirelDesktopEmbeddedHcpComposeParallelMode))
                    {
                        _windowFactory.OpenHcpCompose(urlProvider: _serviceProvider.WebViewUrlProviderFactory.GetHcpComposeUrlProvider());
                    }
                    else
                    {
                        _windowFactory.OpenExternalEmail();
                    }
                },
                () => _externalEmailEnabled);

            OpenTriageRequest = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Triage request");

                    // Turns the callback-based patient selector into a Task. Choosing a patient
                    // completes it with that patient, and the selector's cancel action completes
                    // it with null.
                    async Task<PatientInfo> createTriageAction()
                    {
                        var taskCompletionSource = new TaskCompletionSource<PatientInfo>();
                        _windowFactory.CreatePatientSelectorWindow(
                            (patientInfo, _) =>
                            {
                                taskCompletionSource.SetResult(patientInfo);
                                return Task.CompletedTask;
                            },
                            () => taskCompletionSource.SetResult(null),
                            NoneSelectedReason.NoPatientSelected,
                            null,
                            titlePrefix: "Create patient triage"
                        );

                        return await taskCompletionSource.Task;
                    }

                    Task OpenTriage()
                    {
                        return _serviceProvider.PatientTriageLauncherService
                            .OpenPatientTriageForSelectedPatient(createTriageAction);
                    }
                    // The triage opening runs through PerformSafe.PerformTask with a description
                    // and the Error log level, instead of being awaited in the handler.
                    PerformSafe.PerformTask(
                        OpenTriage,
                        "Patient Triage tool bar menu clicked",
                        LogEventLevel.Error);
                },
                () => _patientTriageEnabled);

            // Async so that the shared message-patient flow can be awaited, opening on the video
            // consult tab.
            OpenVideoCallPatient = new AsyncRelayCommand(
                async () =>
                {
                    _RaiseToolBarDropdownClicked(@"Video call patient");
                    await _OpenMessagePatientWindow(ActiveWorkflow.VideoConsult);
                },
                () => _videoCallPatientEnabled);

            OpenCallPatient = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Call patient");
                    _windowFactory.OpenOrShowVoipWindow();
                },
                () => _callPatientEnabled);

            OpenBatchMessage = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Batch message");
                    _serviceProvider.ChainWebAppService.OpenBatchMessages();
                },
                () => _batchMessageEnabled);

            OpenSettings = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Settings");
                    _serviceProvider.ChainWebAppService.OpenManageUserTemplates();
                });

            OpenUsers = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Users");
                    _serviceProvider.ChainWebAppService.OpenManagePracticeUsers();
                });

            OpenReporting = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Reporting");
                    _serviceProvider.ChainWebAppService.OpenReporting();
                });

            OpenHelp = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Help");
                    _serviceProvider.UriOpenerService.OpenGetHelpPage();
                });

            SendFeedback = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Send feedback");
                    _windowFactory.CreateFeedbackWindow();
                });

            OpenAbout = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"About");

                    // The upgrade callback closes the app only when _UpgradeChain's updater call
                    // succeeds.
                    _windowFactory.CreateAboutWindow(
                        upgradeChain: () => { _UpgradeChain(_fnCloseApp); });
                });

            OpenSwitchWorkspace = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Switch workspace");
                    _windowFactory.OpenOrganisationSwitcher();
                });

            Logout = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Logout");
                    // Logout is done by restarting the app in LogoutThenRestart mode.
                    _fnRestartApp.Invoke(RestartMode.LogoutThenRestart);
                });

            Minimise = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Minimise");
                    WindowState = WindowState.Minimized;
                });

            Close = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Close");
                    _fnCloseApp();
                });

            OpenDeveloperSettings = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Developer settings");
                    _windowFactory.CreateSettingsWindow(_fnRestartApp);
                });

            OpenLogsAndAnalytics = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"Logs and analytics");
                    _windowFactory.CreateLogsAndAnalyticsEventsBrowserWindow();
                });

            OpenMockPatientManager = new RelayCommand(
                () =>
                {
                    _RaiseToolBarDropdownClicked(@"ALTATEC mock patient manager");
                    _windowFactory.CreateAltatecMockPatientManagerWindow();
                });
        }

        private MessagePatientToolbarItemViewModel _BuildMessagePatientItem(ConnectionMessageState stateData, bool areUserOrgLoading)
        {
            // Warning and error items show the state's texts with a help link, and choosing them
            // opens the state's help action.
            MessagePatientToolbarItemViewModel Item(ToolbarItemViewModel.ItemType type, string linkText, Func<Task> onChoose)
            {
                return new MessagePatientToolbarItemViewModel(
                    stateData.DisplayText,
                    stateData.HelperText,
                    string.Empty,
                    linkText: linkText,
                    showIsLoading: true,
                    itemType: type,
                    onChoose: onChoose);
            }

            // The arms are checked in order. Normal or Connecting while the user or organisation
            // is loading gives "Loading...". Normal otherwise gives no item, and Connecting gives
            // a connecting item. Warning gives a help item. Error gives no item when it has a help
            // action, since the buttons open help then, and an error item otherwise. Unknown
            // throws, but _ToValidity never produces it.
            return stateData.Validity switch
            {
                ValidityType.Normal or ValidityType.Connecting when areUserOrgLoading => MessagePatientToolbarItemViewModel.WithLoadingMessage("Loading...", _TryBringOpenWindowsIntoFocus),
                ValidityType.Normal => null,
                ValidityType.Connecting => MessagePatientToolbarItemViewModel.Connecting(_TryBringOpenWindowsIntoFocus),
                ValidityType.Warning => Item(ToolbarItemViewModel.ItemType.Warning, _warnLinkText, () => _OpenHelpPage(stateData)),
                ValidityType.Error when stateData.OpenHelpPage != null => null,
                ValidityType.Error => Item(ToolbarItemViewModel.ItemType.Error, _errorLinkText, () => _OpenHelpPage(stateData)),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        private ToolbarButtonViewModel _CreateUnifiedComposeButtonWhenValvirelUserWithFeature(AuthorisedUserState authorisedState, ConnectionMessageState state)
        {
            // Compose is never hidden and does not need an approved user, so it is enabled once
            // connected and logged in, even before approval.
            return _CreateButtonWithChecks(
                authorisedState, state,
                fnShowEmptyIcon: () => false,
                command: new RelayCommand(() =>
                {
                    DesktopAnalytics.Tracker.UnifiedCompose().TrackClickedToolbarButton(_isSystemPatientSelected, IsLoggedIn, _toolbarState.AppSettings.IsFeatureEnabled(FeatureName.NavigationDesktopRedesign));
                    IWebviewUrlProvider urlProvider = _serviceProvider.WebViewUrlProviderFactory.GetUnifiedComposeUrlProvider();
                    _windowFactory.OpenUnifiedCompose(urlProvider);
                }),
                icon: new System.Windows.Media.Imaging.BitmapImage(new Uri(_composeIconResource, UriKind.Relative)),
                fnCreateDispose: _ => Disposable.Empty,
                requireApprovedUser: false);
        }

        private ToolbarButtonViewModel _CreateAmbientScribeButtonWhenValvirelUserWithFeature(AppSettings appSettings, AuthorisedUserState authorisedState, ConnectionMessageState state)
        {
            // Hidden when the ambient scribe feature helper says false for the current features.
            return _CreateButtonWithChecks(
                authorisedState, state,
                fnShowEmptyIcon: () => ToolbarButtonHelper.ShowAmbientScribeButton(appSettings.EnabledFeatures) is false,
                command: new RelayCommand(() =>
                {
                    DesktopAnalytics.Tracker.AmbientScribe().TrackClickedToolbarButton(_isSystemPatientSelected, IsLoggedIn, appSettings.IsFeatureEnabled(FeatureName.NavigationDesktopRedesign));
                    IWebviewUrlProvider urlProvider = _serviceProvider.WebViewUrlProviderFactory.GetAmbientScribeUrlProvider();
                    _windowFactory.OpenAmbientScribe(urlProvider, null);
                }),
                icon: new System.Windows.Media.Imaging.BitmapImage(new Uri(_ambientScribeIconResource, UriKind.Relative)),
                fnCreateDispose: _ => Disposable.Empty);
        }

        private ToolbarButtonViewModel _CreateSyneNorButtonWhenValvirelUserWithFeature(AppSettings appSettings, AuthorisedUserState authorisedState, ConnectionMessageState state)
        {
            // Hidden unless the feature helper allows it for the current features together with
            // _anyReceptionContent. It opens the SyneNor window with the same callbacks as the
            // search view model.
            return _CreateButtonWithChecks(
                authorisedState, state,
                fnShowEmptyIcon: () => ToolbarButtonHelper.ShowSyneNorButton(appSettings.EnabledFeatures, _anyReceptionContent) is false,
                command: new RelayCommand(() =>
                {
                    DesktopAnalytics.Tracker.Content().TrackClickedSyneNorToolbarButton(_isSystemPatientSelected, IsLoggedIn, appSettings.IsFeatureEnabled(FeatureName.NavigationDesktopRedesign));
                    _windowFactory.OpenSyneNor(
                        _GetSyneNorItems,
                        _SyneNorOnPressEnter,
                        () => SelectedReason != null,
                        _OnSearchBoxKeyDown,
                        _OnItemMouseDown,
                        content => _windowFactory.UserSuggestedEdit(content, false),
                        _AddNewReason);
                }),
                icon: SvgIconsHelper.GetIcon("Line.SearchNote", BrushesHelper.GreyScale.White),
                fnCreateDispose: _ => Disposable.Empty);
        }

        private ToolbarButtonViewModel _CreateUnifiedInboxButtonWhenValvirelUserWithFeature(AuthorisedUserState authorisedState, ConnectionMessageState state)
        {
            // Never hidden. Its fnCreateDispose wires three subscriptions to the button:
            // logout-and-restart requests, inbox display updates and patient thread notifications.
            // They are combined into one disposable.
            return _CreateButtonWithChecks(
                authorisedState, state,
                fnShowEmptyIcon: () => false,
                command: new RelayCommand(() =>
                {
                    DesktopAnalytics.Tracker.UnifiedInbox().TrackClickedToolbarButton(_isSystemPatientSelected, IsLoggedIn, _toolbarState.AppSettings.IsFeatureEnabled(FeatureName.NavigationDesktopRedesign));
                    _windowFactory.OpenUnifiedInbox();
                }),
                icon: new System.Windows.Media.Imaging.BitmapImage(new Uri(_patientThreadIconResource, UriKind.Relative)),
                fnCreateDispose: button =>
                {
                    var disposable = _serviceProvider.LogoutAndRestartProvider.Changes()
                        .ObserveOn(_schedulerProvider.Dispatcher)
                        .Subscribe(_ =>
                        {
                            _LogOutAndRestart();
                        });

                    var subscriptionUnifiedInbox = _serviceProvider.InboxButtonDisplayUpdater.SetUpUnifiedInboxButtonDisplayUpdates(button);
                    var subscriptionPatientThreadNotificationCount = _SetupPatientThreadNotifications();
                    return disposable.Combine(subscriptionUnifiedInbox, subscriptionPatientThreadNotificationCount);
                });
        }

        private IDisposable _SetupPatientThreadNotifications()
        {
            return _serviceProvider
                .PatientThreadService
                .GetObservableNotifications()
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(notif => _windowFactory.RaisePatientThreadNotification(notif));
        }

        private ToolbarButtonViewModel _CreateExternalEmailButtonWhenLoggedInResident(AppSettings appSettings, AuthorisedUserState authorisedState, ConnectionMessageState state)
        {
            // Hidden unless the legacy feature is on and the user is a Member or Admin.
            return _CreateButtonWithChecks(
                authorisedState,
                state,
                fnShowEmptyIcon: () => ToolbarButtonHelper.ShowLegacySolvelin(appSettings.EnabledFeatures) is false || _IsUserResident(authorisedState) is false,
                command: new RelayCommand(() =>
                {
                    _RaiseToolBarClicked("ClinicianMessaging");
                    _serviceProvider.ExternalEmailService.SetHasOpenedSolvelin();
                    _windowFactory.OpenExternalEmail();
                }),
                icon: SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White),
                fnCreateDispose: button =>
                {
                    // Starts disabled with a spinner until the summary-loaded stream reports true.
                    button.IsEnabled = false;
                    button.IsSpinnerActive = true;

                    var updateBadgeSubscription = _serviceProvider.ExternalEmailService
                        .GetObservableClinicianMessagingNotificationCount()
                        .ObserveOn(_schedulerProvider.Dispatcher)
                        .Subscribe(count =>
                        {
                            // A positive count shows the count and hides the purple badge. Zero
                            // clears the count and recalculates the purple badge. For example,
                            // count 0, spinner off and never opened shows the purple badge.
                            if (count > 0)
                            {
                                button.ShowPurpleBadge = false;
                                button.BadgeDisplay = count.ToString();
                            }
                            else
                            {
                                button.BadgeDisplay = null;
                                button.ShowPurpleBadge = _ShowPurpleBadge(button, _serviceProvider.ExternalEmailService.GetHasOpenedSolvelin());
                            }
                        });
                    var hasOpenedSolvelinSubscription = _serviceProvider.ExternalEmailService
                        .GetObservableHasOpenedSolvelin()
                        .ObserveOn(_schedulerProvider.Dispatcher)
                        .Subscribe(hasOpenedSolvelin =>
                        {
                            button.ShowPurpleBadge = _ShowPurpleBadge(button, hasOpenedSolvelin);
                        });
                    // Only a true value changes anything: it enables the button, stops the spinner
                    // and recalculates the purple badge now that the spinner is off.
                    var isSummaryLoadedSubscription = _serviceProvider.ExternalEmailService
                        .GetObservableClinicianMessagingSummaryIsLoaded()
                        .ObserveOn(_schedulerProvider.Dispatcher)
                        .Subscribe(x =>
                        {
                            if (x)
                            {
                                button.IsEnabled = true;
                                button.IsSpinnerActive = false;
                                button.ShowPurpleBadge = _ShowPurpleBadge(button, _serviceProvider.ExternalEmailService.GetHasOpenedSolvelin());
                            }
                        });

                    return updateBadgeSubscription.Combine(isSummaryLoadedSubscription).Combine(hasOpenedSolvelinSubscription);
                });
        }

        private ToolbarButtonViewModel _CreateUnifiedDirectoryButtonWhenLoggedInResident(AppSettings appSettings, AuthorisedUserState authorisedState, ConnectionMessageState state)
        {
            // Hidden unless the directory rollout feature is on and the user is a Member or Admin.
            // Its purple badge follows whether the directory has been opened, using the same rule
            // as the email button.
            return _CreateButtonWithChecks(
                authorisedState,
                state,
                fnShowEmptyIcon: () => appSettings.IsFeatureEnabled(FeatureName.UnifiedDirectoryDesktopRollout) is false || _IsUserResident(authorisedState) is false,
                command: new RelayCommand(() =>
                {
                    _RaiseToolBarClicked("UnifiedDirectory");

                    IWebviewUrlProvider urlProvider = _serviceProvider.WebViewUrlProviderFactory.GetDirectoryUrlProvider(null);
                    _windowFactory.OpenUnifiedDirectory(urlProvider);
                }),
                icon: SvgIconsHelper.GetIcon("Line.Mention", BrushesHelper.GreyScale.White),
                fnCreateDispose: button =>
                {
                    var updateBadgeSubscription = _serviceProvider.ExternalEmailService
                        .GetObservableHasOpenedDirectory()
                        .ObserveOn(_schedulerProvider.Dispatcher)
                        .Subscribe(hasOpenedDirectory =>
                        {
                            button.ShowPurpleBadge = _ShowPurpleBadge(button, hasOpenedDirectory);
                        });
                    return updateBadgeSubscription;
                }
                );
        }

        private ToolbarButtonViewModel _CreateLoginButtonWhenLoggedOut()
        {
            // Shown only when logged out. It has no icon and no subscriptions.
            return ToolbarButtonViewModel.CreateVisible(
                new RelayCommand(() =>
                {
                    _RaiseToolBarClicked("Login");
                    _windowFactory.CreateLoginOrRegisterWindow();
                }),
                iconUri: null,
                fnCreateDispose: _ => Disposable.Empty);
        }

        private ToolbarButtonViewModel _CreateButtonWithChecks(
            AuthorisedUserState authorisedState,
            ConnectionMessageState state,
            Func<bool> fnShowEmptyIcon,
            RelayCommand command,
            ImageSource icon,
            Func<ToolbarButtonViewModel, IDisposable> fnCreateDispose,
            bool requireApprovedUser = true)
        {
            // Checked in order: hidden first, then the error help override, then disabled while
            // connecting or not Normal, then disabled when logged out or unapproved, and finally
            // enabled.
            if (fnShowEmptyIcon())
            {
                return ToolbarButtonViewModel.CreateEmpty();
            }

            // On an Error with a help action, the button stays visible and clickable but opens
            // help instead of its own command.
            if (state.Validity == ValidityType.Error &&
                state.OpenHelpPage != null)
            {
                // override command
                return ToolbarButtonViewModel.CreateVisible(
                    new RelayCommand(() => _OpenHelpPage(state.OpenHelpPage), () => true),
                    icon,
                    fnCreateDispose);
            }

            // Any non-Normal connection, or a toolbar still loading, gives a visible disabled
            // button. Its first argument is true only when approval is required and the
            // organisation status is still loading.
            if (LoadState.IsToolbarConnecting ||
                state.Validity != ValidityType.Normal)
            {
                return ToolbarButtonViewModel.CreateVisibleDisabled(
                    requireApprovedUser && _IsUserOrgStatusLoading(authorisedState),
                    icon,
                    fnCreateDispose);
            }

            // Catches logged-out users and, when approval is required, users who are not yet
            // Approved. For example, an Unapproved member sees a disabled inbox button, while
            // compose passes requireApprovedUser false and stays enabled.
            bool IsDisabledExceptForLoad()
            {
                if (IsLoggedIn == false ||
                    LoadState.IsToolbarConnecting)
                {
                    return true;
                }

                return requireApprovedUser && _IsUserApproved(authorisedState) == false;
            }

            // This disabled variant is built without fnCreateDispose, so its badge and
            // notification subscriptions are not set up.
            if (IsDisabledExceptForLoad())
            {
                return ToolbarButtonViewModel.CreateVisibleDisabled(
                    _IsUserOrgStatusLoading(authorisedState),
                    icon);
            }

            // Only here does the button get its real command and its subscriptions.
            return ToolbarButtonViewModel.CreateVisible(command, icon, fnCreateDispose);
        }

        private void _LogOutAndRestart()
        {
            _fnRestartApp.Invoke(RestartMode.LogoutThenRestart);
        }

        /// <summary>
        /// The purple badge shows only when there is no count badge, no spinner, and the user has
        /// not opened the target yet.
        /// </summary>
        private static bool _ShowPurpleBadge(ToolbarButtonViewModel button, bool hasOpenedSolvelin)
        {
            return button.BadgeDisplay == null &&
                   button.IsSpinnerActive == false &&
                   hasOpenedSolvelin == false;
        }

        private (SyneNorViewModel, ToolbarButtonViewModel, RelayCommand) _CreateSyneNorViewModelWhenLoggedIn(
            bool anyLoadedContent,
            AppSettings appSettings)
        {
            // The search view model and the add command only exist when reasons are loaded and the
            // ContentEditor feature is on. Otherwise both are null and the search dropdown has
            // nothing to bind to.
            if (anyLoadedContent &&
                appSettings.IsFeatureEnabled(FeatureName.ContentEditor))
            {
                var syneNorViewModel = _CreateSyneNorViewModel();
                var addContentButton = ToolbarButtonViewModel.CreateEmpty();
                // Reads the search text when clicked, so the new card starts from whatever is
                // typed at that moment.
                var addNewReasonCommand = new RelayCommand(() =>
                {
                    var search = syneNorViewModel.Text;
                    _AddNewReason(search);
                    DesktopAnalytics.Tracker.Content().TrackStartedCreateCard(search, "Add content from toolbar");
                });
                return (syneNorViewModel, addContentButton, addNewReasonCommand);
            }

            return (null, ToolbarButtonViewModel.CreateEmpty(), null);
        }

        private void _AddNewReason(string search)
        {
            // Blank or whitespace-only text starts an empty card from the button. Any other text
            // seeds the card from the search.
            var reason = string.IsNullOrWhiteSpace(search)
                ? ReasonForCalling.CreateEmptyFromButton()
                : ReasonForCalling.CreateEmptyFromSearch(search);

            _windowFactory.CreateReasonWindow(reason, isUserCreated: true);
        }

        private SyneNorViewModel _CreateSyneNorViewModel()
        {
            return new SyneNorViewModel(
                schedulerProvider: _schedulerProvider,
                _GetSyneNorItems,
                () => SelectedReason != null,
                _SyneNorOnPressEnter,
                (key, modifierKeys) => _OnSearchBoxKeyDown(key, modifierKeys),
                _OnItemMouseDown,
                content => _windowFactory.UserSuggestedEdit(content, false),
                _AddNewReason);
        }

        private void _OnReasonSelected(ReasonListItem reason)
        {
            // Only ReasonForCalling items are expected. The item is cast and opened with its own
            // user-created flag, and any other type throws.
            switch (reason.Type)
            {
                case ReasonListItemType.ReasonForCalling:
                    ReasonForCalling reasonForCalling = (ReasonForCalling)reason.Item;
                    _windowFactory.CreateReasonWindow(reasonForCalling, reasonForCalling.IsUserCreated);
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static void _OnItemMouseDown(string description)
        {
            DesktopAnalytics.Tracker.Content().TrackOpenedCard(description);
        }

        private void _SyneNorOnPressEnter()
        {
            var searchBox = SyneNorSearch;
            if (searchBox == null)
            {
                return;
            }

            var reasons = searchBox.PossibleItems;
            // Enter selects only when exactly one item matches. Selecting it opens the reason
            // window through SelectedReason, and then the popup closes. Zero or several matches do
            // nothing.
            if (reasons.Length == 1)
            {
                SelectedReason = reasons[0];
                searchBox.IsPopupOpen = false;
            }
        }

        private int _GetTotalNumberOfReasons()
        {
            // An empty search returns every reason, so the length is the total count.
            var allReasons = _serviceProvider.ReceptionStreamService.GetReasonsForCalling(string.Empty);
            return allReasons.Length;
        }

        private IEnumerable<ReasonListItem> _GetSyneNorItems(string search)
        {
            // Maps each reason to a ReasonListItem of type ReasonForCalling, labelled with its
            // description.
            var reasons = _serviceProvider
                .ReceptionStreamService
                .GetReasonsForCalling(search)
                .ToImmutableArray(_ToListItem);
            return reasons;
        }

        private void _OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys)
        {
            // Keys pressed with Ctrl, Alt or other modifiers are ignored. Shift alone, or no
            // modifier, passes. For example, Ctrl+C is ignored and Shift+A counts.
            if (_ModifierKeysOtherThanShift(modifierKeys))
            {
                return;
            }

            if (_IsCharacterOrDigit(key) && !_hasTypedInSearchBoxBefore)
            {
                DesktopAnalytics.Tracker.Content().TrackTypedInSyneNor();
                _hasTypedInSearchBoxBefore = true;
            }
        }

        private bool _ModifierKeysOtherThanShift(ModifierKeys modifierKeys)
        {
            return modifierKeys != ModifierKeys.Shift && modifierKeys != ModifierKeys.None;
        }

        private static bool _IsCharacterOrDigit(Key key)
        {
            bool _IsKeyboardAlphanumeric()
            {
                // In the WPF Key enum, D0 to D9 are followed directly by A to Z, so this range
                // covers the top-row digits and the letters, but not the numeric keypad.
                return key is >= Key.D0 and <= Key.Z;
            }

            return _IsKeyboardAlphanumeric();
        }

        private ReasonListItem _ToListItem(ReasonForCalling reason)
        {
            // The description becomes the display text, and the reason itself is kept as the item
            // that _OnReasonSelected casts back.
            return new ReasonListItem(ReasonListItemType.ReasonForCalling, reason.Description, reason);
        }
    }
}
