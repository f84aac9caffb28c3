/*
 * Provides schedulers that run work at once on the calling thread. ThreadPool and Dispatcher are
 * both Scheduler.Immediate, and callers share one static Instance.
 */
using Valvirel.Library.Extensions;
using System.Reactive.Concurrency;

namespace valviRel.UI.DesignerViewModels
{
    internal class DesignTimeScheduler : IDesktopSchedulerProvider
    {
        public IScheduler ThreadPool { get; } = Scheduler.Immediate;

        public IScheduler Dispatcher { get; } = Scheduler.Immediate;

        public static IDesktopSchedulerProvider Instance { get; } = new DesignTimeScheduler();
    }
}
