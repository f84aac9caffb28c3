/*
 * Wraps Serilog warning and error calls so each event carries a SentryAlertRoute property, pushed
 * onto LogContext only for that one call. PushedSentryAlertRoute returns the same push so callers
 * can tag several log calls inside their own using block.
 */
using Valvirel.Library.Extensions;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using IDisposable = System.IDisposable;
using Exception = System.Exception;

namespace valviRel.Desktop.Shared
{
    public static class LogWith
    {
        public static IDisposable PushedSentryAlertRoute(DesktopSentryAlertRoute alertRoute)
            => _PushRouteTag(alertRoute);

        /// <summary>
        ///     Use this method to log anything that shouldn't alert, but should have a special sentry alert route
        /// </summary>
        [MessageTemplateFormatMethod("messageTemplate")]
        public static void SentryRouteTagWarning(DesktopSentryAlertRoute alertRoute, string messageTemplate, params object[] args)
        {
            // The using block disposes the push right after logging, so the route tag does not
            // stay on later events.
            using (_PushRouteTag(alertRoute))
                Log.Warning(messageTemplate, args);
        }

        [MessageTemplateFormatMethod("messageTemplate")]
        public static void SentryRouteTagWarning(DesktopSentryAlertRoute alertRoute, Exception ex, string messageTemplate, params object[] args)
        {
            // Same as the warning above, but with the exception attached to the event.
            using (_PushRouteTag(alertRoute))
                Log.Warning(ex, messageTemplate, args);
        }

        [MessageTemplateFormatMethod("messageTemplate")]
        public static void SentryRouteTagError(DesktopSentryAlertRoute alertRoute, string messageTemplate, params object[] args)
        {
            using (_PushRouteTag(alertRoute))
                Log.Error(messageTemplate, args);
        }

        [MessageTemplateFormatMethod("messageTemplate")]
        public static void SentryRouteTagError(DesktopSentryAlertRoute alertRoute, Exception ex, string messageTemplate, params object[] args)
        {
            using (_PushRouteTag(alertRoute))
                Log.Error(ex, messageTemplate, args);
        }

        /// <summary>
        /// The property value is the text from GetDescription(), not the enum's name or number.
        /// </summary>
        private static IDisposable _PushRouteTag(DesktopSentryAlertRoute alertRoute)
            => LogContext.PushProperty("SentryAlertRoute", alertRoute.GetDescription());
    }
}
