/*
 * Turns screen lock status and time since last input into inactivity and is-active observables.
 * One signal loops _WaitForInactivity; the other samples idle time every minute.
 */
namespace valviRel.ServiceLayer.Services;

using global::System.Reactive.Linq;
using Interfaces;
using Valvirel.Library.Extensions;

public class UserActivityService : IUserActivityService {
    private readonly ISchedulerProvider _schedulerProvider;
    private readonly IUserActivityDectector _userActivityDetector;
    private readonly ISystemCalls _systemCalls;

    private readonly TimeSpan _tsConsiderInactiveAfter = TimeSpan.FromMinutes(10);
    private readonly TimeSpan _tsMinPollPeriod = TimeSpan.FromMinutes(1);

    public UserActivityService(ISchedulerProvider schedulerProvider, IUserActivityDectector userActivityDetector, ISystemCalls systemCalls) {
        _schedulerProvider = schedulerProvider;
        _userActivityDetector = userActivityDetector;
        _systemCalls = systemCalls;
    }

    /// <summary>
    /// Fires when locked or after a completed inactivity wait. After the first completed wait,
    /// every later lock emission fires too.
    /// </summary>
    public IObservable<Unit> GetObservableUserInactive() {
        var obsLockStatus = _userActivityDetector.GetObservableScreenLockStatus();

        //Start immediately and poll no more frequently than every tsMinPollPeriod
        var obsInactivity = ObservableHelpers.PerformTaskWorkOnLoopWithDelay(_schedulerProvider.ThreadPool, token => _WaitForInactivity(token, _tsConsiderInactiveAfter), _tsMinPollPeriod)
            .Select(_ => true).StartWith(false);

        //The trigger can be where either activity or inactivity has changed in the last poll period or the lock status has changed
        return obsLockStatus.ObserveOn(_schedulerProvider.ThreadPool).CombineLatest(obsInactivity, Tuple.Create)
            .Where(tup => tup.Item1 == ScreenLockStatus.Locked || tup.Item2)
            .ToObsUnit();
    }

    /// <summary>
    /// True only while unlocked with input in the last ten minutes, checked at once and then every
    /// minute.
    /// </summary>
    public IObservable<bool> GetObservableUserIsActiveStatus(bool withInitialValue) {
        var obsLockStatus = _userActivityDetector.GetObservableScreenLockStatus();

        //Poll no more frequently than every tsMinPollPeriod
        var obsInactivity =
            Observable.Interval(_tsMinPollPeriod, _schedulerProvider.ThreadPool)
                .StartWith(0L)
                .Select(_ => _SpanSinceUserActivitySafe() < _tsConsiderInactiveAfter)
                .DistinctUntilChangedSafe();

        //The trigger can be where either activity or inactivity has changed in the last poll period or the lock status has changed
        var obsLockStatusChanges =
            obsLockStatus.CombineLatest(obsInactivity, (a, b) => new { lockStatus = a, userHasInputInPeriod = b })
                .Select(
                    x => x.lockStatus == ScreenLockStatus.Unlocked && x.userHasInputInPeriod
                )
                .DistinctUntilChangedSafe();

        return withInitialValue ? obsLockStatusChanges : obsLockStatusChanges.Skip(1);
    }

    private async Task<Unit> _WaitForInactivity(CancellationToken token, TimeSpan tsConsiderInactiveAfter) {
        while (!token.IsCancellationRequested) {
            var tsInactiveSoFar = _SpanSinceUserActivitySafe();
            // For example, 4 minutes idle gives a 6-minute wait; if the user types 4 minutes into
            // it, the recheck sees 2 minutes idle and waits 8 more.
            var poll = tsConsiderInactiveAfter - tsInactiveSoFar;
            if (poll <= TimeSpan.Zero)
                return Unit.Instance;
            await _systemCalls.TaskDelaySafe(poll.Min(tsConsiderInactiveAfter), token);
        }
        return Unit.Instance;
    }

    /// <summary>
    /// On failure it logs and returns zero, so the user counts as just active.
    /// </summary>
    private TimeSpan _SpanSinceUserActivitySafe() {
        return PerformSafe.PerformWithDefault(_userActivityDetector.GetLastUserInputTime, TimeSpan.Zero, "Could not get user last input time", Serilog.Events.LogEventLevel.Error);
    }
}
