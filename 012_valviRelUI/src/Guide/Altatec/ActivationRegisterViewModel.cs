/*
 * Drives the Altatec registration step. The user picks a location and enters an organisation id,
 * and the register button sends both to the supplied registration function on a background task.
 * Success locks the inputs, hides the register button and reveals Next, whose command reports the
 * chosen location and id to the caller. Failure passes the attempt to the troubleshooting
 * callback. The register button's enabled state tracks whether an id is present, and the
 * OrganisationId setter keeps it updated.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.AsyncHelpers;
using valviRel.Shared.Extensions;
using valviRel.UI.Shared;
using valviRel.WindowsForms;

namespace valviRel.UI.Guide.Altatec
{
    public class ActivationRegisterViewModel : ViewModelBase, IActivationRegisterViewModel
    {
        /// <summary>
        /// Receives the location, the id that was tried and the failed result.
        /// </summary>
        private readonly Action<LocationType, int?, RegistrationResult> _onGoToTroubleshooting;
        private readonly Func<LocationType, int, RegistrationResult> _tryRegister;
        private LocationTypeDisplay _organisationLocation;
        private int? _organisationCdb;
        private bool _showNext;
        private bool _canModify;

        /// <summary>
        /// The Altatec register step. Next stays hidden until a registration succeeds, and after that
        /// the location and id are locked. A failed attempt is handed to the troubleshooting
        /// callback instead of being shown here.
        /// </summary>
        public ActivationRegisterViewModel(
            Action previous,
            Action<LocationType, int?, RegistrationResult> onGoToTroubleshooting,
            ImmutableArray<LocationType> locationOptions,
            Action<LocationType, int?> onSuccess,
            Func<LocationType, int, RegistrationResult> tryRegister,
            LocationType initialLocation,
            int? suggestedOrgCdb,
            string nextButtonText)
        {
            _canModify = true;
            _showNext = false;
            _onGoToTroubleshooting = onGoToTroubleshooting;
            _tryRegister = tryRegister;
            OrganisationLocationOptions =
                LocationTypeDisplay.GetInstancesFor(locationOptions);
            _organisationLocation = LocationTypeDisplay.GetInstanceFor(initialLocation);
            _organisationCdb = suggestedOrgCdb;

            BackCommand = new RelayCommand(previous);
            // Starts disabled when no id was suggested; the OrganisationId setter enables it once
            // a value is entered.
            TryRegisterButton = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
                _TryRegister,
                visible: true,
                text: "Register",
                executingText: "Registering...",
                enabled: _organisationCdb.HasValue);
            // Reads the fields when run, so it passes the current location and id rather than the
            // initial ones.
            NextCommand = new RelayCommand(() => onSuccess(_organisationLocation.Type, _organisationCdb));
            NextButtonText = nextButtonText;
            
        }
        
        private async Task _TryRegister()
        {
            // Guards against a click when no id is set. The value is captured so that the
            // background call and the failure callback both see the id this attempt used.
            if (!_organisationCdb.HasValue) return;
            var organisationCdb = _organisationCdb.Value;
            
            // Keeps Next hidden for the duration of the attempt.
            ShowNext = false;
            // Task.Run keeps a possibly slow registration call off the calling thread.
            var registrationResult =
                await Task.Run(() => _tryRegister(_organisationLocation.Type, organisationCdb));

            if (registrationResult.RegisterSuccess)
            {
                CanModify = false;
                ShowNext = true;
                TryRegisterButton.Visible = false;
                TryRegisterButton.Enabled = false;
            }
            else
            {
                // On failure the inputs stay editable and the register button stays visible, so
                // the user can retry after troubleshooting.
                _onGoToTroubleshooting(_organisationLocation.Type, organisationCdb, registrationResult);
            }
            
            NextCommand.RaiseCanExecuteChanged();
        }
        
        public ICommand BackCommand { get; }
        public ImmutableArray<LocationTypeDisplay> OrganisationLocationOptions { get; }

        public LocationTypeDisplay OrganisationLocation
        {
            get => _organisationLocation;
            set => SetProperty(ref _organisationLocation, value);
        }

        public int? OrganisationId
        {
            get => _organisationCdb;
            set
            {
                // Clearing the id to null disables Register, and entering one enables it again.
                SetPropertyWithAction(ref _organisationCdb, value, _ =>
                {
                    TryRegisterButton.Enabled = _organisationCdb.HasValue;
                });
            }
        }

        public bool CanModify
        {
            get => _canModify;
            private set => SetProperty(ref _canModify, value);
        }
        
        public ButtonSpinnerViewModel TryRegisterButton { get; }
        public bool ShowNext
        {
            get => _showNext;
            private set => SetProperty(ref _showNext, value);
        }
        public RelayCommand NextCommand { get; }
        public string NextButtonText { get; }
    }
}
