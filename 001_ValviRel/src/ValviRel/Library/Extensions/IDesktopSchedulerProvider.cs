/*
 * Extends the thread-pool scheduler provider with a Dispatcher scheduler.
 */
namespace Valvirel.Library.Extensions
{
    using System.Reactive.Concurrency;

    public interface IDesktopSchedulerProvider : ISchedulerProvider
    {
        IScheduler Dispatcher { get; }
    }
}
