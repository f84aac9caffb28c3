/*
 * Drives one install step's screen from an observable of install progress. StartInstall or
 * RetryCommand subscribes to the observable produced by the supplied function and moves each
 * update onto the dispatcher. Each update's type is mapped onto display text, progress, estimate
 * and error properties. Completion or final failure calls the onNext callback, which
 * SkipStepCommand also invokes. Only one subscription is live at a time, and Dispose ends it.
 */
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using valviRel.Updater.Services;
using valviRel.UI;
using Valvirel.Library.Extensions;

namespace valviRel.Updater.FirstInstall
{
    public class InstallViewModel : ViewModelBase, IDisposable
    {
        private readonly IDesktopSchedulerProvider _desktopSchedulerProvider;
        private readonly string _context;
        /// <summary>
        /// Invoked again on every attempt, so each retry asks for a new install observable.
        /// </summary>
        private readonly Func<IObservable<InstallProgress>> _fnPerformInstall;
        private readonly Action _onNext;
        /// <summary>
        /// Combined with the error state to decide ShowSkipStep; when false, ShowSkipStep stays
        /// false even in error.
        /// </summary>
        private readonly bool _showSkipOnError;
        private string _displayText;
        private string _progressText;
        private string _estimatedText;
        private bool _progressIsIndeterminate;
        private double _progress;
        private string _errorText;
        private bool _inErrorState;
        private bool _showSkipStep;

        /// <summary>
        /// Subscription of the current attempt; it is replaced on retry and released in Dispose.
        /// </summary>
        private IDisposable _currentInstallSubscription;

        public InstallViewModel(
            IDesktopSchedulerProvider desktopSchedulerProvider,
            string context, 
            bool showSkipOnError,
            Func<IObservable<InstallProgress>> fnPerformInstall, 
            Action onNext)
        {
            _desktopSchedulerProvider = desktopSchedulerProvider;
            _context = context;
            _showSkipOnError = showSkipOnError;
            _fnPerformInstall = fnPerformInstall;
            _onNext = onNext;
            // Until the first update arrives, the header shows the bare context text.
            _displayText = context;
            _inErrorState = false;

            RetryCommand = new RelayCommand(_AttemptInstall);
            // Skipping calls the same onNext callback that a completed install calls.
            SkipStepCommand = new RelayCommand(onNext);
        }

        public string DisplayText
        {
            get => _displayText;
            private set => SetProperty(ref _displayText, value);
        }

        public void StartInstall() => _AttemptInstall();

        public ICommand RetryCommand { get; }
        public ICommand SkipStepCommand { get; }

        public bool InErrorState
        {
            get => _inErrorState;
            private set => SetProperty(ref _inErrorState, value);
        }

        public string ProgressText
        {
            get => _progressText;
            private set => SetProperty(ref _progressText, value);
        }

        public string EstimatedText
        {
            get => _estimatedText;
            private set => SetProperty(ref _estimatedText, value);
        }

        public bool ProgressIsIndeterminate
        {
            get => _progressIsIndeterminate;
            private set => SetProperty(ref _progressIsIndeterminate, value);
        }

        public double Progress
        {
            get => _progress;
            private set => SetProperty(ref _progress, value);
        }

        public string ErrorText
        {
            get => _errorText;
            private set => SetProperty(ref _errorText, value);
        }

        /// <summary>
        /// true if the current step may be skipped (<see cref="SkipStepCommand"/> can be executed) if <see cref="InErrorState"/> is true.
        /// </summary>
        public bool ShowSkipStep
        {
            get => _showSkipStep;
            private set => SetProperty(ref _showSkipStep, value);
        }
        
        public void Dispose()
        {
            _currentInstallSubscription?.Dispose();
        }

        /// <summary>
        /// The error flag is cleared first so the view leaves its error display as the attempt
        /// restarts. The earlier subscription is disposed before the new one is made, so late
        /// updates from a previous attempt cannot overwrite the new attempt's state. ObserveOn
        /// moves every callback onto the dispatcher because the handlers set bound properties.
        /// </summary>
        private void _AttemptInstall()
        {
            InErrorState = false;

            _currentInstallSubscription?.Dispose();
            _currentInstallSubscription = _fnPerformInstall()
                .ObserveOn(_desktopSchedulerProvider.Dispatcher)
                .Subscribe(_OnNextInstallState);
        }

        /// <summary>
        /// Each update type maps to a whole-screen state through _SetProperties, which resets every
        /// field it is not given. Complete and FailedInstallComplete hand control to onNext, and an
        /// unlisted type throws.
        /// </summary>
        private void _OnNextInstallState(InstallProgress installState)
        {
            switch (installState.Type)
            {
                case InstallProgressType.Begin:
                    _SetProperties("Download", progressText: "Preparing download...");
                    break;
                case InstallProgressType.Downloading:
                    // This resets progress to 0 and clears the estimate and progress text. A
                    // download update missing a percentage or estimate therefore shows those as
                    // empty rather than keeping older values.
                    _SetProperties("Download");

                    var download = installState.DownloadProgress;
                    if (download == null) break;

                    // A NaN percentage is skipped, so the bar and text keep their reset values.
                    if (download.ProgressPercent != null && download.ProgressPercent.IsNaN() == false)
                    {
                        Progress = download.ProgressPercent.Value;

                        // For example, 42.6 gives "43% complete", 7.4 gives "7% complete" and 100
                        // gives "100% complete".
                        ProgressText = Progress >= 10
                            ? $"{Progress:00}% complete"
                            : $"{Progress:0}% complete";
                    }

                    if (download.EstimatedRemaining != null)
                    {
                        var estimate = _ConvertTimeSpanToDisplay(download.EstimatedRemaining.Value);
                        EstimatedText = $"Estimated time remaining: {estimate}";
                    }

                    break;
                case InstallProgressType.FailedDownload:
                    // Download failures show a fixed progress line alongside the error from the
                    // update; the install failure below passes no progress line.
                    _SetPropertiesError(installState, "Download", "Download failed");
                    break;
                case InstallProgressType.Installing:
                    _SetProperties("Install", progressIsIndeterminate: true, progressText: "Installing...");
                    break;
                case InstallProgressType.FailedInstallRetry:
                    _SetPropertiesError(installState, "Install");
                    break;
                case InstallProgressType.Complete:
                case InstallProgressType.FailedInstallComplete:
                    _onNext();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// The error state also turns on ShowSkipStep when the step was created with
        /// showSkipOnError.
        /// </summary>
        private void _SetPropertiesError(InstallProgress installState, string displayAppend, string errorContext = null)
        {
            _SetProperties(displayAppend,
                progressText: errorContext, errorText: installState.Error, inErrorState: true);
        }

        /// <summary>
        /// Every optional argument has a reset default, so each call describes the full screen
        /// state rather than a change to it. DisplayText becomes "context: Download" in form, or
        /// just the context when the suffix is null or empty.
        /// </summary>
        private void _SetProperties(string displayAppend,
            bool progressIsIndeterminate = false, double progress = 0, string estimatedText = null, 
            string progressText = null, string errorText = null, bool inErrorState = false)
        {
            DisplayText = displayAppend.IsNullOrEmpty() ? _context : $"{_context}: {displayAppend}";

            ProgressIsIndeterminate = progressIsIndeterminate;

            Progress = progress;
            EstimatedText = estimatedText;
            ProgressText = progressText;
            ErrorText = errorText;

            InErrorState = inErrorState;
            ShowSkipStep = inErrorState && _showSkipOnError;
        }

        /// <summary>
        /// The result is whole minutes plus the seconds component, with hours folded into minutes.
        /// So 125 seconds gives "2m 5s", 120 seconds gives "2m", and 1 hour 5 minutes 3 seconds
        /// gives "65m 3s". Below a minute, fractional seconds are dropped: 45 seconds gives "45s"
        /// and 0.8 seconds gives "0s".
        /// </summary>
        private static string _ConvertTimeSpanToDisplay(TimeSpan timeRemaining)
        {
            if (timeRemaining.TotalMinutes >= 1)
            {
                var totalMinutes = (int)timeRemaining.TotalMinutes;

                return timeRemaining.Seconds == 0
                    ? $"{totalMinutes}m"
                    : $"{totalMinutes}m {timeRemaining.Seconds}s";
            }

            return $"{timeRemaining.Seconds}s";
        }
    }
}
