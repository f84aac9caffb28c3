/*
 * Edits a machine's location and telephone extension, starting from existing details that may be
 * null. OK is enabled only while either value differs from the starting one. Pressing it sends
 * both values to the settings service, closing the window on success or showing the service's
 * error otherwise.
 */
using System;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared;

namespace valviRel.UI.Settings
{
    public class MachineDetailsViewModel: ViewModelBase, IMachineDetailsViewModel
    {
        private readonly MachineDetails _existingValue;

        private string _computerLocation;
        private string _telephoneExtension;
        private string _submitError;

        public MachineDetailsViewModel(MachineDetails existingDetails, ISettingsService settingsService, Action closeWindow)
        {
            _existingValue = existingDetails;

            // With null existing details both fields start null, and _EvaluateIsEnabled then
            // treats any non-null entry as a change.
            _computerLocation = existingDetails?.ComputerLocation;
            _telephoneExtension = existingDetails?.TelephoneExtension;

            SubmitChange = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(async () =>
                                                                               {
                                                                                   // Any earlier error is cleared before the request,
                                                                                   // so a stale message is not shown while it runs.
                                                                                   SubmitError = null;
                                                                                   var result = await settingsService.UpdateMachineDetails(new MachineDetails(ComputerLocation, TelephoneExtension));

                                                                                   if (result.Success)
                                                                                   {
                                                                                       closeWindow();
                                                                                   }
                                                                                   else
                                                                                   {
                                                                                       // On failure the window stays open with the error
                                                                                       // shown, so the user can correct the values and
                                                                                       // press OK again.
                                                                                       SubmitError = result.Error;
                                                                                   }
                                                                               },
                true,
                "OK");
        }

        public string ComputerLocation
        {
            get => _computerLocation;
            set => SetPropertyWithAction(ref _computerLocation, value, _ => _EvaluateIsEnabled());
        }

        public string TelephoneExtension
        {
            get => _telephoneExtension;
            set => SetPropertyWithAction(ref _telephoneExtension, value, _ => _EvaluateIsEnabled());
        }

        public ButtonSpinnerViewModel SubmitChange { get; }

        public string SubmitError
        {
            get => _submitError;
            private set => SetProperty(ref _submitError, value);
        }

        private void _EvaluateIsEnabled()
        {
            // Comparison is by string value against the original details, not the last submitted
            // ones: changing the location from "Ward 3" to "Ward 4" and back to "Ward 3" disables
            // OK again. An empty string counts as different from null.
            var isEnabled = _existingValue?.ComputerLocation != ComputerLocation ||
                            _existingValue?.TelephoneExtension != TelephoneExtension;

            SubmitChange.Enabled = isEnabled;
        }
    }
}
