/*
 * Tracks three timings for one ticket: time in view, time since the first action, and time spent
 * on the current action type. Callers start the view and action timers separately, read the
 * durations, and call ResetAll between tickets to clear all timers and the stored action type.
 */
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    public class TicketActionsStopwatch
    {
        private readonly IStopWatch _ticketInViewTimer;
        private readonly IStopWatch _actionTimer;
        private readonly IStopWatch _initialActionTimer;
        private PatientThreadViewModel.ConversationActionType? _actionType;

        public TicketActionsStopwatch(ISystemCalls systemCalls)
        {
            _ticketInViewTimer = systemCalls.NewStopwatch();
            _actionTimer = systemCalls.NewStopwatch();
            _initialActionTimer = systemCalls.NewStopwatch();
        }

        public void StartTicketInViewTimer()
        {
            _ticketInViewTimer.Start();
        }

        public void StartActionTimer(PatientThreadViewModel.ConversationActionType actionType)
        {
            // Only the first action after a reset starts this timer, so work duration counts from
            // that action.
            if (!_initialActionTimer.IsRunning)
            {
                _initialActionTimer.Start();
            }

            // Switching to another type while the action timer runs restarts its count from zero;
            // the same type, or a stopped timer, keeps the elapsed time and resumes it.
            if (_actionTimer.IsRunning && actionType != _actionType)
            {
                _actionTimer.Reset();
                _actionType = actionType;
            }
            _actionType = actionType;
            _actionTimer.Start();
        }

        public void ResetAll()
        {
            _actionType = null;
            _ticketInViewTimer.Reset();
            _initialActionTimer.Reset();
            _actionTimer.Reset();
        }

        public double GetTicketInViewDurationMs()
        {
            return _ticketInViewTimer.Elapsed.TotalMilliseconds;
        }

        public double GetWorkDurationMs()
        {
            return _initialActionTimer.Elapsed.TotalMilliseconds;
        }

        /// <summary>
        /// Resets the action timer after reading it, so each call returns only the time accumulated
        /// since the last read or type switch; the result is never null here.
        /// </summary>
        public double? GetAndResetActionDurationMs()
        {
            var elapsedTime = _actionTimer.Elapsed.TotalMilliseconds;
            _actionTimer.Reset();
            return elapsedTime;
        }
    }
}
