/*
 * Tracks whether a patient workflow is in use from two inputs: which context keys have a visible
 * window, and whether the mouse is over the toolbar, each held as a latest value with a timestamp.
 * The update methods fold new events into these values, GetObservableIsPatientWorkflowActive
 * signals when either changes, and IsPatientWorkflowActive reads both to decide, keeping the
 * workflow active for a minute after the last activity.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider;
using valviRel.UI;

namespace valviRel.Host.Services
{
    public class PatientWorkflowWindowTracker : IPatientWorkflowWindowTracker, IPatientWorkflowActiveService, IDisposable
    {
        private readonly ISystemCalls _systemCalls;
        private readonly LatestValueObservable<(DateTime TimeLockExpiredAt, bool IsMouseOverToolbar)> _latestIsMouseOverToolbar;

        /// <summary>
        /// The comparer treats two states as equal when the change guid and key set match, ignoring
        /// the timestamp.
        /// </summary>
        private readonly LatestValueObservable<(
            Guid VisibilityChangeGuid,
            ImmutableHashSet<Guid> VisibilityKeysSet,
            DateTime? MaybeLastUpdateTime
            )> _latestWindowsVisible = LatestValueObservable.Create(
                (VisibilityChangeGuid: Guid.NewGuid(), VisibilityKeysSet: ImmutableHashSet<Guid>.Empty, MaybeLastUpdateTime: (DateTime?)null),
                ((Guid VisibilityChangeGuid, ImmutableHashSet<Guid> VisibilityKeysSet, DateTime? MaybeLastUpdateTime)
                    x, (Guid VisibilityChangeGuid, ImmutableHashSet<Guid> VisibilityKeysSet,
                    DateTime? MaybeLastUpdateTime) y) => x.VisibilityChangeGuid == y.VisibilityChangeGuid
                                                      && x.VisibilityKeysSet.SetEquals(y.VisibilityKeysSet));

        public PatientWorkflowWindowTracker(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;

            _latestIsMouseOverToolbar = LatestValueObservable.CreateStructEquality((_systemCalls.DateTimeNow, false));
        }

        public void UpdateWindowVisibility(Guid contextKey, WindowVisibility visibility)
        {
            _latestWindowsVisible.UpdateFromExisting((exist) =>
            {
                var visibilityKeys = visibility.IsAnyOfWindowVisible
                    ? exist.VisibilityKeysSet.Add(contextKey)
                    : exist.VisibilityKeysSet.Remove(contextKey);

                // A new guid makes the state differ whenever a window becomes active and topmost,
                // even when the set of visible keys is unchanged.
                var visibilityChangeGuid = visibility.IsActiveAndTopMost
                    ? Guid.NewGuid()
                    : exist.VisibilityChangeGuid;

                // The time is refreshed only while some key is visible, so after the last key is
                // removed it keeps the time of the last update that left windows visible.
                var maybeLastUpdateTime = visibilityKeys.Any()
                    ? _systemCalls.DateTimeNow.AsNullable()
                    : exist.MaybeLastUpdateTime;

                return (visibilityChangeGuid, visibilityKeys, maybeLastUpdateTime);
            });
        }

        public void UpdateIsMouseOverToolbar(bool isOver)
        {
            _latestIsMouseOverToolbar.UpdateFromExisting((exist) =>
            {
                // The timestamp moves only when the flag flips, so repeated reports of the same
                // value keep the time of the original change.
                return exist.IsMouseOverToolbar != isOver
                    ? (_systemCalls.DateTimeNow, isOver)
                    : exist;
            });
        }

        public IObservable<Unit> GetObservableIsPatientWorkflowActive()
        {
            var windowVisible = _latestWindowsVisible
                .GetObservable()
                .Select(x => (x.VisibilityChangeGuid, x.VisibilityKeysSet.Any()))
                .DistinctUntilChangedSafe();

            var mouseOver = _latestIsMouseOverToolbar
                .GetObservable();

            // CombineLatest emits once both sources have a value, then on each change of either.
            return windowVisible.CombineLatest(mouseOver, (_, __) => Unit.Instance);
        }

        public bool IsPatientWorkflowActive()
        {
            var (timeLockExpired, isMouseOverToolbar) = _latestIsMouseOverToolbar.LatestValue;

            var windowVisible = _latestWindowsVisible.LatestValue;

            var tooEarly = _systemCalls.DateTimeNow.AddMinutes(-1);

            // Example: the mouse leaves the toolbar at T with no windows visible. At T+30s,
            // tooEarly is T-30s and the lock time is later, so the result is true. At T+90s the
            // first branch is taken, and the result is true only if windows were last visible
            // after T+30s.
            if (!isMouseOverToolbar && timeLockExpired <= tooEarly && !windowVisible.VisibilityKeysSet.Any())
            {
                return windowVisible.MaybeLastUpdateTime is { } t0 && t0 > tooEarly;
            }
            else
            {
                return true;
            }
        }

        public void Dispose()
        {
            _latestWindowsVisible.Dispose();
            _latestIsMouseOverToolbar.Dispose();
        }
    }
}
