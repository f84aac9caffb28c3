/*
 * Builds the view model for one troubleshooting step shown when registration with a principal
 * system fails, chosen by error type through the FromErrorType factory. Each step pairs a
 * description, an optional set of checkboxes that must all be ticked, and a spinner button. The
 * button's action either restarts something or waits briefly, and then retries registration.
 * Pressing the button marks the step Attempted before the action runs, and the action's Result
 * decides whether the step shows an error or completes by hiding its button.
 * TroubleshootingViewModel creates these steps, reads Attempted and Type to decide which to keep,
 * and calls SetResolutionCompleted on all of them once registration succeeds.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.Guide
{
    public class ResolutionStep : ViewModelBase
    {
        /// <summary>
        ///     Factory method to make viewModel from registration error type; should only build one time
        /// </summary>
        public static ResolutionStep FromErrorType(PrincipalSystemType systemType, RegistrationErrorType type,
            Action onButtonPress, Action emasHelp, Func<Task<Result>> fnRestartPrincipalSystem, Func<Task> fnTryRegister, Func<Task<Result>> fnRestartComputer, ITroubleshootingViewModel troubleshootingViewModel)
        {
            // Steps that act on the principal system run the restart and then retry registration;
            // the step's own outcome is the restart Result, while the registration outcome is
            // handled by fnTryRegister itself.
            var restartFnWithRetry = _BindWithRetryRegister(fnRestartPrincipalSystem, fnTryRegister);
            // Steps where the user fixes something by hand use this instead: a 500 ms pause, a
            // successful Result, then a registration retry, so pressing the button completes the
            // step whatever registration then reports.
            var resetFnWithRetry = _BindWithRetryRegister(async () =>
            {
                await Task.Delay(500);
                return Result.Succeed();
            }, fnTryRegister);

            // helper function to make an inline TextSegment with preceding spacing
            TextSegment TextWithSpace(string s) => TextSegment.CreateTextOnly(" " + s);

            // Each case picks the perform function, button label, description and checkbox labels;
            // TextWithSpace adds a leading space so a plain segment reads on from the bold one
            // before it, e.g. "SystmOne isn't running." followed by " Click the button below...".
            switch (type)
            {
                // ALTATEC
                case RegistrationErrorType.AltatecNotRunning:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "Start ALTATEC",
                        _TextLine(_BoldText("ALTATEC isn't running."),
                            TextWithSpace("Click the button below to open it, and then login.")), ImmutableArray<string>.Empty);
                // This and AltatecProcessesErrorOpenedProcess build the same step. The
                // troubleshooting view treats them, along with AltatecNoOpenApp, as a single
                // category.
                case RegistrationErrorType.AltatecBrokenInstance:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "End ALTATEC processes",
                        _TextLine("Sometimes ALTATEC processes crash in the background. We can help you resolve by closing all ALTATEC processes below - just make sure you save your work first."),
                        ImmutableArray<string>.Empty);
                // Same label and text as AltatecBrokenInstance, so the two steps differ only in
                // Type.
                case RegistrationErrorType.AltatecMultipleInstances:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "End ALTATEC processes",
                        _TextLine("Sometimes ALTATEC processes crash in the background. We can help you resolve by closing all ALTATEC processes below - just make sure you save your work first."),
                        ImmutableArray<string>.Empty);
                // The two labels become unticked required checkboxes, so Continue stays disabled
                // until both are ticked.
                case RegistrationErrorType.EmasManager:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Continue",
                        _TextLine(_Link("EMAS manager settings", emasHelp), TextWithSpace("reset/incorrect - check that you are ticked in ALTATEC for both Login Access and Edit Users")),
                        ImmutableArray.Create("Login Access is ticked (both boxes)", "Edit Users is ticked"));
                // The trailing true sets ShowOrgCdbAndLocation; no other case sets it.
                case RegistrationErrorType.InvalidOrganisationCdb:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Continue",
                        _TextLine(_BoldText("Incorrect Org ID/location"),
                            TextWithSpace("- check the ID matches the number across the top of ALTATEC and your location is correct - if not, please update")),
                        ImmutableArray.Create("Organisation ID is correct", "Location is correct"), true);
                case RegistrationErrorType.AltatecNotLoggedIn:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Continue",
                        _TextLine(_BoldText("Please login to ALTATEC"),
                            TextWithSpace("- Make sure you are logged in to ALTATEC and it's unlocked.")),
                        ImmutableArray.Create("Logged into ALTATEC"));

                // SystmOnes
                case RegistrationErrorType.SystmOneNotRunning:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "Start SystmOne",
                        _TextLine(_BoldText("SystmOne isn't running."),
                            TextWithSpace("Click the button below to open it, and then login.")), ImmutableArray<string>.Empty);
                case RegistrationErrorType.SystmOneOtherUserHasOpen:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "Restart SystmOne",
                        _TextLine(_BoldText("SystmOne is open for another Windows User."),
                            TextWithSpace("Click the button below to close other instances, and then login.")), ImmutableArray<string>.Empty);
                // Actions the user takes inside SystmOne (logging in, approving, unblocking) use
                // the reset function, so the button only confirms and retries registration.
                case RegistrationErrorType.SystmOneNotLoggedIn:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Logged in",
                        _TextLine(_BoldText("SystmOne isn't logged in."),
                            TextWithSpace("Please login, then click below.")), ImmutableArray<string>.Empty);
                case RegistrationErrorType.SystmOneApproveIntegration:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Approved valviRel",
                        _TextLine(_BoldText("valviRel isn't approved in SystmOne."),
                            TextWithSpace("Please switch to SystmOne and approve the valviRel integration.")), ImmutableArray<string>.Empty);
                case RegistrationErrorType.SystmOneUnblockIntegration:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Unblocked valviRel",
                        _TextLine(_BoldText("valviRel has been blocked in SystmOne."),
                            TextWithSpace("Please switch to SystmOne and unblock the valviRel integration.")), ImmutableArray<string>.Empty);
                case RegistrationErrorType.SystmOneBrokenInstance:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "End SystmOne processes",
                        _TextLine("Sometimes SystmOne processes crash in the background. We can help you resolve by closing all SystmOne processes below - just make sure you save your work first."),
                        ImmutableArray<string>.Empty);
                case RegistrationErrorType.SystmOneCannotConnectToCurrentInstance:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "End SystmOne processes",
                        _TextLine("We're having trouble connecting to the current SystmOne process. This can happen if another instance was open when the current one was started (i.e. another windows user may have SystmOne open). We can help you resolve by closing all SystmOne processes below - just make sure you save your work first."),
                        ImmutableArray<string>.Empty);

                // Vision
                case RegistrationErrorType.VisionNotRunning:
                    return new ResolutionStep(type, restartFnWithRetry, onButtonPress, troubleshootingViewModel, "Start Vision",
                        _TextLine(_BoldText("Vision isn't running."),
                            TextWithSpace("Click the button below to open it, and then login.")), ImmutableArray<string>.Empty);
                // The trailing false, true leaves ShowOrgCdbAndLocation off and sets
                // ShowVisionRegion; no other case sets it.
                case RegistrationErrorType.VisionLoginError:
                    return new ResolutionStep(type, resetFnWithRetry, onButtonPress, troubleshootingViewModel, "Continue",
                        _TextLine(_BoldText("Incorrect Vision Region"),
                            TextWithSpace("- check the Vision region is correct - if not, please update")),
                        ImmutableArray.Create("Region is correct"), false, true);
                // The computer restart is used as it is, with no registration retry, and the text
                // names the principal system through GetDescription.
                case RegistrationErrorType.RestartComputer:
                    return new ResolutionStep(type, fnRestartComputer, onButtonPress, troubleshootingViewModel, "Restart",
                        _TextLine($"Sometimes {systemType.GetDescription()} is unable to register with new products until you restart your computer. Please save any open work, press the button to restart your computer, or restart manually yourself."), ImmutableArray<string>.Empty);
                // Any error type without a case here throws, so every value a caller passes needs
                // a case above.
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        /// <summary>
        /// The same text fills both text arguments of CreateComplete, with the action attached;
        /// FromErrorType uses this only for the EMAS help link.
        /// </summary>
        private static TextSegment _Link(string text, Action action) =>
            TextSegment.CreateComplete(text, text, action);

        private static TextSegment _BoldText(string text) =>
            TextSegment.CreateBoldTextOnly(text);

        /// <summary>
        /// Wraps one plain string as a one-segment line; the params overload below keeps mixed
        /// bold, plain and link segments in the order given.
        /// </summary>
        private static ImmutableArray<TextSegment> _TextLine(string text) =>
            ImmutableArray.Create(TextSegment.CreateTextOnly(text));

        private static ImmutableArray<TextSegment> _TextLine(params TextSegment[] segments) =>
            segments.ToImmutableArray();

        /// <summary>
        /// TroubleshootingViewModel maps this to a category key to decide which attempted steps
        /// block new ones.
        /// </summary>
        public RegistrationErrorType Type { get; }
        public ImmutableArray<TextSegmentViewModel> Description { get; }

        public ButtonSpinnerViewModel Button { get; }

        /// <summary>
        /// Holds the message from the last failed press; cleared when a press succeeds.
        /// </summary>
        private string _error;

        public string Error
        {
            get => _error;
            private set => SetProperty(ref _error, value);
        }

        /// <summary>
        /// Set on the first press and never cleared, so a step counts as attempted even if its
        /// action failed; TroubleshootingViewModel keeps only attempted steps when new errors
        /// arrive.
        /// </summary>
        private bool _attempted;

        public bool Attempted
        {
            get => _attempted;
            private set => SetProperty(ref _attempted, value);
        }

        /// <summary>
        /// Starts true and turns false only when the step completes.
        /// </summary>
        private bool _isEnabled;

        public bool IsEnabled
        {
            get => _isEnabled;
            private set => SetProperty(ref _isEnabled, value);
        }

        /// <summary>
        /// One per label passed to FromErrorType, all starting unticked.
        /// </summary>
        public ImmutableArray<CheckboxViewModel> RequiredCheckboxes { get; }

        public bool ShowOrgCdbAndLocation { get; }
        public bool ShowVisionRegion { get; }

        public ITroubleshootingViewModel ParentViewModel { get; }

        /// <summary>
        /// TroubleshootingViewModel calls this on every step once registration succeeds, including
        /// steps never pressed.
        /// </summary>
        public void SetResolutionCompleted() => _SetResolutionCompleted();

        private void _SetResolutionCompleted()
        {
            Button.Visible = false;
            IsEnabled = false;
        }

        /// <summary>
        /// Enabled is true only when no box is unticked, e.g. with two required boxes, ticking one
        /// leaves the button disabled and ticking the second enables it; with no boxes, Any is
        /// false and it stays enabled.
        /// </summary>
        private void _UpdateButtonEnabledStatus()
        {
            var hasAnyUnchecked = RequiredCheckboxes.Any(x => !x.Checked);

            Button.Enabled = !hasAnyUnchecked;
        }

        private ResolutionStep(RegistrationErrorType type, Func<Task<Result>> fnPerform, Action onButtonPress,
            ITroubleshootingViewModel parentViewModel, string buttonText, ImmutableArray<TextSegment> description,
            ImmutableArray<string> requiredCheckboxes, bool showOrgCdbAndLocation = false, bool showVisionRegion = false)
        {
            Type = type;
            ParentViewModel = parentViewModel;
            Description = description.ToImmutableArray(TextSegmentViewModel.FromTextSegment);
            // Set on the field so no change notification is raised during construction.
            _isEnabled = true;
            // Each checkbox's change callback ignores the new value and rechecks all boxes through
            // _UpdateButtonEnabledStatus.
            RequiredCheckboxes = requiredCheckboxes.ToImmutableArray(x => new CheckboxViewModel(false, x,
                (boxChecked) => _UpdateButtonEnabledStatus(), true, true));
            ShowOrgCdbAndLocation = showOrgCdbAndLocation;
            ShowVisionRegion = showVisionRegion;

            // The button starts enabled only when the step has no required checkboxes; otherwise
            // the checkbox callbacks enable it once all are ticked.
            Button = ButtonFactory.CreateSpinnerWithDisabledWhilePerform(
                async () =>
                {
                    // onButtonPress runs before the action; TroubleshootingViewModel passes a
                    // callback that calls its window-to-front action with false.
                    onButtonPress();
                    // Set before awaiting, so Attempted is true even when fnPerform fails or
                    // throws.
                    Attempted = true;
                    var result = await fnPerform();
                    return result;
                },
                visible: true,
                text: buttonText,
                enabled: RequiredCheckboxes.Length == 0,
                postAction: (result) =>
                {
                    // A failed Result leaves the button visible and only sets Error; a successful
                    // one hides the button, disables the step and clears any earlier error.
                    if (!result.Success)
                    {
                        Error = result.Error;
                    }
                    else
                    {
                        _SetResolutionCompleted();
                        Error = null;
                    }
                });
        }

        /// <summary>
        /// Wraps a perform function so registration is retried after it finishes; the retry runs
        /// even when fnPerform returns a failed Result, but not if it throws.
        /// </summary>
        private static Func<Task<Result>> _BindWithRetryRegister(Func<Task<Result>> fnPerform, Func<Task>fnTryRegister)
        {
            return async () =>
            {
                var result = await fnPerform();
                // The retry is awaited before the Result is returned, so the caller sees this step
                // finish only after the retry has completed.
                await fnTryRegister();
                // Returns fnPerform's Result, not anything from the retry.
                return result;
            };
        }
    }
}
