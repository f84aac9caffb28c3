/*
 * Wraps the Stopwatch passed to the constructor behind IStopWatch. Each member forwards directly
 * to it, so this instance shares timing state with any other holder of that Stopwatch.
 */
using System;
using System.Diagnostics;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public class SystemStopWatch : IStopWatch
    {
        private readonly Stopwatch _stopwatch;
        public SystemStopWatch(Stopwatch stopwatch)
        {
            _stopwatch = stopwatch;
        }

        public bool IsRunning => _stopwatch.IsRunning;
        public TimeSpan Elapsed => _stopwatch.Elapsed;
        public void Start()
        {
            _stopwatch.Start();
        }

        public void Reset()
        {
            _stopwatch.Reset();
        }
    }
}
