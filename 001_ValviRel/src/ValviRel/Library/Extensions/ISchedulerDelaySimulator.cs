/*
 * Supplies an optional delay for SchedulerProvider to add before scheduled work runs.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public interface ISchedulerDelaySimulator
    {
        TimeSpan? ArtificialSchedulerDelay { get; }
    }
}
