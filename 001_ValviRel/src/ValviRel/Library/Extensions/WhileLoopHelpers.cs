/*
 * Runs work repeatedly with synchronous sleeps until a success check passes or the pass count runs
 * out.
 */
using System;

namespace Valvirel.Library.Extensions
{
    public static class WhileLoopHelpers
    {
        public static bool PerformWorkOnLoop(ISystemCalls systemCalls,
            int loopWaitMs,
            int totalWaitLimitMs,
            Func<bool> hasSucceeded,
            Action performLoopWork)
        {
            // Integer division sets the pass count, for example 1000 / 250 gives 4 and 900 / 250
            // gives 3, floored at 1.
            var loopCount = (totalWaitLimitMs / loopWaitMs).Max(1);
            for (var i = 0; i < loopCount; i++)
            {
                if (hasSucceeded())
                {
                    return true;
                }

                // No sleep before the first attempt, so work starts immediately.
                if (i > 0)
                { 
                    systemCalls.ThreadSleep(loopWaitMs);
                }

                performLoopWork();
            }

            // The work from the final pass is checked here once more.
            return hasSucceeded();
        }
    }
}
