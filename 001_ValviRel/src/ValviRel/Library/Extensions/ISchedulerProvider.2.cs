/*
 * Declares a provider that exposes a Reactive Extensions thread-pool scheduler.
 */
namespace Valvirel.Library.Extensions
{
    using System.Reactive.Concurrency;

    public interface ISchedulerProvider
    {
        IScheduler ThreadPool { get; }
    }
}
