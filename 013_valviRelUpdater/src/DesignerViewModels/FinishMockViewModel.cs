/*
 * Supplies fixed sample values for the finish screen's bindings: an error message, two success
 * headings, one warning heading with helper text, the support-link flag and a Done spinner button.
 * Every value is set at construction and never changes. Unlike FinishViewModel, which shows one
 * outcome at a time, this gives the view every section at once.
 */
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using valviRel.Updater.Services;
using valviRel.UI;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.DesignerViewModels
{
    public class FinishMockViewModel
    {
        public string ErrorText { get; } = "We were unable to install Valvirel Desktop.\n" + 
                                           "Please get an administrator to install this application, or contact us directly for more assistance.";
        public ImmutableList<string> SuccessHeadings { get; } = ImmutableList.Create(
            "Installed for your windows login",
            "Installed for other windows logins");
        public ImmutableList<string> WarningHeadings { get; } = ImmutableList.Create(
            "Install failed for other windows logins");
        public string WarningHelperText { get; } = "You may not have the correct admin permissions.\n" + 
                                                   "Ask your Practice or IT Manager to run this install again.\n" + 
                                                   $"For any further assistance, please contact us below.";

        public FinishMockViewModel()
        {
            // The button is built with no action to perform; only its label and spinner state
            // matter here.
            var buttonSpinner = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(null, "Done");
            // Setting the spinner active shows the button in its busy state.
            buttonSpinner.IsSpinnerActive = true;
            DoneButton = buttonSpinner;
        }

        public bool ShowSupportLink => true;

        public ICommand LaunchValviRelSupportCommand { get; }
        public ButtonSpinnerViewModel DoneButton { get; }
    }
}
