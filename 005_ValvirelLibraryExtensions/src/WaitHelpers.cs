/*
 * Polls fnIsComplete every sampleDelayMs until it returns true or totalTimeoutMs elapses; it
 * returns normally either way.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Valvirel.Library.Extensions
{
    public static class WaitHelpers
    {
        public static async Task WaitWithTimeout(Func<bool> fnIsComplete, int sampleDelayMs = 25, int totalTimeoutMs=60_000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            // The condition is checked before any delay, so an already-complete condition returns
            // immediately.
            while (!fnIsComplete() && sw.ElapsedMilliseconds < totalTimeoutMs) 
            {
                await Task.Delay(sampleDelayMs);
            }
        }
    }
}
