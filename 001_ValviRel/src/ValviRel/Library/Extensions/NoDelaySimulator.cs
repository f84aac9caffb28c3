/*
 * Shared delay simulator whose ArtificialSchedulerDelay is never assigned and so is always null.
 * SchedulerProvider treats null as "no delay".
 */
using System;

namespace Valvirel.Library.Extensions
{
    public class NoDelaySimulator : ISchedulerDelaySimulator
    {
        public static ISchedulerDelaySimulator Instance { get; } = new NoDelaySimulator();
        public TimeSpan? ArtificialSchedulerDelay { get; }
    }
}
