/*
 * Backs the region settings view by copying each app settings emission into bindable properties,
 * and by writing the user's location type and vision region choices back through the settings
 * service. It also reads this computer's location and telephone extension once. Both the settings
 * stream and the machine-details result are observed on the dispatcher scheduler, so property
 * changes reach the bindings on the UI thread. ShowRegions is computed rather than stored, so each
 * of the three setters it depends on raises its change notice. Dispose ends both subscriptions.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.About
{
    public class RegionSettingsViewModel : ViewModelBase, IDisposable
    {
        /// <summary>
        /// Holds both subscriptions combined into one, so Dispose stops following settings and
        /// drops a machine-details result that has not arrived yet.
        /// </summary>
        private readonly IDisposable _disposable;
        private readonly ISettingsService _settingsService;
        private readonly PrincipalSystemType _principalSystemType;
        private MockPrincipalSystemTypeDisplay _mockPrincipalSystemType;

        private bool _organisationRegionEnabled;
        private int? _organisationCdb;
        private LocationTypeDisplay _organisationLocation;
        private ImmutableArray<LocationTypeDisplay> _organisationLocationOptions;
        private VisionRegionDisplay _organisationRegion;
        private bool _isGettingMachineDetails;
        private string _computerLocation;
        private string _telephoneExtension;
        private bool _useMockPrincipalSystem;

        /// <summary>
        /// Follows the app settings on the dispatcher, and reads this computer's details once so
        /// they show beside the edit button, which hands them to fnEditMachineDetails.
        /// </summary>
        public RegionSettingsViewModel(ISettingsService settingsService, IDesktopSchedulerProvider schedulerProvider,
            PrincipalSystemType principalSystemType, bool isCdbVisible, Action<MachineDetails> fnEditMachineDetails)
        {
            _settingsService = settingsService;
            _principalSystemType = principalSystemType;
            IsCdbVisible = isCdbVisible;
            // Region options are read once here, while location options are fetched again on every
            // settings emission.
            OrganisationRegionOptions = VisionRegionDisplay.GetInstancesFor(settingsService.GetVisionRegions());
            // The command reads ComputerLocation and TelephoneExtension only when it runs, so it
            // passes whatever the machine-details load has filled in by then; before that both are
            // null.
            EditMachineDetails = new RelayCommand(() => fnEditMachineDetails(new MachineDetails(ComputerLocation, TelephoneExtension)));
            // Set before the load starts so the view can show a busy state until the result comes
            // back.
            IsGettingMachineDetails = true;
            _disposable = DisposableExtensions.Combine(
                settingsService.GetObservableAppSettings().ObserveOn(schedulerProvider.Dispatcher).Subscribe(_OnNextSettings),
                Observable.FromAsync(settingsService.GetMachineDetails).ObserveOn(schedulerProvider.Dispatcher).Subscribe(result =>
                {
                    // Cleared on failure as well as success; after a failure, location and
                    // extension keep their earlier values.
                    IsGettingMachineDetails = false;
                    if (result.Success)
                    {
                        ComputerLocation = result.Result.ComputerLocation;
                        TelephoneExtension = result.Result.TelephoneExtension;
                    }
                }));
        }

        public bool IsCdbVisible { get; }
        /// <summary>
        /// The backing field is written directly in _OnNextSettings, so no property change is
        /// raised for this value.
        /// </summary>
        public int? OrganisationCdb => _organisationCdb;

        public ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions
        {
            get => _organisationLocationOptions;
            private set => SetProperty(ref _organisationLocationOptions, value);
        }

        public LocationTypeDisplay OrganisationLocation
        {
            get => _organisationLocation;
            // The assignment in _OnNextSettings goes through this same setter, so the settings
            // service's update call is wired to changes coming from settings as well as from the
            // user.
            set => SetPropertyWithAction(ref _organisationLocation, value,
                _ => _settingsService.UpdateLocationType(_.Type));
        }

        /// <summary>
        /// Regions show only when the feature flag is on and the effective principal system is
        /// AltatecWeb. The effective system is the mock type when mocking is on, otherwise the real
        /// one.
        /// </summary>
        public bool ShowRegions
        {
            get
            {
                // Example: flag on, mocking off, real type Altatec gives true; flag on, mocking
                // on, mock type not Altatec gives false even when the real type is Altatec.
                if (!OrganisationRegionEnabled)
                    return false;

                if (!UseMockPrincipalSystem)
                    return _principalSystemType == PrincipalSystemType.Altatec;

                return MockPrincipalSystemType.PrincipalSystemType == PrincipalSystemType.Altatec;
            }
        }

        public VisionRegionDisplay OrganisationRegion
        {
            get => _organisationRegion;
            set => SetPropertyWithAction(ref _organisationRegion, value,
                _ => _settingsService.UpdateVisionRegion(_.Region));
        }

        public ICommand EditMachineDetails { get; }
        public string ComputerLocation
        {
            get => _computerLocation;
            private set => SetProperty(ref _computerLocation, value);
        }

        public string TelephoneExtension
        {
            get => _telephoneExtension;
            private set => SetProperty(ref _telephoneExtension, value);
        }

        /// <summary>
        /// Private because only settings emissions set it; its setter re-raises ShowRegions so the
        /// view re-reads the computed value.
        /// </summary>
        private bool OrganisationRegionEnabled
        {
            get => _organisationRegionEnabled;
            set => SetPropertyWithAction(ref _organisationRegionEnabled, value, _ =>
            {
                OnPropertyChanged(nameof(ShowRegions));
            });
        }

        private bool UseMockPrincipalSystem
        {
            get => _useMockPrincipalSystem;
            set => SetPropertyWithAction(ref _useMockPrincipalSystem, value, _ =>
            {
                OnPropertyChanged(nameof(ShowRegions));
            });
        }

        public MockPrincipalSystemTypeDisplay MockPrincipalSystemType
        {
            get => _mockPrincipalSystemType;
            set => SetPropertyWithAction(ref _mockPrincipalSystemType, value, _ =>
            {
                OnPropertyChanged(nameof(ShowRegions));
            });
        }

        public ImmutableArray<VisionRegionDisplay> OrganisationRegionOptions { get; }

        /// <summary>
        /// Runs on the dispatcher for each settings emission and refreshes every settings-driven
        /// property from that snapshot.
        /// </summary>
        private void _OnNextSettings(AppSettings appSettings)
        {
            OrganisationRegionEnabled =
                appSettings.AreFeaturesEnabled(FeatureName.ALTATEC_WEB_REGIONS);

            // Location types come from the service again on every emission instead of from the
            // snapshot, so the list follows the service's current values.
            OrganisationLocationOptions =
                LocationTypeDisplay.GetInstancesFor(_settingsService.GetLocationTypes());

            OrganisationLocation = LocationTypeDisplay.GetInstanceFor(appSettings.LocationType);
            OrganisationRegion = VisionRegionDisplay.GetInstanceFor(appSettings.VisionRegion);
            _organisationCdb = appSettings.OrganisationCDB;
            UseMockPrincipalSystem = appSettings.UseMockPrincipalSystem;
            // Set last; together with UseMockPrincipalSystem and the feature flag above, it
            // decides ShowRegions.
            MockPrincipalSystemType =
                MockPrincipalSystemTypeDisplay.GetInstanceFor(appSettings.MockPrincipalSystemType);
        }

        public bool IsGettingMachineDetails
        {
            get => _isGettingMachineDetails;
            set => SetProperty(ref _isGettingMachineDetails, value);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
