/*
 * Shows a short, rolling list of status messages for the updater's background routine. Starting
 * the routine seeds a first message. It then subscribes to the updater service's progress stream,
 * turning each report into a display model, and runs a half-second timer that animates trailing
 * dots on the newest message. Both streams are observed on the dispatcher scheduler before they
 * touch `_progress`. A message of the same type as the last one replaces it, and a new type is
 * appended, with at most 25 entries kept. Disposal cancels the routine and ends both
 * subscriptions, but only if the routine was started.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using valviRel.Updater.Services;
using valviRel.UI;
using Valvirel.Library.Extensions;

namespace valviRel.Updater
{
  public class BackgroundRoutineViewModel : ViewModelBase, IDisposable
  {
    /// <summary>
    /// Cap on kept entries; appending past it drops the oldest through `_TakeFinalCount`.
    /// </summary>
    private const int _progressItemlimit = 25;
    /// <summary>
    /// Deferred start-up work whose value is the teardown disposable, so `Dispose` can reach the
    /// subscriptions made by `BeginRoutine`.
    /// </summary>
    private readonly Lazy<IDisposable> _beginOnce;
    private readonly ObservableCollection<ProgressModel> _progress = new ObservableCollection<ProgressModel>();

    public BackgroundRoutineViewModel(IDesktopSchedulerProvider schedulerProvider, IUpdaterService updaterService, bool forceRunInitial)
    {
      // The routine polls this through the `fnIsCancelled` lambda rather than receiving a token,
      // and the teardown cancels it.
      var tokenSource = new CancellationTokenSource();
      _beginOnce = LazyHelper.Create(
        () =>
        {
          // Seeded before subscribing, so the list has text (and dots to animate) before the first
          // report arrives.
          _UpdateProgress(_CreateProgressModel(ProgressType.GatheringInfo, progress: "Beginning update checking process"));

          var subRoutine = updaterService
            .PerformBackgroundRoutine(fnIsCancelled: () => tokenSource.IsCancellationRequested, runChainInitial: forceRunInitial)
            .ObserveOn(schedulerProvider.Dispatcher)
            .Subscribe(_UpdateProgress);

          // The always-true condition keeps the timer ticking until the teardown disposes it; each
          // tick moves to the dispatcher and adds a dot to the last entry.
          var subDots =
            schedulerProvider.ThreadPool.GenerateAtIntervalFixed(TimeSpan.FromSeconds(0.5), _True<long>, _ => Unit.Instance)
            .ObserveOn(schedulerProvider.Dispatcher)
            .Subscribe(c => _LastProgressAddDots());

          return
            Disposable.Create(() =>
            {
              // Cancellation is requested before the subscriptions are dropped, so the running
              // routine can see it through `fnIsCancelled`.
              tokenSource.CancelAndDispose();
              subRoutine.Dispose();
              subDots.Dispose();
            });
        },
        true);
    }

    /// <summary>
    /// Continue-condition for the dot timer that accepts every tick.
    /// </summary>
    [DebuggerStepThrough]
    private static bool _True<T>(T ignore) => true;

    public System.Collections.Generic.IEnumerable<ProgressModel> Progress => _progress;

    /// <summary>
    /// Goes through the lazy value, so repeated calls do not start a second routine or timer.
    /// </summary>
    public void BeginRoutine() => _beginOnce.Evaluate();

    /// <summary>
    /// If the routine never began, there is nothing to tear down.
    /// </summary>
    public void Dispose() => _beginOnce.IfCreatedDo(x => x.Dispose());

    private void _UpdateProgress(BackgroundRoutineProgress progress)
    {
      _UpdateProgress(_GetDescription(progress));
    }

    /// <summary>
    /// Merge rule example: with [GatheringInfo, UpToDate], a new UpToDate replaces the last entry
    /// and a RemoveInstallers entry is appended; with 25 entries, appending drops the first.
    /// </summary>
    private void _UpdateProgress(ProgressModel progress)
    {
      if (progress == null)
      {
        return;
      }

      var lastProgress = _progress.LastOrDefault();
      if (lastProgress != null && lastProgress.Type == progress.Type)
      {
        var lastIndex = _progress.Count - 1;
        _progress[lastIndex] = progress;
        return;
      }

      // The list is rebuilt with `Clear` and `Add` calls rather than by removing the oldest entry
      // in place.
      var replacementItems = _TakeFinalCount(_progress.Concat(new[] { progress }), count: _progressItemlimit).ToArray();
      _progress.Clear();

      foreach (var replacementItem in replacementItems)
      {
        _progress.Add(replacementItem);
      }
    }

    /// <summary>
    /// Keeps the last `count` items by removing from the front; for example, 26 items with `count`
    /// 25 lose index 0 once, and a `count` of zero or less yields nothing.
    /// </summary>
    private static System.Collections.Generic.IEnumerable<T> _TakeFinalCount<T>(System.Collections.Generic.IEnumerable<T> items, int count)
    {
      if (count <= 0)
      {
        return Enumerable.Empty<T>();
      }

      var itemsList = items.ToList();
      while (itemsList.Count > count)
      {
        itemsList.RemoveAt(index: 0);
      }
      return itemsList;
    }

    private void _LastProgressAddDots()
    {
      var progressStack = _progress;
      var currentProgress = progressStack.LastOrDefault();

      // Download entries are left alone so their percentage text never gains dots.
      var isDownloadProgress = currentProgress?.Type == ProgressType.DownloadProgress;
      if (currentProgress == null || isDownloadProgress)
      {
        return;
      }

      const int dotLimit = 3;

      var replacement = _AppendDotToLimit(currentProgress, dotLimit);
      // The last slot is replaced with a new model rather than mutated.
      progressStack[progressStack.Count - 1] = replacement;
    }

    /// <summary>
    /// Dots cycle: "Waiting" becomes "Waiting.", then "Waiting..", then "Waiting...", and at three
    /// trailing dots all of them are stripped back to "Waiting". This counts any trailing dots
    /// already in the original text.
    /// </summary>
    private static ProgressModel _AppendDotToLimit(ProgressModel model, int dotLimit)
    {
      if (model == null)
      {
        return null;
      }

      var progress = model.Progress;
      var dotCount = progress.Reverse().TakeWhile(c => c == '.').Count();
      var dottedProgress = dotCount >= dotLimit
        ? progress.Substring(startIndex: 0, length: progress.Length - dotCount)
        : progress + ".";

      return _CreateProgressModel(model.Type, dottedProgress);
    }

    /// <summary>
    /// `status` reflects `DidPerformVersionAction`, and any error text is appended after a dash. A
    /// null action, `NonePossible` and `UpToDate` all map to the same waiting message.
    /// </summary>
    private static ProgressModel _GetDescription(BackgroundRoutineProgress progress)
    {
      var status = progress.DidPerformVersionAction ? "Complete" : "Failed";
      var description = progress.ActionError.IsNullOrEmpty() ? status : $"{status} - {progress.ActionError}";

      switch (progress.VersionAction)
      {
        case null:
        case VersionStateAction.NonePossible:
        case VersionStateAction.UpToDate:
          return _CreateProgressModel(ProgressType.UpToDate, "Valvirel Desktop up to date. Waiting");
        case VersionStateAction.DeleteDirectories:
          return _CreateProgressModel(ProgressType.RemoveInstallers, $"Removing installers: {description}");
        case VersionStateAction.DownloadLatestInstaller:
          var downloadProgress = progress.DownloadProgress;
          // With a value, a percentage is shown rounded by F0 (42.7 gives "43"); without one, the
          // download configuration status is shown instead.
          return downloadProgress.HasValue
            ? _CreateProgressModel(ProgressType.DownloadProgress, $"Downloading Valvirel Desktop ({downloadProgress:F0})%")
            : _CreateProgressModel(ProgressType.DownloadConfiguration, $"Download Valvirel Desktop: {description}");
        case VersionStateAction.RunInstallerFirstTime:
          return _CreateProgressModel(ProgressType.InstallingChain, $"Installing Valvirel Desktop: {description}");
        case VersionStateAction.RunInstallerUpdate:
          return _CreateProgressModel(ProgressType.UpdatingChain, $"Updating Valvirel Desktop: {description}");
        // Any other action value throws.
        default:
          throw new ArgumentOutOfRangeException("actionType", progress.VersionAction, null);
      }
    }

    private static ProgressModel _CreateProgressModel(ProgressType type, string progress) =>
      new ProgressModel(type, progress);
  }
}
