/*
 * Splits or enriches events that carry exceptions before handing them to an inner sink. Emit
 * expands each incoming event through _GetLogEvents, runs every result through
 * LogOriginDetector.WithLogOrigin and forwards it, in order, to the wrapped sink. An out-of-memory
 * exception gains a "report" property, and an AggregateException becomes the original event
 * followed by one event per inner exception; other events are not expanded. The wrapper disposes
 * the inner sink when that sink is disposable.
 */
using Valvirel.Library.Extensions;
using Serilog.Core;
using Serilog.Events;
using Serilog.Parsing;
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Services;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.ServiceLayer.Logging
{
    public class ApplicationInsightsSinkWrapper : ILogEventSink, IDisposable
    {
        private readonly ILogEventSink _wrappedSink;
        /// <summary>
        /// Created here rather than injected; it is used only to build the out-of-memory report.
        /// </summary>
        private readonly ISystemCalls _systemCalls = new SystemCalls();

        public ApplicationInsightsSinkWrapper(ILogEventSink sink)
        {
            _wrappedSink = sink;
        }

        /// <summary>
        /// Does nothing when the wrapped sink does not implement IDisposable.
        /// </summary>
        public void Dispose()
        {
            (_wrappedSink as IDisposable)?.Dispose();
        }

        public void Emit(LogEvent logEvent)
        {
            var toWrite = _GetLogEvents(logEvent, _systemCalls);

            foreach(var eventToWrite in toWrite)
            {
                // Only the first element of the returned pair is emitted; the second is discarded.
                var (preparedLogEvent, _) = LogOriginDetector.WithLogOrigin(eventToWrite);

                _wrappedSink.Emit(preparedLogEvent);
            }
        }

        /// <summary>
        /// Returns the events in emit order. For example, an AggregateException with two inner
        /// exceptions yields three events: the original, then "InnerException Number 1" and
        /// "InnerException Number 2".
        /// </summary>
        private static IEnumerable<LogEvent> _GetLogEvents(LogEvent logEvent, ISystemCalls systemCalls)
        {
            // We need to determine if we're dealing with out-of-memory and if so take the report and pass it on. 
            if (logEvent.Exception == null)
            {
                return ImmutableArray.Create(logEvent);
            }

            switch (logEvent.Exception)
            {
                case OutOfMemoryException oe:
                    var report = LogRaiseHelpers.GetOutOfMemoryReportJsonForLog(systemCalls, oe);

                    // Only Item1 of the report is used, and a null report becomes "<error>", so
                    // the property is always present.
                    var extraProperty = new LogEventProperty("report", new ScalarValue(report?.Item1 ?? "<error>"));

                    return ImmutableArray.Create(_WithExtraProperties(logEvent, extraProperty));

                case AggregateException ae:
                    var sorted = ImmutableList.CreateBuilder<LogEvent>();
                    sorted.Add(logEvent); // Original event comes first, followed by one event per inner exception

                    // The loop index is zero-based, so i+1 makes the numbering in the template
                    // start at 1.
                    for (var i = 0; i < ae.InnerExceptions.Count; i++)
                    {
                        var inner = ae.InnerExceptions[i];

                        // A fixed template has no placeholders, so the new event renders the same
                        // text whatever properties it carries.
                        var mt = TemplateHelper.CreateFixedTemplate($"Aggregate Exception: InnerException Number {i+1}");

                        // Expand original properties, probably don't need them, but doesn't hurt
                        var oldProps = logEvent.Properties.ToImmutableArray(x => LogRaiseHelpers.ToLogEventProperty(x));

                        // Keeps the original timestamp and level but carries the inner exception
                        // and the fixed template instead of the original ones.
                        var le = new LogEvent(logEvent.Timestamp, logEvent.Level, inner, mt, oldProps);

                        sorted.Add(le);
                    }

                    return sorted.ToImmutable();

                default:
                    return ImmutableArray.Create(logEvent);
            }
        }

        /// <summary>
        /// Copy a log event, keeping its exception and template, with extra properties appended.
        /// </summary>
        private static LogEvent _WithExtraProperties(LogEvent le, params LogEventProperty[] extraProperties)
        {
            // The original properties come first and the extra ones are appended after them,
            // keeping the exception and template unchanged.
            var oldProperties =
                le.Properties.Select(x => new LogEventProperty(x.Key, x.Value)).
                Concat(extraProperties);

            var allProperties = oldProperties.ToImmutableArray();

            return new LogEvent(le.Timestamp, le.Level, le.Exception, le.MessageTemplate, allProperties);
        }
    }
}
