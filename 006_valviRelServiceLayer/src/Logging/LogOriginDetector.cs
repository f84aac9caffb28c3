/*
 * Works out where a log event came from and which Sentry alert route it belongs to, then returns a
 * copy of the event tagged with "LogOrigin" and "SentryAlertRoute" properties. WithLogOrigin looks
 * up a per-key cache and, on a miss, runs _TryDetectLogOrigin. That method checks the exception
 * first, then ranks the current stack frames by type-name patterns, then falls back to keyword
 * matches in the message template or exception text. A route set on the event or through a
 * DesktopSentryRouteAttribute on a frame's method or type takes precedence over the route derived
 * from the chosen rank.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Services;
using Serilog.Events;
using valviRel.Shared.Logging;
using System.Collections.Concurrent;

namespace valviRel.ServiceLayer.Logging
{
    /// <summary>
    /// Analyzes a log via the stack trace, with fallback on the log content itself,
    /// to make a best guess of where the log is being sent from.
    /// </summary>
    public static class LogOriginDetector
    {
        /// <summary>
        /// Cache of detection results keyed by SingleLogFilter's key. Events that share a key reuse
        /// the first computed rank and route, including what that first call's stack trace
        /// produced. GetOrAdd can run the factory more than once under contention, but only one
        /// result is stored.
        /// </summary>
        private static readonly ConcurrentDictionary<SingleLogFilter.SingleLogKey, (CallerRank, DesktopSentryAlertRoute?)> _rankMap = new();
        
        public static (LogEvent NewLogEvent, DesktopSentryAlertRoute AlertRoute) WithLogOrigin(this LogEvent logEvent)
        {
            // The wrapped call is read as nullable here. When it yields null, both rank and route
            // stay null, neither property is added, and AlertRoute becomes the enum's default
            // value.
            var result = PerformSafe.PerformNoLogStruct(
                    () => _rankMap.GetOrAdd(SingleLogFilter.GetKey(logEvent), _ => _TryDetectLogOrigin(logEvent)));

            var rank = result?.Item1;
            var route = result?.Item2;

            return (NewLogEvent: logEvent
                               .WithExtraPropertyIfValueSet("LogOrigin", rank?.ToString())
                               .WithExtraPropertyIfValueSet("SentryAlertRoute", route?.GetDescription()),
                    AlertRoute: route.GetValueOrDefault());
        }

        /// <summary>
        /// Adds a property only for a non-null value, so an unknown rank or route never writes an
        /// empty property.
        /// </summary>
        private static LogEvent WithExtraPropertyIfValueSet(this LogEvent logEvent, string key, string? val) =>
            val == null ? logEvent : logEvent.WithExtraProperties(new LogEventProperty(key, new ScalarValue(val)));

        /// <summary>
        /// Checks run in a fixed order: broken install, then OutOfMemory anywhere in the exception
        /// tree, then stack frames, then message content, and finally NoTypeInformation when
        /// nothing matched.
        /// </summary>
        private static (CallerRank Rank, DesktopSentryAlertRoute? Route) _TryDetectLogOrigin(LogEvent logEvent)
        {
            /*If we're dealing with a broken install, we (almost) want to ignore the stack trace
             because it will be coming from Prism and will mask the problem.*/
            var exception = logEvent.Exception;
            if (exception != null)
            {
                if(UnhandledExceptionHelper.ExceptionIsFromBrokenInstallSafe(exception))
                    return (CallerRank.CreateCategory(CallerRank.Category.ValvirelInstall), DesktopSentryAlertRoute.Install);

                // Searches the exception and its nested exceptions, so an OutOfMemoryException
                // wrapped in another exception still matches. That case returns no route.
                var exceptionTypes = exception.GetAllExceptionsDeep().ToList();
                /*An OOM means the application is dying, so there won't be any more user options.*/
                if (exceptionTypes.OfType<OutOfMemoryException>().FirstOrDefault() != null)
                    return (CallerRank.CreateCategory(CallerRank.Category.ValvirelOutOfMemory), null);
            }
            
            var f = new StackTrace().GetFrames()?.ToImmutableArray((frame, index) =>
                {
                    var method = frame.GetMethod();
                    var type = method?.DeclaringType;
                    var typeName = type?.FullName;
                    
                    // The log-context property is read again for every frame. If the event carries
                    // a valid "SentryAlertRoute", every frame has that override and it beats any
                    // attribute.
                    var overrideRoute = _TryGetSentryRouteFromLogContext(logEvent) ?? _TryGetSentryRouteFromAttr(method);
                    var typeRank = GetTypeRank(type);
                    
                    return new { TypeName = typeName, OverrideSentryRoute = overrideRoute, TypeRank = typeRank, Index = index, Frame = frame };
                });

            // Frames run from the innermost call outwards, so the override closest to this code
            // wins.
            var routeFromFrame = f?.FirstOrDefault(x => x.OverrideSentryRoute.HasValue)?.OverrideSentryRoute;

            // The Serilog frame is the one whose type name is exactly "serilog.log", as matched in
            // _GetTypeRankFromTypeName.
            var serilogFrameItem = f?.FirstOrDefault(x => x.TypeRank?.CategoryType == CallerRank.Category.Serilog);

            // Drops the frames above Serilog.Log, such as this detector and the logging pipeline,
            // but keeps the Serilog frame itself. With no Serilog frame, all frames are kept.
            // Frames with no matching rank are removed, then the rest are sorted by rank order,
            // with ties going to the inner frame.
            var orderedRank = f?.SkipWhile(x => serilogFrameItem != null && x != serilogFrameItem)
                                .Where(x => x.TypeRank != null)
                                .OrderBySafe(x => x.TypeRank!.GetOrder()).ThenBySafe(x => x.Index)
                                .ToImmutableArray();

            var rankFromTypeName = orderedRank?.FirstOrDefault()?.TypeRank;

            var rankFromLogMessageTemplate = _GetLogContentRank(logEvent.MessageTemplate.Text);
            // The exception text is consulted only when the template has no keyword match.
            var rankFromLogMessage = rankFromLogMessageTemplate ?? _GetLogContentRank(exception?.ToString());

            // Whichever of the stack rank and the content rank has the lower GetOrder wins. Either
            // may be missing.
            var finalRankList = new[] { rankFromTypeName, rankFromLogMessage }.WhereNotNull().OrderBySafe(x => x.GetOrder()).ToList();

            var finalRank = (finalRankList.FirstOrDefault() ?? CallerRank.CreateCategory(CallerRank.Category.NoTypeInformation));

            DesktopSentryAlertRoute? route = routeFromFrame ?? finalRank.GetSentryRoute();
            
            return (finalRank, route);
        }

        /// <summary>
        /// Turns a string "SentryAlertRoute" property back into the enum by comparing it against
        /// each value's description. This is the same form that WithLogOrigin writes. A non-string
        /// value or a missing property gives null.
        /// </summary>
        private static DesktopSentryAlertRoute? _TryGetSentryRouteFromLogContext(LogEvent logEvent)
        {
            if (logEvent.Properties.TryGetValue("SentryAlertRoute", out var val) &&
                val is ScalarValue {Value: string strVal})
            {
                return EnumExtensions.GetValues<DesktopSentryAlertRoute>()
                                                        .FirstOrDefaultStruct(x => x.GetDescription() == strVal);
            }

            return null;
        }

        /// <summary>
        /// Looks at the method's own attribute first. If it has none, the search walks the
        /// declaring type and then each base type in turn, and the first attribute found is used.
        /// </summary>
        private static DesktopSentryAlertRoute? _TryGetSentryRouteFromAttr(MemberInfo method)
        {
            static DesktopSentryRouteAttribute? GetFromTypeRecurse(Type? dt) => dt == null
                    ? null
                    : (dt.GetCustomAttributes<DesktopSentryRouteAttribute>().FirstOrDefault() ?? GetFromTypeRecurse(dt.BaseType));
            
            var routeAttr = method?.GetCustomAttributes<DesktopSentryRouteAttribute>().FirstOrDefault();

            routeAttr ??= GetFromTypeRecurse(method?.DeclaringType);
            
            return routeAttr?.Route;
        }

        /// <summary>
        /// A missing or empty full name gives NoTypeInformation. Otherwise the name is lowercased
        /// before matching.
        /// </summary>
        public static CallerRank GetTypeRank(Type? type)
        {
            var lowerTypeName = type?.FullName;
            
            if (lowerTypeName.IsNullOrEmpty())
                return CallerRank.CreateCategory(CallerRank.Category.NoTypeInformation);

            return _GetTypeRankFromTypeName(lowerTypeName.ToLower());
        }
        
        private static CallerRank _GetTypeRankFromTypeName(string lowerTypeName)
        {
            CallerRank? Test((CallerRank.Category Type, string Match)[] matches)
            {
                // Matches a lowercased segment followed by a dot. For example,
                // "valvirel.shared.util" contains "shared." and ranks as ValvirelShared.
                var foundMatch = matches.FirstOrDefaultStruct(pair => lowerTypeName.Contains($"{pair.Match.ToLower()}."));
                if (foundMatch == null)
                    return null;

                return CallerRank.CreateCategory(foundMatch.Value.Type);
            }

            CallerRank? TestRoute((DesktopSentryAlertRoute Route, string[] Matches)[] matches)
            {
                // Route keywords are plain lowercased substrings with no trailing dot, and the
                // groups are tried in array order. For example,
                // "valvirel.servicelayer.services.ticketservice" contains "ticket" and ranks as
                // ValvirelProduct with the Conversations route, before the services category is
                // ever tested.
                var foundMatch = matches.FirstOrDefaultStruct(pair => pair.Matches.Any(m => lowerTypeName.Contains(m.ToLower())));
                if (foundMatch == null)
                    return null;

                return CallerRank.CreateCategory(CallerRank.Category.ValvirelProduct, foundMatch.Value.Route);
            }
            
            // Only names starting with "valvirel" go through product routes; otherwise only
            // Serilog.Log and the three library markers are checked, and no match gives null.
            if (lowerTypeName.StartsWith("valvirel"))
            {
                var route = TestRoute(new[]
                {
                    (DesktopSentryAlertRoute.Conversations, new[] { "Ticket", "PatientThread", "ImageResize", "Attachment", "HubClient", "SignalR" }),

                    (DesktopSentryAlertRoute.WebView2, new[] { "LinkedBrowserSession" }),

                    (DesktopSentryAlertRoute.ClinicianMessaging, new[] { "ClinicianMessaging", "ExternalEmail" }),

                    (DesktopSentryAlertRoute.Account, new[] { "Account", "Organisation" }),

                    (DesktopSentryAlertRoute.Appointment, new[] { "Appointment" }),

                    (DesktopSentryAlertRoute.RecordView, new[] { "RecordView" }),

                    (DesktopSentryAlertRoute.Integrations, new[]
                    {
                        "Integrations",
                        "Altatec",
                        "SystmOne",
                        "Vision",
                        "GPSoC",
                        "INPS",
                        "WriteToRecord",
                        "SystemProvider"
                    })
                });

                if(route != null)
                    return route;

                var finalRank = Test(new[]
                {
                    (CallerRank.Category.ValvirelShared, "shared"),
                    (CallerRank.Category.ValvirelExtensions, "library.extensions"),
                    (CallerRank.Category.ValvirelServices, "servicelayer.services"),
                    (CallerRank.Category.ValvirelServices, "domain"),
                    (CallerRank.Category.ValvirelServices, "host.services"),
                    (CallerRank.Category.ValvirelWebView, "webviews"),
                    (CallerRank.Category.ValvirelWebView, "services.webview"),
                    (CallerRank.Category.ValvirelInstall, "WiX")
                });
                // A valvirel type that matches neither a route nor a category still counts as
                // product code, as ValvirelProductUnmapped, and never as null.
                return finalRank ?? CallerRank.CreateCategory(CallerRank.Category.ValvirelProductUnmapped);
            }

            if (lowerTypeName == "serilog.log")
                return CallerRank.CreateCategory(CallerRank.Category.Serilog);

            // A null result here means the frame is excluded from ranking. For example,
            // "microsoft.web.webview2.core.corewebview2" contains "webview2." and ranks as
            // ValvirelWebView.
            return Test(new[]
            {
                (CallerRank.Category.ValvirelWebView, "WebView2"),
                (CallerRank.Category.ValvirelInstall, "WiX"),
                (CallerRank.Category.Wpf, "Xaml")
            });
        }

        /// <summary>
        /// Matching is case-insensitive on both sides. For example, "SystmOne connection failed"
        /// gives ValvirelProduct with the Integrations route. Null or empty text gives null.
        /// </summary>
        private static CallerRank? _GetLogContentRank(string? message)
        {
            if (message.IsNullOrEmpty())
                return null;

            var lowerMessage = message.ToLower();
            
            CallerRank? Test(CallerRank.Category category, DesktopSentryAlertRoute? route, string[] contentMatches)
            {
                 if(!contentMatches.Any(match => lowerMessage.Contains(match.ToLower())))
                     return null;

                 return CallerRank.CreateCategory(category, route);
            }

            // Checks run in order and the first matching group wins, so Conversations text takes
            // priority over Integrations, WebView2 and WiX.
            var productRank = Test(CallerRank.Category.ValvirelProduct, DesktopSentryAlertRoute.Conversations,
                                   new[] { "PatientThread", "Patient Thread", "Solvelin", "SignalR" });

            productRank ??= Test(CallerRank.Category.ValvirelProduct, DesktopSentryAlertRoute.Integrations,
                                 new[] { "Altatec", "SystmOne", "Vision" });

            productRank ??= Test(CallerRank.Category.ValvirelWebView, DesktopSentryAlertRoute.WebView2,
                                 new[] { "WebView2" });

            productRank ??= Test(CallerRank.Category.ValvirelInstall, DesktopSentryAlertRoute.Install,
                                 new[] { "WiX" });

            return productRank;
        }
    }
}
