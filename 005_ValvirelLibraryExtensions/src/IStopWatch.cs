/*
 * Stopwatch contract offering Start, Reset, an IsRunning flag and the Elapsed TimeSpan.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public interface IStopWatch
    {
        bool IsRunning { get; }
        TimeSpan Elapsed { get; }
        void Start();
        void Reset();
    }
}
