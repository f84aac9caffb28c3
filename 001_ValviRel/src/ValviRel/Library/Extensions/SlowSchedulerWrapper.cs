/*
 * IScheduler wrapper that postpones every piece of work by a fixed delay. It does this by first
 * scheduling, on the inner scheduler, a step that then hands the real work back to that same
 * scheduler. It reports the inner scheduler's clock as its own.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;

namespace Valvirel.Library.Extensions
{
    public class SlowSchedulerWrapper : IScheduler
    {
        private readonly IScheduler _scheduler;
        private readonly TimeSpan _delay;

        public SlowSchedulerWrapper(IScheduler scheduler, TimeSpan delay)
        {
            _scheduler = scheduler;
            _delay = delay;
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            IDisposable Fn() => _scheduler.Schedule(state, action);
            return _With(Fn);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            IDisposable Fn() => _scheduler.Schedule(state, dueTime, action);
            return _With(Fn);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            IDisposable Fn() => _scheduler.Schedule(state, dueTime, action);
            return _With(Fn);
        }

        public DateTimeOffset Now => _scheduler.Now;

        private IDisposable _With(Func<IDisposable> fn)
        {
            // The delay is added before the work's own due time is counted. For example, with a
            // 2-second delay and a 3-second dueTime, the action is scheduled 2 seconds from now
            // and then runs 3 seconds after that, about 5 seconds in all. The disposable returned
            // is the one from this first, delaying schedule.
            return _scheduler.Schedule(Unit.Instance, _scheduler.Now.Add(_delay), (_, __) => fn());
        }
    }
}
