/*
 * Writes Serilog events for WebView2 instances with each instance's enrichers pushed onto the log
 * context, so every event carries that instance's properties, including events written by wrapped
 * actions. LogWithContext is the shared writer behind the process-failure, frame and monitoring
 * helpers. The PerformSafe wrappers push the same context, hand the action to PerformSafe and
 * return its result. Monitoring data is logged as millisecond offsets from when the view opened.
 */
using Valvirel.Library.Extensions;
using Microsoft.Web.WebView2.Core;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;

namespace valviRel.UI.Webviews
{
    public static class WebviewLogger
    {
        /// <summary>
        /// The attribute marks messageTemplate as a Serilog message template, so analyzers can
        /// check its placeholders against the properties passed.
        /// </summary>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void LogWithContext(WebviewInstanceInformation instanceInformation, string messageTemplate, LogEventLevel logLevel = LogEventLevel.Information,
            Exception exception = null, params object[] properties)
        {
            // Disposing the pushed context right after the write removes the enrichers, so they
            // don't attach to unrelated events logged later on this flow.
            using (LogContext.Push(instanceInformation.CreateLogEventEnrichers()))
            {
                Log.Write(logLevel, exception, messageTemplate, properties);
            }
        }

        public static void LogProcessFailedError(WebviewInstanceInformation instanceInformation,
            CoreWebView2ProcessFailedEventArgs args,
            CoreWebView2ProcessFailedReason? reason,
            CoreWebView2ProcessFailedKind? processFailedKind,
            LogEventLevel logEventLevel)
        {
            // The four values bind to the template placeholders in order. The nullable reason and
            // kind are logged as given, including null.
            LogWithContext(instanceInformation, "WebView2 process failed: {Reason} {ExitCode} {ProcessDescription} {ProcessFailedKind}",
                logEventLevel,
                null,
                new object[] {reason, args.ExitCode, args.ProcessDescription, processFailedKind}
                );
        }

        public static void LogFrameInfos(WebviewInstanceInformation instanceInformation, CoreWebView2ProcessFailedEventArgs args)
        {
            var frameInfos = args.FrameInfosForFailedProcess;

            // With no frame list there is nothing to log.
            if (frameInfos == null) return;

            // Writes one Warning event per frame of the failed process, each carrying that frame's
            // name and source.
            frameInfos.ForEach(frameInfo =>
                {
                    var name = frameInfo.Name;
                    var source = frameInfo.Source;
                    LogWithContext(instanceInformation,
                        "WebView2 Frame exited: {name} {source}",
                        LogEventLevel.Warning,
                        null,
                        new object[] {name, source});
                }
            );
        }

        /// <summary>
        /// Each stage is logged as milliseconds after ViewOpened. A stage that is still null makes
        /// the subtraction null, so that value logs as null. For example, if the view opened at t
        /// and navigation started at t + 250 ms, 250 is logged.
        /// </summary>
        public static void LogMonitor(WebviewInstanceInformation instanceInfo, WebviewMonitoringData data, string callerEvent) =>
            LogWithContext(instanceInfo,
                "WebView2 {callerEvent} data: {started} {initHandlerStarted} {initHandlerCompleted} {navigationStarted} {contentLoading} {navigationCompleted} {errorStatus}",
                LogEventLevel.Information,
                null,
                new object[]
                {
                    callerEvent,
                    data.ViewOpened,
                    (data.InitHandlerStarted - data.ViewOpened)?.TotalMilliseconds,
                    (data.InitHandlerCompleted - data.ViewOpened)?.TotalMilliseconds,
                    (data.NavigationStarted - data.ViewOpened)?.TotalMilliseconds,
                    (data.ContentLoading - data.ViewOpened)?.TotalMilliseconds,
                    (data.NavigationCompleted - data.ViewOpened)?.TotalMilliseconds,
                    data.NavigationCompleteErrorStatus
                });

        /// <summary>
        /// Wraps a struct-valued property getter with a fixed failure template; nameOfProperty
        /// fills its {ProcessFailedProperty} placeholder.
        /// </summary>
        public static T? PerformGetPropertyWithLogContextStruct<T>(WebviewInstanceInformation instanceInformation, Func<T> action, string nameOfProperty)
            where T : struct
            => PerformSafeWithLogContextStruct(instanceInformation, action, "Process failed. Unable to determine {ProcessFailedProperty}", nameOfProperty);

        [MessageTemplateFormatMethod("messageTemplate")]
        public static T? PerformSafeWithLogContextStruct<T>(WebviewInstanceInformation instanceInformation, Func<T> action, string messageTemplate, params object[] properties)
            where T : struct
        {
            // The context stays pushed while PerformSafe runs the action, so any events it writes
            // carry the instance enrichers.
            using (LogContext.Push(instanceInformation.CreateLogEventEnrichers()))
            {
                return PerformSafe.ActionWithTemplatedMessageStruct(action, messageTemplate, properties);
            }
        }

        [MessageTemplateFormatMethod("messageTemplate")]
        public static bool PerformSafeWithLogContext(WebviewInstanceInformation instanceInformation, Action action, string messageTemplate, params object[] properties)
        {
            using (LogContext.Push(instanceInformation.CreateLogEventEnrichers()))
            {
                return PerformSafe.ActionWithTemplatedMessage(action, messageTemplate, properties);
            }
        }

        [MessageTemplateFormatMethod("messageTemplate")]
        public static async Task<bool> PerformSafeWithLogContext(WebviewInstanceInformation instanceInformation, Func<Task> action, string messageTemplate, params object[] properties)
        {
            // The using block is disposed only after the awaited task finishes, so the enrichers
            // cover the whole asynchronous action.
            var enrichers = instanceInformation.CreateLogEventEnrichers();
            using (LogContext.Push(enrichers))
            {
               return await PerformSafe.ActionTaskWithTemplatedMessage(action, messageTemplate, properties);
            }
        }

        [MessageTemplateFormatMethod("messageTemplate")]
        public static async Task<T> PerformSafeWithLogContextAsync<T>(WebviewInstanceInformation instanceInformation, Func<Task<T>> action, string messageTemplate, params object[] properties)
            where T : class
        {
            var enrichers = instanceInformation.CreateLogEventEnrichers();
            using (LogContext.Push(enrichers))
            {
                // Passes null as PerformTask's second argument and Information as the level, then
                // returns its result unchanged.
                return await PerformSafe.PerformTask(action, null, LogEventLevel.Information, messageTemplate, properties);
            }
        }
    }
}
