/*
 * Hands out schedulers and wraps them in SlowSchedulerWrapper when the delay simulator reports a
 * positive delay.
 */
using System;
using System.Reactive.Concurrency;

namespace Valvirel.Library.Extensions
{
    public class SchedulerProvider : ISchedulerProvider
    {
        private readonly ISchedulerDelaySimulator _delaySimulator;

        public SchedulerProvider(ISchedulerDelaySimulator delaySimulator)
        {
            _delaySimulator = delaySimulator;
        }

        /// <summary>
        /// Uses the default Rx scheduler. When a delay is active, each read of this property builds
        /// a new wrapper.
        /// </summary>
        public IScheduler ThreadPool => WithDelayHandling(Scheduler.Default);

        public IScheduler WithDelayHandling(IScheduler scheduler)
        {
            // A null, zero or negative delay returns the scheduler unchanged.
            if (_delaySimulator.ArtificialSchedulerDelay is {} delay && delay > TimeSpan.Zero)
            {
                var slowScheduler = new SlowSchedulerWrapper(scheduler, delay);
                return slowScheduler;
            }
            return scheduler;
        }
    }
}
