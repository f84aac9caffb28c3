using System;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared;

namespace valviRel.UI.Guide
{
    public class TroubleshootingViewModel : ViewModelBase, ITroubleshootingViewModel
    {
        private readonly PrincipalSystemType _systemType;
        private readonly Func<RegistrationResult> _tryRegister;
        private readonly Action _emasHelp;
        private readonly Func<Task<Result>> _restartPrincipalSystem;
        private readonly Func<Task<Result>> _restartComputer;
        private readonly Action<bool> _setWindowToFront;

        // Organisation Details section
        private LocationTypeDisplay _organisationLocation;
        private VisionRegionDisplay _organisationVisionRegion;
        private int? _organisationCdb;
        private readonly Action _onUpdateAltatec;
        private readonly Action _onUpdateVision;

        public TroubleshootingViewModel(
            PrincipalSystemType systemType,
            Action previous,
            bool showPrevious,
            ImmutableArray<LocationType> locationOptions,
            ImmutableArray<VisionRegion> visionRegions,
            Action onSuccess,
            Func<RegistrationResult> tryRegister,
            Action installHelp,
            Action emasHelp,
            LocationType initialLocation,
            int? suggestedOrgCdb,
            VisionRegion initialVisionRegion,
            string nextButtonText,
            Action<LocationType, int?> onUpdateAltatec,
            Action<VisionRegion> onUpdateVision,
            Func<Task<Result>> restartPrincipalSystem,
            Func<Task<Result>> restartComputer,
            Action<bool> setWindowToFront)
        {
            _systemType = systemType;
            _tryRegister = tryRegister;
            _emasHelp = emasHelp;
            _organisationLocation = LocationTypeDisplay.GetInstanceFor(initialLocation);
            _organisationVisionRegion = VisionRegionDisplay.GetInstanceFor(initialVisionRegion);
            OrganisationLocationOptions = LocationTypeDisplay.GetInstancesFor(locationOptions);
            OrganisationVisionRegions = VisionRegionDisplay.GetInstancesFor(visionRegions);
            _organisationCdb = suggestedOrgCdb;
            // The callbacks read the fields when they run, not when they are built, so they always
            // send the current location, CDB and region.
            _onUpdateAltatec = () =>
            {
                onUpdateAltatec(_organisationLocation.Type, _organisationCdb);
            };
            _onUpdateVision = () =>
            {
                onUpdateVision(_organisationVisionRegion.Region);
            };
            _restartPrincipalSystem = restartPrincipalSystem;
            _restartComputer = restartComputer;
            _setWindowToFront = setWindowToFront;

            // Before any registration result arrives, fields can be edited and Next is hidden.
            ShowBackCommand = showPrevious;
            BackCommand = new RelayCommand(previous);
            OnHelpPress = new RelayCommand(installHelp);
            NextCommand = new RelayCommand(onSuccess);
            NextButtonText = nextButtonText;

            SummaryText = $"We can't connect to {systemType.GetDescription()} for one of the following reasons:";
            _canModify = true;
            _showNext = false;
        }

        /// <summary>
        /// The location and CDB are set through their properties, so onUpdateAltatec runs before the
        /// result is processed.
        /// </summary>
        public void InitialiseFromRegistrationAltatec(LocationType location, int? cdb, RegistrationResult result)
        {
            OrganisationLocation = LocationTypeDisplay.GetInstanceFor(location);
            OrganisationCdb = cdb;
            _ProcessResult(result);
        }

        public void InitialiseFromRegistrationSystmOne(RegistrationResult result)
        {
            _ProcessResult(result);
        }

        public void InitialiseFromRegistrationVision(RegistrationResult result)
        {
            _ProcessResult(result);
        }

        public string SummaryText { get; }
        
        public bool ShowBackCommand { get; }
        
        public ICommand BackCommand { get; }

        public ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions { get; }
        public ImmutableArray<VisionRegionDisplay> OrganisationVisionRegions { get; }

        public LocationTypeDisplay OrganisationLocation
        {
            get => _organisationLocation;
            // The callback runs only when SetPropertyWithAction sees a changed value. Location and
            // CDB both go through the same ALTATEC update, which sends both values together.
            set => SetPropertyWithAction(ref _organisationLocation, value, (_) => _onUpdateAltatec(), nameof(OrganisationLocation));
        }
        
        public VisionRegionDisplay OrganisationVisionRegion
        {
            get => _organisationVisionRegion;
            set => SetPropertyWithAction(ref _organisationVisionRegion, value, (_) => _onUpdateVision(), nameof(OrganisationVisionRegion));
        }

        public int? OrganisationCdb
        {
            get => _organisationCdb;
            set => SetPropertyWithAction(ref _organisationCdb, value, (_) => _onUpdateAltatec(), nameof(OrganisationCdb));
        }

        private bool _canModify;

        public bool CanModify
        {
            get => _canModify;
            private set => SetProperty(ref _canModify, value);
        }

        private ImmutableArray<ResolutionStep> _resolutions = ImmutableArray<ResolutionStep>.Empty;

        public ImmutableArray<ResolutionStep> Resolutions
        {
            get => _resolutions;
            private set => SetProperty(ref _resolutions, value);
        }

        public ICommand OnHelpPress { get; }

        private bool _showNext;

        public bool ShowNext
        {
            get => _showNext;
            private set => SetProperty(ref _showNext, value);
        }

        public RelayCommand NextCommand { get; }

        public string NextButtonText { get; }

        /// <summary>
        /// Lets a registration that succeeds elsewhere complete this step in the same way as a
        /// retry that succeeds.
        /// </summary>
        public void ExternalRegisterSuccess() => _ProcessResult(RegistrationResult.Success);

        /// <summary>
        /// This is handed to every ResolutionStep as its retry, so each step's button finishes by
        /// registering again and refreshing the step list.
        /// </summary>
        private async Task _TryRegisterButtonPress()
        {
            // We need to restore the window after the invocation of other processes.
            // This will run in a separate Thread, so the whole thing will be outside the UI thread,
            // And restoring the window is an UI operation that needs to be performed in the UI thread.
            _setWindowToFront(true);
            // The registration attempt runs off the UI thread so the window stays responsive.
            // _ProcessResult runs after the await, which returns to the UI context here because
            // this is called from a button press.
            var result = await Task.Run(_tryRegister);
            _ProcessResult(result);
        }

        private void _ProcessResult(RegistrationResult result)
        {
            if (result.RegisterSuccess)
            {
                CanModify = false;
                ShowNext = true;
                // Success also hides every step already on screen, so a later failure can't leave
                // an old button active.
                Resolutions.ForEach(x => x.SetResolutionCompleted());
            }
            else
            {
                // On failure the list is rebuilt rather than appended to: steps never attempted
                // are dropped and at most one new step is added.
                Resolutions = _AddNewResolutions(result.Errors, _resolutions);
            }
            // This runs on both paths, so the window comes forward again after another process may
            // have taken focus.
            _setWindowToFront(true);
        }

        /// <summary>
        /// Keeps only the steps the user has already tried, in order, and adds the first error
        /// whose category none of them shares. For example, with an attempted AltatecNoValidSession
        /// and errors [AltatecNoValidSession, AltatecNoLocation], the result is the session step plus a
        /// new location step. If every error's category was already tried, nothing new appears.
        /// </summary>
        private ImmutableArray<ResolutionStep> _AddNewResolutions(ImmutableArray<RegistrationErrorType> resultErrors, ImmutableArray<ResolutionStep> allExisting)
        {
            // first filter to attempted resolutions still in the list as only add a new one if an existing one has been selected
            var allAttempted = allExisting.FilterToImmutableArray(x => x.Attempted);

            // then create a lookup of the attempted resolution categories
            var existAttemptedKeys =
                allAttempted
                    .ToImmutableHashSet(x => _ToCategoryKey(x.Type));

            // then filter the new resolution steps again the current list of attempted categories
            // which gives us the potential resolutions list to show
            var possibleResolutions =
                resultErrors
                    .Select(type =>
                        ResolutionStep.FromErrorType(_systemType, type, () => _setWindowToFront(false),
                            _emasHelp, _restartPrincipalSystem, _TryRegisterButtonPress, _restartComputer, this))
                    .FilterToImmutableList(x => !existAttemptedKeys.Contains(_ToCategoryKey(x.Type)));

            // then finally add only 1 from the new resolution steps
            return allAttempted.AddRange(possibleResolutions.Take(1));
        }

        /// <summary>
        /// AltatecNoOpenApp and the two process errors all map to key 1, so once one of them has been
        /// tried the others are not offered again. This relies on no other error type casting to 1.
        /// </summary>
        private int _ToCategoryKey(RegistrationErrorType type) =>
            // For the problems in the opened app and new process, they should be rendered as the same type of resolution
            type == RegistrationErrorType.AltatecNotRunning ||
            type == RegistrationErrorType.AltatecBrokenInstance ||
            type == RegistrationErrorType.AltatecMultipleInstances
                ? 1
                : (int)type;
    }
}
