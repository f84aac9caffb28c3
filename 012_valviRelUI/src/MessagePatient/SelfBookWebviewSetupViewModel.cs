/*
 * Drives a three-step self-book setup dialog hosted in a webview: choose slot type, setup example,
 * finish and close. The page URL is built from two configuration flags and a PR number. Messages
 * posted by the page go through a subject onto the thread pool, where they are deserialised into
 * the latest _response and update the Next button text. Back and Next wait for the step manager to
 * finish starting, then move a step. Reaching the final step, or any close, goes through
 * _CloseModal, which logs, records analytics and hands the response to the caller's callback.
 * Dispose releases the webview model, the message subscription and the subject together.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using static Valvirel.PatientMessaging.PublicDto.PatientSelfBookRequest;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.UI.Shared;
using valviRel.UI.WebViews;
using Serilog;

namespace valviRel.UI.MessagePatient
{
    public class SelfBookWebviewSetupViewModel : ViewModelBase, ISelfBookWebviewSetupViewModel, IDisposable
    {
        private static readonly SelfBookTracker _tracker = DesktopAnalytics.Tracker.SelfBook();
        private readonly IDisposable _disposable;
        private readonly AnalyticPropertyValue.AppOrigin _appOrigin;
        private readonly Task _startTask;
        private readonly Action<SelfBookSetupCloseResponse> _onCloseCallback;
        private readonly ISelfBookMessageDeserialiser _messageDeserialiser;

        private bool _isBackButtonVisible;
        /// <summary>
        /// Starts with no success, type or slot, so closing before the page sends any configuration
        /// reports a failure with null type and slot.
        /// </summary>
        private SelfBookSetupCloseResponse _response = new SelfBookSetupCloseResponse(false, null, null, null);
        private SelfBookSetupStep _currentStep;
        /// <summary>
        /// Matches the text _UpdateNextButtonText picks for any type other than NoLinkRequired.
        /// </summary>
        private string _nextButtonText = "Add Booking link";
        private readonly StepManager<SelfBookSetupStep> _stepManager;
        /// <summary>
        /// Decouples the webview's message callback from message handling, which runs later on the
        /// thread pool.
        /// </summary>
        private readonly DisposeSafeSubject<string> _webToSelfBookMessageSubject = DisposeSafe.CreateSubject<string>();

        public SelfBookWebviewSetupViewModel(
            IServiceProvider serviceProvider,
            Action<SelfBookSetupCloseResponse> onCloseCallback,
            Action<Action<string>> openSelfBookHavingProblemsPage,
            AnalyticPropertyValue.AppOrigin appOrigin)
        {
            _onCloseCallback = onCloseCallback;

            _appOrigin = appOrigin;

            _stepManager = new StepManager<SelfBookSetupStep>();
            _messageDeserialiser = new SelfBookMessageDeserialiser();

            // Feature switches for the page URL; the list may be empty, hold one flag or hold
            // both.
            var params1 = new List<string>();

            if (serviceProvider.SelfBookConfigurationService.IsSpecificClinicianEnabled())
            {
                params1.Add("showChooseClinician");
            }

            if (serviceProvider.SelfBookConfigurationService.IsCrossOrgBookingEnabled())
            {
                params1.Add("showCrossOrg");
            }

            // Missing settings give a null PR number, which is passed on to the URL builder as is.
            var prNumber = serviceProvider.SettingsService.GetAppSettings()?.ValvirelPrNumber;

            var webReceivedMessageHandler =
                _webToSelfBookMessageSubject.SafeObservable().ObserveOn(serviceProvider.DesktopSchedulerProvider.ThreadPool)
                    .Subscribe(OnReceivedMessageFromWebview);

            var selfBookWebviewUrl = serviceProvider.ChainWebAppService.GetSelfBookSetupUrl(params1.ToImmutableList(), prNumber);

            WebviewViewModel = new SelfBookWebviewViewModel(
                serviceProvider.CookieStore,
                serviceProvider.WebView2InstallationVersionSupport,
                serviceProvider.ApiConstants,
                new FixedUrlProvider(new Uri(selfBookWebviewUrl)),
                () => _CloseModal("Closed by webview", false),
                serviceProvider.DesktopSchedulerProvider,
                serviceProvider.PatientWorkflowWindowTracker,
                serviceProvider.SystemCalls,
                serviceProvider.SettingsService,
                serviceProvider.WebView2StartupArgsProvider,
                jsMethodFilter: null,
                onReceivedMessage: message =>
                {
                    _webToSelfBookMessageSubject.SafeOnNext(message);
                });

            // CurrentStep is read when the command runs, so the reason names the step the dialog
            // is on at that moment.
            CloseCommand = new RelayCommand(() => _CloseModal($"Close button on step {CurrentStep}", false));
            BackCommand = new AsyncRelayCommand(() => _OnUserPressMove(false));
            // At first, Next moves only after the page has reported a successful validation (see
            // _onUserPressAddLink). The first step's OnNext later replaces this command.
            NextCommand = new AsyncRelayCommand(_onUserPressAddLink);
            OpenSelfBookHavingProblemsPageCommand = new RelayCommand(() =>
            {
                openSelfBookHavingProblemsPage(uri =>
                {
                    PerformSafe.ActionNoLog(() => _tracker.TrackClickBookingResource(_appOrigin, AnalyticsPageOrigin,
                        _response.AppointmentType, uri));
                });
            });

            // The steps run in the order they are added: ChooseSlotType, then SetupExample, then
            // FinishAndClose.
            _stepManager
                .AddStep(_GetStepConfiguration)
                .AddStep(_GetStepSetupExample)
                .AddStep(_GetStepFinishAndClose);
            // The continuation only logs faults and completes normally, so awaiting _startTask in
            // _OnUserPressMove does not rethrow a failed start.
            _startTask = _stepManager
                .Start()
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Log.Error(t.Exception, "_stepManager.Start faulted");
                    }
                });

            // Read right after Start is called, without waiting for it to finish.
            CurrentStep = _stepManager.CurrentStep;

            // Grouped so that one Dispose call releases the webview model, the message
            // subscription and the subject.
            _disposable = WebviewViewModel
                .Combine(webReceivedMessageHandler)
                .Combine(_webToSelfBookMessageSubject);
        }

        /// <summary>
        /// Page name for analytics. The FinishAndClose step, or any other step not listed, maps to
        /// "Unknown".
        /// </summary>
        private string AnalyticsPageOrigin
        {
            get
            {
                return CurrentStep switch
                {
                    SelfBookSetupStep.ChooseSlotType => "BookingSlotConfigure",
                    SelfBookSetupStep.SetupExample => "BookingSlotSetupExample",
                    _ => "Unknown"
                };
            }
        }

        public IWebviewViewModel WebviewViewModel { get; }

        public SelfBookSetupStep CurrentStep
        {
            get => _currentStep;
            private set => SetProperty(ref _currentStep, value);
        }

        public string NextButtonText
        {
            get => _nextButtonText;
            private set => SetProperty(ref _nextButtonText, value);
        }

        public bool IsBackButtonVisible
        {
            get => _isBackButtonVisible;
            private set => SetProperty(ref _isBackButtonVisible, value);
        }

        public ICommand CloseCommand { get; }

        public ICommand NextCommand { get; private set; }

        public ICommand BackCommand { get; }

        public ICommand OpenSelfBookHavingProblemsPageCommand { get; }

        /// <summary>
        /// Messages that fail to deserialise, or that carry no configuration change, leave
        /// _response untouched. Otherwise the whole response is replaced: a page report of
        /// validation true with type NoLinkRequired gives a succeeded response and the Next text
        /// "Save and next".
        /// </summary>
        public void OnReceivedMessageFromWebview(string message)
        {
            var deserialiseResult = _messageDeserialiser.Deserialise(message);

            if (!deserialiseResult.Success || deserialiseResult.Result.MutateSelfBookConfiguration == null)
            {
                return;
            }

            var apptConfig = deserialiseResult.Result.MutateSelfBookConfiguration;
            _response = new SelfBookSetupCloseResponse(
                apptConfig.ValidationSuccess,
                apptConfig.AppointmentType,
                apptConfig.SlotType,
                false);
            _UpdateNextButtonText();
        }

        private void _GetStepConfiguration(StepManager<SelfBookSetupStep>.IStepBuilder stepBuilder)
        {
            stepBuilder
                .WithIdentifier(SelfBookSetupStep.ChooseSlotType)
                .AfterEnter(_ => { IsBackButtonVisible = _stepManager.PreviousStep != SelfBookSetupStep.Start; })
                .OnNext(_ =>
                {
                    // Runs when moving forward from this step, and returning true allows the move.
                    // From then on, Next moves without checking _response.Succeed.
                    NextCommand = new AsyncRelayCommand(() => _OnUserPressMove(true));
                    return true;
                });
        }

        private void _GetStepSetupExample(StepManager<SelfBookSetupStep>.IStepBuilder stepBuilder)
        {
            stepBuilder
                .WithIdentifier(SelfBookSetupStep.SetupExample)
                .AfterEnter(async c =>
                {
                    // The example step stays on screen only for NoLinkRequired. Any other type
                    // moves straight on to FinishAndClose, which closes the dialog.
                    if (_response.AppointmentType == SelfBookRequestType.NoLinkRequired)
                    {
                        IsBackButtonVisible = _stepManager.PreviousStep != SelfBookSetupStep.Start;
                    }
                    else
                    {
                        await _OnUserPressMove(true);
                    }
                });
        }

        private void _GetStepFinishAndClose(StepManager<SelfBookSetupStep>.IStepBuilder stepBuilder)
        {
            stepBuilder
                .WithIdentifier(SelfBookSetupStep.FinishAndClose)
                .AfterEnter(c => { _CloseModal("Last next button", true); });
        }

        private void _UpdateNextButtonText()
        {
            // if self-booking not required, button text should be "Save and next", else "Add Booking link"
            NextButtonText = _response.AppointmentType == SelfBookRequestType.NoLinkRequired
                ? "Save and next"
                : "Add Booking link";
        }

        private async Task _onUserPressAddLink()
        {
            // Presses are ignored until the latest page message has reported a successful
            // validation.
            if (_response.Succeed)
            {
                await _OnUserPressMove(true);
            }
        }

        private async Task _OnUserPressMove(bool isNext)
        {
            // Ensures the steps are registered and started before any move is attempted.
            await _startTask;
            // The previous step and a timer are captured for the analytics event sent after the
            // move.
            var previousStep = _currentStep;
            var durationTracker = Stopwatch.StartNew();
            await (isNext ? _stepManager.TryMoveNext() : _stepManager.TryMoveBack());
            // If the manager does not move, CurrentStep stays the same and analytics records the
            // same step as both previous and current.
            CurrentStep = _stepManager.CurrentStep;
            _tracker.TrackSetupPopupUserTriedToMoveStep(isNext ? "next" : "back",
                previousStep,
                CurrentStep,
                _response.AppointmentType,
                durationTracker.Elapsed);
        }

        private void _CloseModal(string reason, bool submit)
        {
            // The submit flag replaces the page's validation result, so a webview or close-button
            // close reports failure even after a valid configuration.
            _response = new SelfBookSetupCloseResponse(
                submit,
                _response.AppointmentType,
                _response.ChosenSlotType,
                false);
            Log.Information("Modal closed for '{reason}' with success {success}", reason, _response.Succeed);
            _tracker.TrackSetupPopupClosed(
                _response.Succeed,
                _stepManager.CurrentStep,
                _response.AppointmentType,
                reason);
            
            // A successful close records the added link; any other close records the page that was
            // open when the dialog was closed.
            if (_response.Succeed)
            {
                _tracker.TrackAddBookingLink(_appOrigin, _response.AppointmentType, _response.ChosenSlotType);
            }
            else
            {
                _tracker.TrackClosedModal(_appOrigin, AnalyticsPageOrigin, _response.AppointmentType,
                    _response.ChosenSlotType);
            }

            // The caller receives the final response after all logging and tracking are done.
            _onCloseCallback(_response);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
