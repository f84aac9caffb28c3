/*
 * Builds modified copies of Serilog LogEvent objects: changing the level, adding or removing
 * properties, swapping the template, and reading scalar property values back out. Each change
 * creates a new LogEvent that keeps the original timestamp and exception and copies any other
 * parts the method does not replace. Where nothing would change, the level and removal methods
 * return the same instance. The private helpers _WithLevel and _GetLogEventPropertyValues turn the
 * property dictionary into the list of LogEventProperty that these rebuilds use.
 */
using Valvirel.Library.Extensions;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace valviRel.Shared.Logging
{
    public static class LogEventExtensions
    {
        /// <summary>
        /// Unlike the two bounded variants, this sets the level exactly, raising or lowering it as
        /// needed.
        /// </summary>
        public static LogEvent ToLevel(this LogEvent logEvent, LogEventLevel level)
        {
            if (logEvent.Level == level)
                return logEvent;
            else
                return _WithLevel(logEvent, level);
        }

        /// <summary>
        /// Relies on the ordering of LogEventLevel: with a minimum of Information, a Debug event is
        /// raised to Information while a Warning event is returned unchanged.
        /// </summary>
        public static LogEvent WithMinimumLevelOf(this LogEvent logEvent, LogEventLevel minimumLevel)
        {
            if (logEvent.Level >= minimumLevel)
                return logEvent;
            else
                return _WithLevel(logEvent, minimumLevel);
        }

        /// <summary>
        /// Works the opposite way to WithMinimumLevelOf: with a maximum of Warning, an Error event
        /// is lowered to Warning, and anything at or below Warning is kept as it is.
        /// </summary>
        public static LogEvent WithMaximumLevelOf(this LogEvent logEvent, LogEventLevel maximumlevel)
        {
            if (logEvent.Level <= maximumlevel)
                return logEvent;
            else
                return _WithLevel(logEvent, maximumlevel);
        }

        public static LogEvent WithExtraProperties(this LogEvent logEvent, params LogEventProperty[] extraProperties)
        {
            // Appends the given properties after copies of the existing ones.
            return WithProperties(logEvent, _GetLogEventPropertyValues(logEvent).AddRange(extraProperties));
        }

        // no matter the level setting of the parent log, always include these properties (key + value items)
        // example: we always want the user id in all logs in this particular request
        // example: to override/replace a property - first call 'WithRemovedProperties' then this function to add/replace in one go
        public static LogEvent WithExtraStringPropertyIfNotNull(this LogEvent logEvent, string key, string value)
        {
            // An empty key or an empty value also counts as absent, so nothing is added for "".
            if (key.IsNullOrEmpty() || value.IsNullOrEmpty())
                return logEvent;
            else
                return logEvent.WithExtraProperties(new LogEventProperty(key, new ScalarValue(value)));
        }

        public static LogEvent WithExtraPropertyIfNotNull<T>(this LogEvent logEvent, string key, T? value)
            where T : struct
        {
            // Only the value is checked; the key is passed through as given.
            if (!value.HasValue)
                return logEvent;
            else
                return logEvent.WithExtraProperties(new LogEventProperty(key, new ScalarValue(value)));
        }

        public static LogEvent WithRemovedProperties(this LogEvent logEvent, ImmutableHashSet<string> filterOutPropertyKeys)
        {
            var props = logEvent.GetPropertyValuesWithFilter(x => !filterOutPropertyKeys.Contains(x.Key));

            // When no key matched the filter the counts are equal, so the original instance is
            // returned without rebuilding.
            if (props.Count == logEvent.Properties.Count)
                return logEvent;
            else
                return logEvent.WithProperties(props);
        }

        /// <summary>
        /// Keeps the timestamp, level and exception, and drops the old properties in favour of the
        /// given ones.
        /// </summary>
        public static LogEvent WithTemplateAndProperties(this LogEvent logEvent, MessageTemplate template, ImmutableArray<LogEventProperty> properties)
        {
            return new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, template, properties);
        }

        public static LogEvent WithTemplateAndProperties(this LogEvent logEvent, MessageTemplate template, IEnumerable<KeyValuePair<string, LogEventPropertyValue>> properties)
        {
            var propsImmutable = properties.ToImmutableArray(p => new LogEventProperty(p.Key, p.Value));

            return new LogEvent(logEvent.Timestamp, logEvent.Level, logEvent.Exception, template, propsImmutable);
        }

        public static string GetLogPropertyValueToString(this LogEvent log, string propertyKey)
        {
            if (TryGetLogPropertyValueToString(log, propertyKey, out var result))
                return result;

            return null;
        }

        public static T? TryGetLogPropertyStruct<T>(this LogEvent log, string propertyKey, Func<object, T?> fnTryParse)
            where T : struct
        {
            // The parser is called only with a non-null scalar value; a missing or non-scalar
            // property returns null without calling it.
            if (TryGetLogPropertyValueObject(log, propertyKey, out var value))
                return fnTryParse(value);

            return null;
        }

        public static bool TryGetLogPropertyValueToString(this LogEvent logEvent, string propertyKey, [NotNullWhen(true)] out string value)
        {
            if (logEvent.TryGetLogPropertyValueObject(propertyKey, out var valueObj))
            {
                var valueStr = valueObj?.ToString();

                // A value whose text is null or empty counts as a failure, so callers never get an
                // empty string back.
                if (!valueStr.IsNullOrEmpty())
                {
                    value = valueStr;
                    return true;
                }
            }
            value = null;
            return false;
        }

        public static bool TryGetLogPropertyValueObject(this LogEvent logEvent, string propertyKey, [NotNullWhen(true)] out object value)
        {
            if (logEvent.Properties.TryGetValue(propertyKey, out var valueScalar))
            {
                // Only ScalarValue properties count; structure, sequence or dictionary values, and
                // scalars holding null, all report false.
                if (valueScalar is ScalarValue sv)
                {
                    value = sv.Value;
                    return value != null;
                }
            }

            value = null;
            return false;
        }

        public static LogEvent WithProperties(this LogEvent exist, IEnumerable<LogEventProperty> props)
        {
            return new LogEvent(exist.Timestamp, exist.Level, exist.Exception, exist.MessageTemplate, props);
        }

        public static ImmutableList<LogEventProperty> GetPropertyValuesWithFilter(this LogEvent logEvent, Func<KeyValuePair<string, LogEventPropertyValue>, bool> fnKeep)
        {
            // The delegate receives each name-value pair and returns true to keep it; the kept
            // pairs become new LogEventProperty entries.
            return Enumerable.Where<KeyValuePair<string, LogEventPropertyValue>>(logEvent.Properties, fnKeep).ToImmutableList(x => new LogEventProperty(x.Key, x.Value));
        }

        static LogEvent _WithLevel(LogEvent logEvent, LogEventLevel level)
        {
            // Used by the level methods only when the level actually changes.
            return new LogEvent(logEvent.Timestamp, level, logEvent.Exception, logEvent.MessageTemplate, _GetLogEventPropertyValues(logEvent));
        }

        static ImmutableList<LogEventProperty> _GetLogEventPropertyValues(LogEvent logEvent)
        {
            return logEvent.Properties.ToImmutableList(x => new LogEventProperty(x.Key, x.Value));
        }
    }
}
