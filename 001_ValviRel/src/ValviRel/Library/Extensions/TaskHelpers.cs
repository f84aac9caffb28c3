/*
 * Polls a completion check asynchronously, waiting through ISystemCalls.TaskDelaySafe between
 * checks. TryPerformOnLoop waits without limit until the check passes or the token is cancelled.
 * TryPerformOnLoopFor spreads a total wait over a fixed number of checks and makes one last check
 * once those checks are used up.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace Valvirel.Library.Extensions
{
    public static class TaskHelpers
    {
        public static async Task<bool> TryPerformOnLoop(ISystemCalls systemCalls, Func<bool> fnIsComplete, TimeSpan delay, CancellationToken token)
        {
            // There is no time limit here: it returns true once the check passes and false only on
            // cancellation.
            while (fnIsComplete.Invoke() == false)
            {
                if (token.IsCancellationRequested)
                {
                    return false;
                }

                // TaskDelaySafe swallows cancellation, so the token is tested again at the top of
                // the next pass.
                await systemCalls.TaskDelaySafe(delay, token);
            }

            return true;
        }

        public static Task<bool> TryPerformOnLoopFor(this ISystemCalls systemCalls, Func<bool> fnIsComplete, TimeSpan totalWait, int loops = 10, CancellationToken? token = default)
        {
            return TryPerformOnLoopFor(systemCalls, () => Task.FromResult(fnIsComplete.Invoke()), totalWait, loops, token);
        }

        public static async Task<bool> TryPerformOnLoopFor(this ISystemCalls systemCalls, Func<Task<bool>> fnIsComplete, TimeSpan totalWait, int loops = 10, CancellationToken? token = default)
        {
            var setToken = token ?? CancellationToken.None;
            // The total wait is split into equal delays, for example 5 s over 10 loops gives 500
            // ms each.
            var delay = TimeSpan.FromTicks(totalWait.Ticks / loops);
            for (var i = 0; i < loops; i++)
            {
                if (setToken.IsCancellationRequested)
                {
                    return false;
                }

                if (await fnIsComplete.Invoke())
                {
                    return true;
                }

                await systemCalls.TaskDelaySafe(delay, setToken);
            }

            // After the last delay, one more check runs, so a check that never passes is called
            // loops + 1 times.
            return await fnIsComplete.Invoke();
        }
    }
}
