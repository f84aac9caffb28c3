using System;
using System.Reactive.Concurrency;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using Serilog;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// The last work a program does as it closes: each step runs as its own task, and the caller
    /// blocks until they all end, so the process does not exit mid-request.
    /// </summary>
    public static class AppCloseHelpers
    {
        private static readonly TimeSpan _longRunningAfter = TimeSpan.FromSeconds(5);

        public static Task FlushBlockNewTaskAsync(IApiClientShared apiClient) => Task.Run(() =>
        {
            apiClient.BlockNewRequestsAndCookies();
            apiClient.FlushCurrent();
        });

        public static Task LogOutNewTaskAsync(ILoginService loginService) => Task.Run(loginService.Logout);

        public static Task FlushLocalEventsAsync(IAnalyticsService analyticsService) => Task.Run(analyticsService.FlushLocalEvents);

        /// <summary>
        /// Never throws: a failed task is logged. A warning is logged if the tasks are still running
        /// after a few seconds.
        /// </summary>
        public static void WaitAllWithLongRunningLoggingSafe(this ISchedulerProvider schedulerProvider, params Task[] tasks)
        {
            using (schedulerProvider.ThreadPool.Schedule(_longRunningAfter, () => Log.Warning("Closing is still waiting for {count} tasks after {seconds}s", tasks.Length, _longRunningAfter.TotalSeconds)))
            {
                PerformSafe.Action(() => Task.WaitAll(tasks), "Waiting for tasks on close", LogEventLevel.Error);
            }
        }
    }
}
