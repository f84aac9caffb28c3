/*
 * Base classes for analytics trackers that build event names and forward them to an
 * IAnalyticsTracker. AnalyticsTrackerBase produces "<context> - <verb> <noun>" names or passes
 * typed IAnalyticsEvent definitions through. AnalyticsTrackerWithContextBase fixes one context
 * string and applies it to both the event name and the property keys. Its _TrackTimed methods
 * start the given stopwatch and return a timer that records elapsed-time markers. When the timer's
 * Completed is called, the markers are turned into millisecond metrics and the event is raised
 * through one of the _Track paths.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsTrackerBase
    {
        private readonly IAnalyticsTracker _tracker;

        protected AnalyticsTrackerBase(IAnalyticsTracker tracker) => _tracker = tracker;

        protected IAnalyticsTracker _TrackEventWithPhrasing(string context, string verb, string noun,
            AnalyticsProperties properties = null)
        {
            // With verb "Opened" and noun "Panel" the name is "Opened Panel", and with a null noun
            // it is just "Opened". The context is then put in front, giving for example "Search -
            // Opened Panel".
            var eventName = noun == null ? verb : $"{verb} {noun}";
            return _tracker.TrackEvent($"{context} - {eventName}", properties: properties);
        }

        protected IAnalyticsTracker _Track(IAnalyticsEvent analyticsEvent, AnalyticsProperties properties = null, AnalyticsTrackerScope scope = AnalyticsTrackerScope.All)
        {
            return _tracker.TrackEvent(analyticsEvent, properties, scope);
        }
    }

    public abstract class AnalyticsTrackerWithContextBase : AnalyticsTrackerBase
    {
        protected readonly string _context;

        /// <summary>
        /// Built on each access: schema version 1, healthcare professional, logged in.
        /// </summary>
        protected AnalyticsProperties DefaultProperties => AnalyticsProperties
            .CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional,
                EventUserLoggedInStatus.LoggedIn);

        protected AnalyticsTrackerWithContextBase(IAnalyticsTracker tracker, string context)
            : base(tracker) => _context = context;

        /// <summary>
        /// Applies the tracker's context to both the event name and the property keys, so a
        /// property "Term" is reported as "&lt;Context&gt; - Term". Null properties stay null.
        /// </summary>
        protected IAnalyticsTracker _Track(string name, string noun,
            AnalyticsProperties properties = null) =>
            _TrackEventWithPhrasing(_context, name, noun, properties?.SetContext(_context));

        /// <summary>
        /// Only the definition's NameWithoutContext is used, and it is routed through the
        /// context-prefixing string path.
        /// </summary>
        protected IAnalyticsTracker _Track(ProductAnalyticsEvent eventDefinition,
            AnalyticsProperties properties = null) =>
            _Track(eventDefinition.NameWithoutContext, properties: properties);

        protected IAnalyticsTracker _Track(string name, AnalyticsProperties properties = null) =>
            _Track(name, noun: null, properties: properties);

        /// <summary>
        /// Event name parts are ToolbarOption, Button, Click and App. It uses schema version 3 and
        /// the login flag given, and no SetContext is applied, so the three properties keep their
        /// raw keys.
        /// </summary>
        protected void _TrackToolbarOptionClick(bool patientSelected, bool isLoggedIn, bool isRedesignedToolbar, string toolbarOption) =>
            _Track(
                UserAnalyticsEvent.CreateForDesktop(EventObjectName.ToolbarOption, EventObjectType.Button,
                    EventAction.Click),
                AnalyticsProperties.CreateWithGlobalProperties(3,
                    EventUserType.HealthcareProfessional,
                    isLoggedIn ? EventUserLoggedInStatus.LoggedIn : EventUserLoggedInStatus.NotLoggedIn)
                    .AddProperty(Properties.PatientSelected, patientSelected)
                    .AddProperty(Properties.IsRedesignedToolbar, isRedesignedToolbar)
                    .AddProperty(Properties.ToolbarOption, toolbarOption)
            );

        /// <summary>
        /// The stopwatch is started here, before the timer exists. The eventual event goes through
        /// the context-prefixing path, so timer metric keys become "&lt;Context&gt; - Wait Total
        /// MS" and so on.
        /// </summary>
        protected IAnalyticsEventTimer _TrackTimed(string verb, string noun,
            IStopWatch stopWatch)
        {
            stopWatch.Start();
            return new AnalyticsEventTimer(
                stopWatch,
                properties => _Track(verb,
                        noun, properties)
            );
        }

        /// <summary>
        /// Keeps only the total wait. The "Wait Total MS" metric becomes the "waitTotalMs" property
        /// on the caller's properties, and the other markers and any properties passed to Completed
        /// are dropped. The lookup uses the unprefixed key, so it matches only when the timer's
        /// properties carry no context.
        /// </summary>
        private static AnalyticsProperties _MapTimerPropertiesForRudderStack(AnalyticsProperties fromTimer, AnalyticsProperties existing)
        {
            if (fromTimer.GetMetrics().TryGetValue("Wait Total MS", out var total))
            {
                return existing.AddProperty("waitTotalMs", total);
            }
            return existing;
        }

        protected IAnalyticsEventTimer _TrackTimed(IAnalyticsEvent eventDefinition,
            IStopWatch stopWatch, AnalyticsProperties analyticsProperties)
        {
            stopWatch.Start();
            return new AnalyticsEventTimer(
                stopWatch,
                fromTimer => _Track(eventDefinition, _MapTimerPropertiesForRudderStack(fromTimer, analyticsProperties), AnalyticsTrackerScope.All)
            );
        }

        protected static string? _GetDomain(string? email) => email?
            .Substring(email.IndexOf('@') + 1)
            .ToLower();

        /// <summary>
        /// Records named elapsed-time markers against one stopwatch. Each marker name can be added
        /// only once, because Dictionary.Add throws on a duplicate. So each Mark...Complete and
        /// Completed call can succeed once per timer.
        /// </summary>
        private class AnalyticsEventTimer : IAnalyticsEventTimer
        {
            internal delegate IAnalyticsTracker RaiseEventDelegate(AnalyticsProperties properties);

            private readonly IStopWatch _stopWatch;
            private readonly RaiseEventDelegate _raiseEventFunc;

            private readonly IDictionary<string, System.TimeSpan> _markers;
            /// <summary>
            /// Stays zero until MarkServerWaitTimeStart runs, so the completion markers then
            /// measure from the stopwatch's start.
            /// </summary>
            private System.TimeSpan _serverStart = System.TimeSpan.Zero;

            internal AnalyticsEventTimer(IStopWatch stopWatch, RaiseEventDelegate raiseEventFunc)
            {
                _stopWatch = stopWatch;
                _markers = new Dictionary<string, System.TimeSpan>();
                _raiseEventFunc = raiseEventFunc;
            }

            public IAnalyticsEventTimer MarkServerWaitTimeStart()
            {
                _serverStart = _stopWatch.Elapsed;
                return this;
            }

            public IAnalyticsEventTimer MarkServerWaitTimeComplete() =>
                _AddElapsed("Wait Server MS", _serverStart);

            /// <summary>
            /// Measured from the same server-start mark as the server wait, not from a separate
            /// start.
            /// </summary>
            public IAnalyticsEventTimer MarkInitialDataWaitTimeComplete() =>
                _AddElapsed("Wait Initial Data MS", _serverStart);

            /// <summary>
            /// "Wait Total MS" is measured from zero, so it equals the full stopwatch elapsed time.
            /// The stopwatch is not stopped. The markers are then added as millisecond metrics to
            /// the given properties, or to Empty, before the event is raised.
            /// </summary>
            public IAnalyticsTracker Completed(AnalyticsProperties properties = null)
            {
                _AddElapsed("Wait Total MS", System.TimeSpan.Zero);

                return _raiseEventFunc((properties ?? AnalyticsProperties.Empty).AddMetrics(_GetMetrics()));
            }

            private IAnalyticsEventTimer _AddElapsed(string name, System.TimeSpan started)
            {
                // For example, 1,500 ms elapsed minus a start mark of 400 ms stores 1,100 ms.
                _markers.Add(name, _stopWatch.Elapsed.Subtract(started));
                return this;
            }

            private IDictionary<string, double> _GetMetrics() =>
                _markers.ToDictionary(x => x.Key, x => x.Value.TotalMilliseconds);
        }
    }
}
