/*
 * Backs the desktop record view window by exposing commands that open the test patient and the
 * opt-in page through the chain web app service. It also tracks whether the user is opted in. The
 * constructor subscribes to the app settings observable and copies the record view opt-in feature
 * flag into IsGpOptedInToRecordView on each emission, and that flag gates the opt-in command.
 * Enabling the record view runs through the base class with the desktop window source, and this
 * class adds click tracking and an error flag around it. Dispose ends the settings subscription.
 */
namespace valviRel.UI.RecordView
{
    using Valvirel.Library.Extensions;
    using Valvirel.Library.Extensions.Analytics;
    using Valvirel.Library.Extensions.Analytics.Trackers;
    using ExternalEmail.RecordView;
    using ServiceLayer.Entities;
    using ServiceLayer.Interfaces;
    using ServiceLayer.Services;
    using System;
    using System.Reactive.Disposables;
    using System.Threading.Tasks;
    using System.Windows.Input;

    public class RecordViewWindowViewModel : EnableRecordViewViewModelBase, IDisposable
    {
        public RecordViewWindowViewModel(
            IRecordViewService recordViewService,
            ISettingsService settingsService,
            IChainWebAppService chainWebAppService) : base(recordViewService, RecordViewEnableSource.DesktopWindow)
        {
            OpenTestPatientCommand = new RelayCommand(() => chainWebAppService.OpenRecordViewTestPatient());

            // The can-execute check negates the opt-in flag, so this command is available only
            // while the user is not opted in.
            OpenRecordViewOptInCommand = new RelayCommand(
                () => chainWebAppService.OpenRecordViewOptIn("desktopWindow"),
                () => !IsGpOptedInToRecordView);

            // We're only interested in observing the opt-in status.
            _disposable = settingsService.GetObservableAppSettings().Subscribe(
                settingsData => { IsGpOptedInToRecordView = settingsData.IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.RecordViewGpOptIn); });
        }


        public ICommand OpenTestPatientCommand { get; }

        /// <summary>
        /// This command can only be executed on the RecordViewWindow for users who are not opted in to the record view
        /// </summary>
        public ICommand OpenRecordViewOptInCommand { get; }

        public static Uri SupportPageUri => new Uri(
            "https://support.product.example/en/");

        public static Uri RvDataProcessingLink => new Uri("https://www.product.example/record-view/feature-detailed");

        public static Uri RecordViewCaseStudy => new Uri("https://link.product.example/casestudy_RV1");

        /// <summary>
        /// Keeps track of if the authenticated and selected user as opted in to the record view.
        /// Used to control what controls are shown in <see cref="RecordViewWindowUserControl"/>
        /// </summary>
        public bool IsGpOptedInToRecordView
        {
            get => _isGpOptedInToRecordView;
            // The setter is private, so only the settings subscription changes this value.
            private set => SetProperty(ref _isGpOptedInToRecordView, value);
        }
        private bool _isGpOptedInToRecordView;

        public bool IsErrorMessageVisible
        {
            get => _isErrorMessageVisible;
            private set => SetProperty(ref _isErrorMessageVisible, value);
        }
        private bool _isErrorMessageVisible;

        protected override async Task<Result> _EnableRecordView()
        {
            _analytics.TrackRecordViewOptInButtonClick(RecordViewEnableSource.DesktopWindow.ToString());
            // The flag is cleared before the await, so a message from an earlier failed attempt is
            // hidden while this attempt runs. It is set again only if the base call reports
            // failure.
            IsErrorMessageVisible = false;
            var result = await base._EnableRecordView();

            if (!result.Success)
            {
                IsErrorMessageVisible = true;
            }

            return result;
        }

        /// <summary>
        /// The tracker is static, so every instance shares one. Each click is recorded before the
        /// enable call, whether or not that call succeeds.
        /// </summary>
        private static readonly AnalyticsRecordViewTracker _analytics = DesktopAnalytics.Tracker.RecordView();

        private readonly IDisposable _disposable;
        /// <summary>
        /// Ends the settings subscription, which would otherwise stay active and keep updating this
        /// instance.
        /// </summary>
        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
