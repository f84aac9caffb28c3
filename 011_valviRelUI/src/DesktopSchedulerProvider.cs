/*
 * Scheduler provider whose Dispatcher property wraps the Rx scheduler of the thread reading it. It
 * passes through the base class delay handling, and it is read again on each access.
 */
using System.Reactive.Concurrency;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public sealed class DesktopSchedulerProvider : SchedulerProvider, IDesktopSchedulerProvider
    {
        public DesktopSchedulerProvider(ISchedulerDelaySimulator delaySimulator) : base(delaySimulator)
        {
        }

        /// <returns>
        /// Wrapper around the UI thread.
        /// </returns>
        public IScheduler Dispatcher => WithDelayHandling(DispatcherScheduler.Current);
    }
}
