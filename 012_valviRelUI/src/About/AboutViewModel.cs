/*
 * Backs an About screen: it turns application info into display strings, lists fixed third-party
 * licences, and wraps host-supplied callbacks in command and button view models. The public
 * constructor first chains to the protected one, so every button exists before it starts two
 * subscriptions. One is a one-shot async chain-version check on the dispatcher, which may also
 * download an upgrade. The other is a hub-state stream that sets a label and colour. Both
 * subscriptions are combined into one disposable that Dispose releases.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Input;
using System.Reactive.Linq;
using Unit = Valvirel.Library.Extensions.Unit;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using System.Threading.Tasks;
using System.Windows.Media;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.About
{
    public class AboutViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// The "hh" gives a 12-hour hour and "tt" the AM/PM marker, so 14:05 shows as 02:05 PM.
        /// </summary>
        private const string _dateFormat = "dd/MM/yyyy hh:mm tt";
        public AboutViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IStartupUpdater startupUpdater,
            ISettingsService settingsService,
            IClinicalSystemService clinicalSystemService,
            ApplicationInfo appInfo,
            string serverUrl,
            string updaterLocalVersion,
            string updaterMachineVersion,
            bool isCdbVisible,
            Action<string> navigateToServer,
            Action upgradeChain,
            Func<Task<Result>> sendDiagnostics,
            Action fnCreateDisclaimerWindow,
            Action<MachineDetails> fnEditMachineDetails,
            Action fnCloseNonSettingsWindows,
            Func<bool> fnIsUserLoggedIn,
            Action fnOpenDictation)
            : this(appInfo, serverUrl, updaterLocalVersion, updaterMachineVersion, navigateToServer, upgradeChain, sendDiagnostics, fnCreateDisclaimerWindow, fnCloseNonSettingsWindows, fnOpenDictation, settingsService)
        {
            // Wrapping a single Unit in an observable makes the async handler run exactly once, on
            // the dispatcher, so the bound properties it sets change on the UI thread.
            IDisposable chainUpdateAvailableDisposable = ObservableAsync.SubscribeAsync(
                Observable.ToObservable(new[] { Unit.Instance }),
                schedulerProvider.Dispatcher,
                async _ =>
                {
                    IStartupUpdater updater = startupUpdater;
                    // When the updater cannot upgrade the chain itself, nothing is set:
                    // ChainUpdateAvailable's setter never runs, so UpgradeChain's text and
                    // visibility are left as constructed.
                    if (updater.UpdaterCanHandleChainUpgradeItself())
                    {
                        // Raised before the server query and lowered only after the optional
                        // download, so the busy state covers both awaited steps.
                        IsGettingChainVersion = true;
                        (bool upgradeAvailable, ChainVersionData serverVersionData, string serverError) = await updater.IsChainServerVersionNewerForAboutMenu();

                        if (upgradeAvailable)
                        {
                            // The version data returned by the check is passed on, so the download
                            // targets the version the server reported.
                            await updater.PerformChainDownloadIfNeededFromAboutMenu(serverVersionData);
                        }
                        IsGettingChainVersion = false;
                        ChainUpdateAvailable = upgradeAvailable;
                        // Assigned even when null, so a successful check clears an error left by
                        // an earlier diagnostics send.
                        ServerError = serverError;
                    }
                }, null);

            // Each hub state is moved onto the dispatcher before it updates the text and the
            // brush, both of which are bound to the view.
            IDisposable hubStateDisposable = settingsService.GetObservableHubState()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe((state) =>
                    {
                        HubState = state.ToString();
                        HubStateBrush = _GetHubBrush(state);
                    });


            // Read once at construction. A later login or logout does not change this value.
            ShowRegionSettings = fnIsUserLoggedIn();

            // The principal system type is detected once here and handed to the region settings
            // view model.
            RegionSettings = new RegionSettingsViewModel(settingsService, schedulerProvider, clinicalSystemService.DetectPrincipalSystemType(), isCdbVisible, fnEditMachineDetails);

            // Combining both subscriptions lets a single Dispose call stop the version check and
            // the hub-state stream together.
            _disposable = DisposableExtensions.Combine(chainUpdateAvailableDisposable, hubStateDisposable);
        }

        private readonly IDisposable _disposable;
        private bool _isGettingChainVersion;
        private bool _chainUpdateAvailable;
        private string _serverError;
        private string _hubState;
        /// <summary>
        /// Stays transparent until the first hub state arrives, matching the brush used for
        /// unmapped states.
        /// </summary>
        private Brush _hubStateBrush = Brushes.Transparent;

        /// <summary>
        /// This constructor sets up only the static values and buttons and starts no subscriptions.
        /// The dictation callback and the settings service are optional.
        /// </summary>
        protected AboutViewModel(
            ApplicationInfo appInfo,
            string serverUrl,
            string updaterLocalVersion, 
            string updaterMachineVersion,
            Action<string> navigateToServer, 
            Action upgradeChain,
            Func<Task<Result>> sendDiagnostics,
            Action fnCreateDisclaimerWindow,
            Action fnCloseNonSettingsWindows,
            Action fnOpenDictation = null,
            ISettingsService settingsService = null)
        {
            ToolName = "valviRel Desktop";
            // A missing version shows as "<unknown>". The missing times below show as empty
            // strings instead.
            Version = appInfo.Version?.ToString() ?? "<unknown>";
            ServerUrl = serverUrl;
            BuildTime = appInfo.BuildTime?.ToString(_dateFormat) ?? string.Empty;
            LastUpdated = appInfo.LastUpdatedTime?.ToString(_dateFormat) ?? string.Empty;
            UpdaterLocalVersion = updaterLocalVersion;
            UpdaterMachineVersion = updaterMachineVersion;
            Dependencies = _BuildDependencies();
            NavigateToServer = new RelayCommand(() =>
            {
                // Uses the captured constructor argument, which holds the same value as ServerUrl.
                navigateToServer(serverUrl);
            });
            UpgradeChain = new ButtonViewModel(new RelayCommand(() =>
            {
                upgradeChain();
            }), false, string.Empty, "", true, false);
            // Each send clears or sets ServerError from the result. The completion callback
            // disables the button and relabels it "Sent" only on success, so a failed send can be
            // retried.
            SendDiagnostics = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(async () =>
            {
                Result result = await sendDiagnostics();
                if (!result.Success)
                {
                    ServerError = result.Error;
                }
                else
                {
                    ServerError = null;
                }
                return result;
            }, true, "Send diagnostics", "", true, "", (r) =>
            {
                if (r.Success)
                {
                    SendDiagnostics.Enabled = false;
                    SendDiagnostics.Text = "Sent";
                }
            }, null);
            ShowDisclaimerWindow = new ButtonViewModel(new RelayCommand(fnCreateDisclaimerWindow), true, "Show Disclaimer", "", true, false);
            CloseAllWindows = new ButtonViewModel(new RelayCommand(fnCloseNonSettingsWindows), "Close all windows", "", true, true);
            // The dictation feature flag must be on; reading app settings is skipped entirely when no
            // settings service is given.
            bool showDictationButton = settingsService != null && settingsService.GetAppSettings().EnabledFeatures.IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.EnableDictation);

            // A missing dictation callback is replaced by a no-op, so the command never invokes
            // null even while the button is hidden.
            OpenDictation = new ButtonViewModel(new RelayCommand(fnOpenDictation ?? (() => { })), showDictationButton, "Open Dictation", "", true, false);
        }


        public void Dispose()
        {
            // Ends both subscriptions started by the public constructor.
            _disposable.Dispose();
        }

        public bool ShowRegionSettings { get; private set; }
        public string ToolName { get; }
        public string Version { get; }
        public string ServerUrl { get; }
        public ICommand NavigateToServer { get; }
        public string BuildTime { get; }
        public string LastUpdated { get; }
        public bool IsGettingChainVersion
        {
            get { return _isGettingChainVersion; }
            protected set { SetProperty(ref _isGettingChainVersion, value); }
        }
        public string ServerError
        {
            get { return _serverError; }
            protected set { SetProperty(ref _serverError, value); }
        }
        public bool ChainUpdateAvailable
        {
            get { return _chainUpdateAvailable; }
            // Text and visibility are written on every assignment, not only when the value
            // changes. True gives "Upgrade now" and false gives "Latest", and either way the
            // button becomes visible.
            protected set
            {
                SetProperty(ref _chainUpdateAvailable, value);
                UpgradeChain.Text = value ? "Upgrade now" : "Latest";
                UpgradeChain.Visible = true;
            }
        }
        public string HubState
        {
            get { return _hubState; }
            protected set { SetProperty(ref _hubState, value); }
        }
        public Brush HubStateBrush
        {
            get { return _hubStateBrush; }
            protected set { SetProperty(ref _hubStateBrush, value); }
        }
        public ButtonViewModel UpgradeChain { get; }
        public ButtonSpinnerViewModel SendDiagnostics { get; }
        public ButtonViewModel ShowDisclaimerWindow { get; }
        public string UpdaterLocalVersion { get; }
        public string UpdaterMachineVersion { get; }

        public ImmutableArray<DependencyViewModel> Dependencies { get; }

        /// <summary>
        /// Built once per instance in this fixed order, which is the order the list is shown in.
        /// </summary>
        private static ImmutableArray<DependencyViewModel> _BuildDependencies() => new[]
            {
                _CreateMIT("JetBrains Annotations"),
                _CreateMIT("MahApps Metro"),
                _CreateMIT("Newtonsoft Json"),
                _CreateAPACHE("Serilog"),
                _CreateViewModel("SharpVectors", "BSD-3-Clause", "https://opensource.org/licenses/BSD-3-Clause"),
                _CreateViewModel("SQLite", "SQLite", "https://www.sqlite.org/copyright.html"),
                _CreateViewModel("EPPlus", "LGPL-3.0", "https://opensource.org/licenses/LGPL-3.0")
            }.ToImmutableArray();

        /// <summary>
        /// Shared helpers keep the licence name and URL the same for every MIT or Apache entry.
        /// </summary>
        private static DependencyViewModel _CreateMIT(string name)
            => _CreateViewModel(name, "MIT", "https://opensource.org/licenses/MIT");

        private static DependencyViewModel _CreateAPACHE(string name)
            => _CreateViewModel(name, "APACHE 2.0", "http://www.apache.org/licenses/LICENSE-2.0");

        private static DependencyViewModel _CreateViewModel(string name, string license, string url)
            => new DependencyViewModel(name, license, url);

        public RegionSettingsViewModel RegionSettings { get; }
        public ButtonViewModel CloseAllWindows { get; }

        public ButtonViewModel OpenDictation { get; }

        /// <summary>
        /// Each known connection state maps to its own brush. Any other value falls back to
        /// transparent, like the initial brush.
        /// </summary>
        private static Brush _GetHubBrush(HubConnectionState state)
        {
            switch (state)
            {
                case HubConnectionState.Uninitialised:
                    return BrushesHelper.GreyScale.Metal;
                case HubConnectionState.Starting:
                    return BrushesHelper.Orange.Intensity100;
                case HubConnectionState.Closed:
                    return BrushesHelper.Red.Intensity100;
                case HubConnectionState.Open:
                    return BrushesHelper.AccentColourBrush;
                default:
                    return Brushes.Transparent;
            }
        }
    }
}
