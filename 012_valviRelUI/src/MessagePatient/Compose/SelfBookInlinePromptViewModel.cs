/*
 * Decides whether the inline self-book prompt is visible while a patient message is composed.
 * Three streams are combined: message state, a manual-dismissal stream, and three feature flags
 * read from app settings. Each combined value is moved to the dispatcher and re-evaluated into
 * ShowExperiment. Closing the prompt adds one to a persisted dismissal count and pushes true into
 * the dismissal stream, which hides the prompt for this instance. The add-link command forwards to
 * the caller's action with the self-book trigger origin. Dispose releases the subject and the
 * subscription.
 */
using System;
using System.Reactive.Disposables;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Constants = valviRel.Shared.Constants;
using valviRel.ServiceLayer.Services;
using System.Reactive.Linq;
using System.Windows.Media;

namespace valviRel.UI.MessagePatient.Compose
{
    public class SelfBookInlinePromptViewModel : ViewModelBase, ISelfBookInlinePromptViewModel, IDisposable
    {
        private static readonly SelfBookTracker _selfBookTracker = DesktopAnalytics.Tracker.SelfBook();

        private readonly ILocalPersistence _localPersistence;
        private readonly ISystemCalls _systemCalls;
        private readonly IDisposable _disposable;

        public ImageSource CloseIcon { get; } =
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.GreyScale.Night);

        public ImageSource CloseIconHover { get; } =
            SvgIconsHelper.GetIcon("Line.Cross", BrushesHelper.Blue.Intensity100);

        /// <summary>
        /// Backing field for ShowExperiment, written only from the dispatcher-bound subscription.
        /// </summary>
        private bool _showExperiment;

        public SelfBookInlinePromptViewModel(
            IObservable<MessagePatientState> messagePatientState,
            IObservable<AppSettings> appSettings,
            IDesktopSchedulerProvider schedulerProvider,
            ILocalPersistence localPersistence,
            ISystemCalls systemCalls,
            Action<AnalyticPropertyValue.AppOrigin> fnOnSelfBookLinkAction)
        {
            _localPersistence = localPersistence;
            _systemCalls = systemCalls;

            // Carries manual dismissals into the combined stream and is released through
            // _disposable.
            var manuallyDismissedSubject = DisposeSafe.CreateSubject<bool>();
            ClosePrompt = new RelayCommand(() =>
            {
                // The count is read and written against the current time, so a stored 3 becomes 4.
                // The check in _ShouldShowTrySelfBook hides the prompt once this value reaches 10.
                var count = _localPersistence.GetContinueWithoutSelfBookCountWithExpiry(
                    _systemCalls.DateTimeOffsetNow);
                _localPersistence.SetContinueWithoutSelfBookCountWithExpiry(count + 1,
                    _systemCalls.DateTimeOffsetNow);
                manuallyDismissedSubject.SafeOnNext(true);
                _selfBookTracker.TrackInlinePromptClosed();
            });
            // The initial false lets CombineLatest emit before any close click. Without it, the
            // prompt could never be evaluated until the user had dismissed it.
            var manuallyDismissedObservable =
                manuallyDismissedSubject.SafeObservable().WithInitialValue(() => false);

            AddBookingLink =
                new RelayCommand(() => fnOnSelfBookLinkAction(AnalyticPropertyValue.AppOrigin.SelfBookTrigger));

            // CombineLatest emits only after all three sources have produced a value, and then
            // again on every new value from any of them.
            var combineLatestMessagePatientState = messagePatientState
                .CombineLatest(
                    manuallyDismissedObservable,
                    appSettings.Select(settings => (
                        settings.IsFeatureEnabled(Constants.FeatureName.SelfBookRequest),
                        settings.IsFeatureEnabled(Constants.FeatureName.SelfBookRequestTriggerWord),
                        settings.IsFeatureEnabled(Constants.FeatureName.ScheduleSelfBookRequestAfterWorkingHours))
                    ).DistinctUntilChangedSafe(),
                    (item, manuallyDismissed, features) =>
                        new
                        {
                            State = item,
                            ManuallyDismissed = manuallyDismissed,
                            HasSelfBookFeatureFlag = features.Item1,
                            HasTriggerWordExperiment = features.Item2,
                            HasScheduleSelfBookNextWorkingHourFeature = features.Item3
                        })
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(x =>
                    {
                        ShowExperiment = _ShouldShowTrySelfBook(
                            x.HasSelfBookFeatureFlag,
                            x.HasTriggerWordExperiment,
                            x.HasScheduleSelfBookNextWorkingHourFeature,
                            x.ManuallyDismissed,
                            x.State);
                    }
                );

            _disposable = new CompositeDisposable(manuallyDismissedSubject, combineLatestMessagePatientState);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        public bool ShowExperiment
        {
            get => _showExperiment;
            private set => SetProperty(ref _showExperiment, value);
        }

        public ICommand ClosePrompt { get; }

        public ICommand AddBookingLink { get; }

        /// <summary>
        /// Every condition must hold, checked left to right with short-circuiting, so persistence
        /// is not read when the feature flag is off or the prompt was dismissed. For example, with
        /// all flags on, no dismissal, a count of 9, a trigger word present and an eligible
        /// message, the result is true. A count of 10 makes it false.
        /// </summary>
        private bool _ShouldShowTrySelfBook(
            bool isSelfBookButtonEnabled,
            bool hasTriggerWordExperimentFeatureFlag,
            bool hasScheduleSelfBookNextWorkingHourFeature,
            bool hasBeenManuallyDismissed,
            MessagePatientState state)
        {
            return isSelfBookButtonEnabled &&
                   !hasBeenManuallyDismissed &&
                   _localPersistence.GetContinueWithoutSelfBookCountWithExpiry(
                       _systemCalls.DateTimeOffsetNow) < 10 &&
                   hasTriggerWordExperimentFeatureFlag &&
                   state.MessagesState.MessageHasSelfBookTriggerWord &&
                   SelfBookEligibility.MessageIsEligibleForSelfBook(state, hasScheduleSelfBookNextWorkingHourFeature)
                       .Success;
        }
    }
}
