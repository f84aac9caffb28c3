/*
 * Backs the settings window. The public constructor subscribes to the service's AppSettings
 * stream, and _OnNextSettings copies each snapshot into the bindable properties, button text and
 * visibility, and the feature list. User edits travel back out: feature toggles through
 * per-feature callbacks, delays and mock principal type through the settings service, and restart,
 * environment switch and internal tools through their buttons. The protected constructor builds
 * the feature list and buttons from delegates alone. Dispose ends the settings subscription.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;

using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using System.Reactive.Linq;

namespace valviRel.UI.Settings
{
    public class SettingsViewModel : ViewModelBase, IDisposable
    {
        private readonly ISettingsService _settingsService;
        private readonly IDisposable _disposable;
        private bool _showAdvanceSettings;
        private string _webViewBaseUrl;
        private int? _valvirelPrNumber;
        private bool _isValidationMode;
        private bool _useLeastStableWebView2Version;
        private bool _useMockPrincipalSystem;
        /// <summary>
        /// Holds Altatec until the first settings snapshot sets the stored type.
        /// </summary>
        private MockPrincipalSystemTypeDisplay _mockPrincipalSystemType = MockPrincipalSystemTypeDisplay.GetInstanceFor(PrincipalSystemType.Altatec);
        private ImmutableArray<MockPrincipalSystemTypeDisplay> _mockPrincipalSystemTypeOptions = MockPrincipalSystemTypeDisplay.All;
        private int? _requestDelayMs;
        private int? _schedulerDelayMs;
        private int? _signalRPushDelayMs;
        private bool _internalToolsEnabled;
        private string _featureModelsSearchText;
        private readonly ImmutableArray<FeatureViewModel> _allFeatureModels;
        private WebViewBaseUrlOption _selectedWebViewBaseUrlOption;
        private bool _tandemLocalTestingMode;

        /// <summary>
        /// Custom has an empty URL. Selecting it keeps the current WebViewBaseUrl (see the setter),
        /// and _OnNextSettings maps any stored URL that matches no option to it.
        /// </summary>
        public IReadOnlyList<WebViewBaseUrlOption> WebViewBaseUrlOptions { get; } = new List<WebViewBaseUrlOption>
        {
            new WebViewBaseUrlOption("Development", "https://web.dev.example"),
            new WebViewBaseUrlOption("Local", "https://localhost:8001"),
            new WebViewBaseUrlOption("Custom", "")
        };

        /// <summary>
        /// The settings window: feature switches, refresh and internal tools go to the settings
        /// service, switching environment opens the launcher, and every settings change is shown.
        /// </summary>
        public SettingsViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            ISettingsService settingsService,
            Action goToLauncher,
            Action<RestartMode> fnRestartChain)
            : this(settingsService.UpdateFeatureEnabled,
                settingsService.RefreshFromServer,
                fnRestartChain,
                goToLauncher,
                settingsService.ChangeValviRelTeamMemberToolsEnabled)
        {
            _settingsService = settingsService;
            // ObserveOn moves each snapshot onto the dispatcher, so property-changed events from
            // _OnNextSettings are raised on the UI thread.
            _disposable = settingsService.GetObservableAppSettings()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_OnNextSettings);
        }

        protected SettingsViewModel(
            Action<FeatureName, bool> fnUpdateFeatureEnabled,
            Func<Task> refreshFromServer,
            Action<RestartMode> fnRestartChain,
            Action fnSwitchEnvironment,
            Action<bool> fnEnableValvirelTeamMemberTools)
        {
            // Each callback closes over its own FeatureName, so toggling one checkbox reports
            // exactly which feature changed to fnUpdateFeatureEnabled.
            _allFeatureModels =
                 Features.All
                 .ToImmutableArray(fn => new FeatureViewModel(
                     fn,
                     isEnabled => fnUpdateFeatureEnabled(fn, isEnabled)
                     )
                 );

            FeatureModels = _allFeatureModels;
            RefreshSettings = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(refreshFromServer, text: "Refresh from Server");
            RestartChain = new ButtonViewModel(new RelayCommand(() => 
                fnRestartChain(RestartMode.RestartNormal)
            ), false, "Restart valviRel Desktop");

            SwitchEnvironmentCommand = new ButtonViewModel(new RelayCommand(() => 
                fnSwitchEnvironment()), "Switch Environment", visible: true);

            // Sends the opposite of the current state. InternalToolsEnabled and this button's text
            // change only when the next settings snapshot arrives in _OnNextSettings.
            InternalToolsEnabledCommand = new ButtonViewModel(
                new RelayCommand(() =>
                    fnEnableValvirelTeamMemberTools(!InternalToolsEnabled)),
                "", visible: true);
        }

        public string WebViewBaseUrl
        {
            get => _webViewBaseUrl;
            private set => SetProperty(ref _webViewBaseUrl, value);
        }

        public WebViewBaseUrlOption SelectedWebViewBaseUrlOption
        {
            get => _selectedWebViewBaseUrlOption;
            set
            {
                // A null selection is ignored, so the chosen option never becomes null through
                // this setter.
                if (value == null) return;

                SetProperty(ref _selectedWebViewBaseUrlOption, value);

                // An option with a URL overwrites WebViewBaseUrl, and Custom with an empty URL
                // leaves the previous one in place. For example, going from Local to Custom keeps
                // the Local URL.
                if (!value.IsCustom || !string.IsNullOrEmpty(value.Url))
                {
                    WebViewBaseUrl = value.Url;
                }

                // IsCustomUrlSelected is computed from the field, so its change has to be raised
                // by hand whenever the selection changes.
                OnPropertyChangedExplicit(nameof(IsCustomUrlSelected));
            }
        }

        public bool IsCustomUrlSelected => _selectedWebViewBaseUrlOption?.IsCustom ?? false;

        public int? ValvirelPrNumber
        {
            get => _valvirelPrNumber;
            private set => SetProperty(ref _valvirelPrNumber, value);
        }


        public ImmutableArray<MockPrincipalSystemTypeDisplay> MockPrincipalSystemTypeOptions => _mockPrincipalSystemTypeOptions;

        public ButtonSpinnerViewModel RefreshSettings { get; }

        public ImmutableArray<FeatureViewModel> FeatureModels { get; private set; }

        public string FeatureModelsSearchText
        {
            get => _featureModelsSearchText;
            set => SetPropertyWithAction(ref _featureModelsSearchText, value, _OnFeatureModelsSearchText);
        }

        private void _OnFeatureModelsSearchText(string searchText)
        {
            // Blank or whitespace-only text restores the full list; any other text filters the
            // full list by display Name, not the already-filtered one.
            FeatureModels = searchText.IsNullEmptyOrWhiteSpace()
                ? _allFeatureModels
                : _allFeatureModels.FilterWithSearch(feature => feature.Name, searchText);

            OnPropertyChangedExplicit(nameof(FeatureModels));
        }

        public ButtonViewModel RestartChain { get; }

        public bool ShowAdvanceSettings
        {
            get => _showAdvanceSettings;
            protected set => SetProperty(ref _showAdvanceSettings, value);
        }
        public bool InternalToolsEnabled
        {
            get => _internalToolsEnabled;
            protected set => SetProperty(ref _internalToolsEnabled, value);
        }
        public bool IsValidationMode
        {
            get => _isValidationMode;
            private set => SetProperty(ref _isValidationMode, value);
        }
        public bool UseLeastStableWebView2Version
        {
            get => _useLeastStableWebView2Version;
            private set => SetProperty(ref _useLeastStableWebView2Version, value);
        }

        public bool TandemLocalTestingMode
        {
            get => _tandemLocalTestingMode;
            private set => SetProperty(ref _tandemLocalTestingMode, value);
        }
        public bool UseMockPrincipalSystem
        {
            get => _useMockPrincipalSystem;
            private set => SetProperty(ref _useMockPrincipalSystem, value);
        }
        public MockPrincipalSystemTypeDisplay MockPrincipalSystemType
        {
            get => _mockPrincipalSystemType;
            // The action passes the underlying PrincipalSystemType, not the display wrapper, to
            // the service.
            set => SetPropertyWithAction(ref _mockPrincipalSystemType, value, x => _settingsService.UpdateMockPrincipalSystemType(x.PrincipalSystemType));
        }

        public int? RequestDelayMs
        {
            get => _requestDelayMs;
            // Null, zero and negative values all reach the service as a null TimeSpan through
            // _ToTimeSpan.
            set => SetPropertyWithAction(ref _requestDelayMs, value, ms => _settingsService.UpdateArtificialRequestDelay(_ToTimeSpan(ms)));
        }
        public int? SchedulerDelayMs
        {
            get => _schedulerDelayMs;
            set => SetPropertyWithAction(ref _schedulerDelayMs, value, ms => _settingsService.UpdateArtificialSchedulerDelay(_ToTimeSpan(ms)));
        }
        public int? SignalRPushDelayMs
        {
            get => _signalRPushDelayMs;
            set => SetPropertyWithAction(
                ref _signalRPushDelayMs,
                value,
                ms => _settingsService.UpdateArtificialSignalRPushDelay(_ToTimeSpan(ms)));
        }

        public ButtonViewModel SwitchEnvironmentCommand { get; }
        public ButtonViewModel InternalToolsEnabledCommand { get; }

        public void Dispose() => _disposable.Dispose();

        /// <summary>
        /// The lifted comparison is false for null, so null, 0 and -5 all give null, while 250
        /// gives 250 ms.
        /// </summary>
        private static TimeSpan? _ToTimeSpan(int? milliSecs) =>
            milliSecs > 0
                ? TimeSpan.FromMilliseconds(milliSecs.Value).AsNullable()
                : null;

        /// <summary>
        /// Applies one settings snapshot; several fields below are written directly, so their
        /// notifications are raised explicitly.
        /// </summary>
        private void _OnNextSettings(AppSettings appSettings)
        {
            WebViewBaseUrl = appSettings.WebViewBaseUrl;
            ValvirelPrNumber = appSettings.ValvirelPrNumber;
            // A stored URL selects the option with the same URL, or Custom if none matches. An
            // empty one falls back to Development and also fills WebViewBaseUrl with Development's
            // URL.
            if (!string.IsNullOrEmpty(WebViewBaseUrl))
            {
                // Assigns the field, not SelectedWebViewBaseUrlOption, so the setter's URL logic
                // does not overwrite the URL just loaded; the two explicit notifications below
                // update the view.
                _selectedWebViewBaseUrlOption = WebViewBaseUrlOptions
                       .FirstOrDefault(o => o.Url == WebViewBaseUrl) ?? WebViewBaseUrlOptions.First(o => o.Name == "Custom");
            }
            else
            {
                _selectedWebViewBaseUrlOption = WebViewBaseUrlOptions.First(o => o.Name == "Development");
                WebViewBaseUrl = _selectedWebViewBaseUrlOption.Url;
            }

            OnPropertyChangedExplicit(nameof(SelectedWebViewBaseUrlOption));
            OnPropertyChangedExplicit(nameof(IsCustomUrlSelected));

            // Advanced settings are shown whenever the user is allowed to change internal tools,
            // whether or not they are on.
            ShowAdvanceSettings = appSettings.CanChangeInternalToolsEnabled;

            IsValidationMode = appSettings.IsValidationMode;
            TandemLocalTestingMode = appSettings.TandemLocalTestingMode;
            UseMockPrincipalSystem = appSettings.UseMockPrincipalSystem;
            MockPrincipalSystemType = MockPrincipalSystemTypeDisplay.GetInstanceFor(appSettings.MockPrincipalSystemType);

            var internalToolsEnabled = appSettings.ValviRelInternalToolsEnabled;
            InternalToolsEnabled = internalToolsEnabled;
            // Casting TotalMilliseconds to int drops fractions (1.5 ms shows as 1), and a null
            // delay stays null.
            RequestDelayMs = (int?)appSettings.RequestDelay?.TotalMilliseconds;
            SchedulerDelayMs = (int?)appSettings.SchedulerDelay?.TotalMilliseconds;
            SignalRPushDelayMs = (int?)appSettings.SignalRPushDelay?.TotalMilliseconds;

            // Restart is offered when internal tools are on, or once features have changed during
            // this app run.
            RestartChain.Visible = internalToolsEnabled || appSettings.FeaturesHaveChangedInAppLifetime;
            InternalToolsEnabledCommand.Text = internalToolsEnabled
                    ? "Disable Internal Tools"
                    : "Enable Internal Tools";
            // Shows true only while internal tools are enabled, whatever the stored flag says.
            UseLeastStableWebView2Version = internalToolsEnabled && appSettings.UseLeastStableWebView2Version;

            // Iterates the full list, so features hidden by the search text are refreshed by this
            // snapshot as well.
            foreach (var featureModel in _allFeatureModels)
            {
                var isChecked = appSettings.IsFeatureEnabled(featureModel.FeatureName);
                // With internal tools on, every feature is shown and editable. Otherwise a feature
                // is shown only when it is enabled and CanDisplayFeature allows it, and it is
                // read-only.
                var canBeVisible = internalToolsEnabled || (isChecked && featureModel.FeatureName.CanDisplayFeature());
                var isEditable = internalToolsEnabled;
                featureModel.Refresh(canBeVisible, isEditable, isChecked);
            }
        }

        public class WebViewBaseUrlOption
        {
            public WebViewBaseUrlOption(string name, string url)
            {
                Name = name;
                Url = url;
                // IsCustom is derived from the name alone, the same "Custom" name _OnNextSettings
                // looks up.
                IsCustom = name == "Custom";
            }

            public string Name { get; }
            public string Url { get; }
            public bool IsCustom { get; }

            /// <summary>
            /// Returning Name makes an option display by name wherever it is rendered as text.
            /// </summary>
            public override string ToString() => Name;
        }
    }
}
