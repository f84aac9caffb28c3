/*
 * Times an operation and logs its start and end through Serilog, with the operation name pushed
 * onto LogContext as MonitorOperation so every event written during the call carries it. The
 * synchronous and non-generic overloads wrap their delegate into PerformAsync<T>, using Unit as a
 * placeholder result. The end message is written in a finally block, so it also appears when the
 * operation throws, and the exception still reaches the caller. Going over maxDuration is only
 * logged; the operation is not cancelled. Only the generic async overload lets the caller choose
 * the over-time level, and the others use its Warning default.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Serilog;
using Serilog.Context;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public static class LogMonitor
    {
        public static Task Perform(Action perform, string operation, TimeSpan maxDuration)
        {
            // The action runs synchronously when PerformAsync invokes this lambda, after the start
            // message; if it throws, the finally block still logs the end.
            return PerformAsync(() =>
            {
                perform();
                return Task.CompletedTask;
            }, operation, maxDuration);
        }

        public static Task<T> Perform<T>(Func<T> perform, string operation, TimeSpan maxDuration)
        {
            // perform runs inside PerformAsync's try block, so its exception is timed and logged
            // like an async failure.
            return PerformAsync<T>(() => Task.FromResult(perform()), operation, maxDuration);
        }

        public static Task PerformAsync(Func<Task> perform, string operation, TimeSpan maxDuration)
        {
            // Unit.Instance stands in for a result so the single generic path handles void work.
            return PerformAsync<Unit>(async () =>
            {
                await perform();
                return Unit.Instance;
            }, operation, maxDuration);
        }

        public static async Task<T> PerformAsync<T>(
            Func<Task<T>> perform,
            string operation,
            TimeSpan maxDuration,
            LogEventLevel onTimeOutLevel = LogEventLevel.Warning)
        {
            // Disposing the pushed property after the finally block means the end message is still
            // tagged with MonitorOperation.
            using (LogContext.PushProperty("MonitorOperation", operation))
            {
                var stopWatch = Stopwatch.StartNew();
                try
                {
                    Log.Information("Operation {Operation} started.", operation);
                    return await perform();
                }
                finally
                {
                    var elapsed = stopWatch.Elapsed;
                    // Only a strictly longer time counts as over; with the "g" format, 1.5 seconds
                    // prints as 0:00:01.5.
                    if (elapsed > maxDuration)
                    {
                        Log.Write(
                            onTimeOutLevel,
                            "Operation {Operation} stopped. Elapsed time: {ElapsedTime}. Exceeded max duration: {MaxDuration}.",
                            operation,
                            elapsed.ToString("g"),
                            maxDuration.ToString("g"));
                    }
                    else
                    {
                        Log.Information("Operation {Operation} stopped. Elapsed time: {ElapsedTime}. Within max duration: {MaxDuration}.",
                            operation,
                            elapsed.ToString("g"),
                            maxDuration.ToString("g"));
                    }
                }
            }
        }
    }
}
