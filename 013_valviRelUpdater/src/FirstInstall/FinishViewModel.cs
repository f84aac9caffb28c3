/*
 * Holds what the finish screen shows after the first install: success headings, warning headings
 * with helper text, or an error message, and whether a support link appears. The constructor wires
 * the support command and a Done spinner button to callbacks from the caller. UpdateState picks
 * one of three outcomes from the install state and hands it to _SetState, which rewrites every
 * displayed property at once.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.Updater.Services;
using valviRel.UI;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.FirstInstall
{
    public class FinishViewModel : ViewModelBase
    {
        private string _errorText;
        private string _warningHelperText;
        private bool _showSupportLink;
        /// <summary>
        /// The lists start empty rather than null, so bindings have a list before UpdateState runs.
        /// </summary>
        private ImmutableList<string> _successHeadings = ImmutableList<string>.Empty;
        private ImmutableList<string> _warningHeadings = ImmutableList<string>.Empty;

        public string ErrorText
        {
            get => _errorText;
            private set => this.SetProperty(ref _errorText, value);
        }

        public FinishViewModel(Action onLaunchValviRelSupport, Func<Task> onNext)
        {
            LaunchValviRelSupportCommand = new RelayCommand(onLaunchValviRelSupport);
            DoneButton = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(onNext, "Done");
        }
        
        public ImmutableList<string> SuccessHeadings
        {
            get => _successHeadings;
            private set => this.SetProperty(ref _successHeadings, value);
        }

        public ImmutableList<string> WarningHeadings
        {
            get => _warningHeadings;
            private set => this.SetProperty(ref _warningHeadings, value);
        }

        public string WarningHelperText
        {
            get => _warningHelperText;
            private set => this.SetProperty(ref _warningHelperText, value);
        }

        public bool ShowSupportLink
        {
            get => _showSupportLink;
            private set => this.SetProperty(ref _showSupportLink, value);
        }

        public ButtonSpinnerViewModel DoneButton { get; }
        public ICommand LaunchValviRelSupportCommand { get; }

        /// <summary>
        /// The checks run in order and each one returns, so the first match decides the outcome. If
        /// the chain is not installed, only the error text is shown. If the chain is installed but
        /// the machine updater is not, one success and one warning heading are shown. Otherwise two
        /// success headings are shown and there is no support link.
        /// </summary>
        public void UpdateState(InstallState state, string windowsUsername)
        {
            // A null, empty or whitespace username falls back to the generic wording; otherwise
            // the name is quoted, so user1 becomes 'user1'.
            var isUsernameDisplay = windowsUsername.IsNullEmptyOrWhiteSpace();
            var windowsUsernameDisplay = (isUsernameDisplay ? "this windows user" : $"'{windowsUsername}'");

            var headingInstall = $"Installed on this computer for {windowsUsernameDisplay}";
            var headingNonAdmin = "Installed for other windows users on this computer";
            var headingNonAdminFail = "Install failed for other windows users on this computer";

            if (state.ChainInstalled == false)
            {
                _SetState(errorText: "We were unable to install Valvirel Desktop.\n" +
                                     "Please get an administrator to install this application, or contact us directly for more assistance.");
                return;
            }

            if (state.MachineUpdaterInstalled == false)
            {
                _SetState(
                    successHeadings: ImmutableList.Create(headingInstall),
                    warningHeadings: ImmutableList.Create(headingNonAdminFail),
                    warningHelperText: "You may not have the correct admin permissions.\n" +
                                       "Solution: Ask your Practice or IT Manager to run this install again.\n" +
                                       "For any further assistance, please contact us below.");
                return;
            }
            
            _SetState(successHeadings: ImmutableList.Create(headingInstall, headingNonAdmin));
        }

        /// <summary>
        /// Every parameter left out resets its property, lists to empty and texts to null, so
        /// nothing from a previous call lingers. ShowSupportLink is derived from the texts: it is
        /// true exactly when an error text or a warning helper text is given.
        /// </summary>
        private void _SetState(
            string errorText = null,
            ImmutableList<string> successHeadings = null, 
            ImmutableList<string> warningHeadings = null, 
            string warningHelperText = null)
        {
            SuccessHeadings = successHeadings ?? ImmutableList<string>.Empty;
            WarningHeadings = warningHeadings ?? ImmutableList<string>.Empty;
            WarningHelperText = warningHelperText;
            ErrorText = errorText;
            ShowSupportLink = warningHelperText != null || errorText != null;
        }
    }
}
