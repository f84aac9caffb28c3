namespace Valvirel.Library.Extensions
{
    using System;

    /// <summary>
    /// Temporary interface here to split out the test implementation <see cref="TestSchedulerProvider"/> which contains artificial shceduler delay to simulate server data coming in async.
    /// </summary>
    public interface ISchedulerDelaySimulator
    {
        /// <summary>
        /// Nullable, so an implementation can report no delay at all.
        /// </summary>
        TimeSpan? ArtificialSchedulerDelay { get; }
    }
}
