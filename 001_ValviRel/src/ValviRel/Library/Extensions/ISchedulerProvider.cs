/*
 * Gives out schedulers, optionally wrapped to add a simulated delay.
 */
using System.Reactive.Concurrency;

namespace Valvirel.Library.Extensions
{
    public interface ISchedulerProvider
    {
        IScheduler ThreadPool { get; }
        IScheduler WithDelayHandling(IScheduler scheduler);
    }
}
