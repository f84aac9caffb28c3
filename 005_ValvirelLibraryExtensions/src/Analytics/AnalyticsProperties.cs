/*
 * An immutable bag of analytics event data: typed properties, numeric metrics and "contextless"
 * properties, plus an optional context string. Every Add, Set and Create call returns a new
 * instance and leaves the old one unchanged, so a shared base such as Empty or a global-properties
 * set can be extended in different ways. The context is never written into stored keys. It is
 * applied only when reading, when GetProperties, GetPropertiesAsStrings, GetMetrics and
 * GetPropertyAsString turn each contextual key into "<title-cased context> - <key>". Contextless
 * properties always keep their raw keys. Values stay as objects until GetPropertiesAsStrings or
 * GetPropertyAsString turns them into strings through one shared converter.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Serilog;

namespace Valvirel.Library.Extensions.Analytics
{
    public class AnalyticsProperties
    {
        /// <summary>
        /// Null means no prefix. Because the prefix is applied on read, SetContext re-labels every
        /// contextual property and metric at once.
        /// </summary>
        private readonly string _context;
        private readonly ImmutableDictionary<string, object> _properties;
        private readonly ImmutableDictionary<string, double> _metrics;
        /// <summary>
        /// Never prefixed, and merged after the contextual properties in GetProperties. Metrics
        /// have no contextless equivalent.
        /// </summary>
        private readonly ImmutableDictionary<string, object> _contextlessProperties;

        private AnalyticsProperties() : this(ImmutableDictionary<string, object>.Empty,
            ImmutableDictionary<string, double>.Empty, ImmutableDictionary<string, object>.Empty, null)
        {
        }

        private AnalyticsProperties(
            ImmutableDictionary<string, object> properties,
            ImmutableDictionary<string, double> metrics,
            ImmutableDictionary<string, object> contextlessProperties,
            string context)
        {
            _properties = properties;
            _metrics = metrics;
            _contextlessProperties = contextlessProperties;
            _context = context;
        }

        /// <summary>
        /// Shared by all callers. No member changes an instance, so each addition to it produces a
        /// new object.
        /// </summary>
        public static AnalyticsProperties Empty { get; } = new AnalyticsProperties();

        /// <summary>
        /// Stores "eventVersion" as an int and "eventUserType" as the enum member's name string,
        /// through the Enum overload. It stores "userIsLoggedIn" as true only for
        /// EventUserLoggedInStatus.LoggedIn; any other status gives false.
        /// </summary>
        public static AnalyticsProperties CreateWithGlobalProperties(
            int eventVersion, EventUserType userType, EventUserLoggedInStatus loggedInStatus) =>
            Empty.AddContextlessProperty("eventVersion", eventVersion)
                .AddContextlessProperty("eventUserType", userType)
                .AddContextlessProperty("userIsLoggedIn", loggedInStatus == EventUserLoggedInStatus.LoggedIn);

        /// <summary>
        /// The default for desktop events: version 1, healthcare professional, logged in.
        /// </summary>
        public static AnalyticsProperties CreateWithGlobalProperties() =>
            CreateWithGlobalProperties(1, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

        /// <summary>
        /// A desktop event (healthcare professional, logged in) under the given schema version.
        /// </summary>
        public static AnalyticsProperties CreateWithGlobalProperties(int schemaVersion) =>
            CreateWithGlobalProperties(schemaVersion, EventUserType.HealthcareProfessional, EventUserLoggedInStatus.LoggedIn);

        /// <summary>
        /// The cast passes the enum's underlying number as the event version.
        /// </summary>
        public static AnalyticsProperties CreateWithGlobalProperties(
            EventVersionSchemaVersionId schemaVersion, EventUserType userType, EventUserLoggedInStatus loggedInStatus) =>
            CreateWithGlobalProperties((int)schemaVersion, userType, loggedInStatus);

        /// <summary>
        /// Unlike the three-argument form, this overload adds no "userIsLoggedIn" property.
        /// </summary>
        public static AnalyticsProperties CreateWithGlobalProperties(int eventVersion, EventUserType userType) =>
            Empty.AddContextlessProperty("eventVersion", eventVersion)
                .AddContextlessProperty("eventUserType", userType);

        /// <summary>
        /// Counts contextual and contextless properties together; metrics are not included.
        /// </summary>
        public int PropertiesCount => _properties.Count + _contextlessProperties.Count;

        public string GetPropertyAsString(string key)
        {
            // The raw key is looked up in the contextless set first. Only if that yields null are
            // the contextual properties searched by their prefixed key, so callers must pass the
            // full "<Context> - key" form to find them.
            var value = _contextlessProperties.TryGet(key)
                        ?? _properties.SingleOrDefault(kvp => _AddContext(kvp.Key) == key).Value;

            return _ConvertObjectToString(value);
        }

        /// <summary>
        /// ImmutableDictionary.AddRange throws if a contextless key equals a contextual key that
        /// has a different value. This can happen when no context is set and the same key was added
        /// both ways.
        /// </summary>
        public IDictionary<string, object> GetProperties() =>
            _AddContextToKeys(_properties)
                .AddRange(_contextlessProperties);

        /// <summary>
        /// Values are converted by _ConvertObjectToString, so MixpanelObject entries appear here
        /// with a null string.
        /// </summary>
        public IDictionary<string, string> GetPropertiesAsStrings() =>
            GetProperties().ToImmutableDictionary(
                x => x.Key,
                x => _ConvertObjectToString(x.Value)
            );

        /// <summary>
        /// Metrics get the same context prefix as contextual properties.
        /// </summary>
        public IDictionary<string, double> GetMetrics() => _AddContextToKeys(_metrics);

        /// <summary>
        /// Replaces the context; the stored dictionaries are reused as they are.
        /// </summary>
        public AnalyticsProperties SetContext(string context) =>
            new AnalyticsProperties(_properties, _metrics, _contextlessProperties, context);

        public AnalyticsProperties AddContextlessProperty(string key, string value) =>
            _AddContextlessProperty(key, value);

        public AnalyticsProperties AddContextlessProperty(string key, Enum value) =>
            _AddContextlessProperty(key, value?.ToString());

        public AnalyticsProperties AddContextlessProperty(string key, int? value) =>
            _AddContextlessProperty(key, value);

        public AnalyticsProperties AddContextlessProperty(string key, bool? value) =>
            _AddContextlessProperty(key, value);

        public AnalyticsProperties AddContextlessProperty(string key, Guid? value) =>
            _AddContextlessProperty(key, value);

        public AnalyticsProperties AddContextlessProperty(string key, double? value) =>
            _AddContextlessProperty(key, value);

        /// <summary>
        /// Each AddPropertyIfValueNotNull overload returns an equivalent copy when the value is
        /// null, so it can sit in a fluent chain without a branch.
        /// </summary>
        public AnalyticsProperties AddPropertyIfValueNotNull(string key, string value) => value != null
            ? _AddProperty(key, value)
            : _CreateAnalyticsPropertiesFromExisting();

        public AnalyticsProperties AddPropertyIfValueNotNull(string key, bool? value) =>
            value != null
                ? _AddProperty(key, value)
                : _CreateAnalyticsPropertiesFromExisting();

        public AnalyticsProperties AddPropertyIfValueNotNull(string key, int? value) =>
            value.HasValue
                ? _AddProperty(key, value)
                : _CreateAnalyticsPropertiesFromExisting();

        public AnalyticsProperties AddPropertyIfValueNotNull(string key, Guid? value) =>
            value.HasValue
                ? _AddProperty(key, value)
                : _CreateAnalyticsPropertiesFromExisting();

        public AnalyticsProperties AddPropertyIfValueNotNull(string key, double? value) =>
            value.HasValue
                ? _AddProperty(key, value)
                : _CreateAnalyticsPropertiesFromExisting();

        /// <summary>
        /// Stored already formatted as a round-trip "O" string, whereas
        /// AddProperty(DateTimeOffset?) stores the value itself and formats it only on read.
        /// </summary>
        public AnalyticsProperties AddPropertyIfValueNotNull(string key, DateTimeOffset? value) =>
            value.HasValue
                ? _AddProperty(key, value.Value.ToString("O"))
                : _CreateAnalyticsPropertiesFromExisting();

        public AnalyticsProperties AddPropertyIfValueNotNull(string key, Enum value) =>
            value != null
                ? AddProperty(key, value)
                : _CreateAnalyticsPropertiesFromExisting();

        /// <summary>
        /// Any other non-null object is wrapped in a MixpanelObject, which the string converter
        /// maps to null.
        /// </summary>
        public AnalyticsProperties AddPropertyIfValueNotNull(string key, object value) => value != null
            ? _AddProperty(key, new MixpanelObject {StructuredData = value})
            : _CreateAnalyticsPropertiesFromExisting();

        /// <summary>
        /// An empty collection leaves the content unchanged.
        /// </summary>
        public AnalyticsProperties AddPropertyIfHasElements(string key,
            ICollection<string> value) => value?.Count != 0
            ? _AddProperty(key, value)
            : _CreateAnalyticsPropertiesFromExisting();

        public AnalyticsProperties AddProperty(string key, string value) => _AddProperty(key, value);

        public AnalyticsProperties AddProperty(string key, Enum value) => _AddProperty(key, value?.ToString());

        public AnalyticsProperties AddProperty(string key, double? value) => _AddProperty(key, value);

        public AnalyticsProperties AddProperty(string key, int? value) => _AddProperty(key, value);

        public AnalyticsProperties AddProperty(string key,
            bool? value) => _AddProperty(key, value);

        public AnalyticsProperties AddProperty(string key, DateTimeOffset? value) => _AddProperty(key, value);

        public AnalyticsProperties AddProperty(string key, Guid value) => _AddProperty(key, value);

        public AnalyticsProperties AddProperty(string key, ICollection<string> value) => _AddProperty(key, value);

        /// <summary>
        /// Each enum value is stored as its ToString() text, so the result converts like any string
        /// collection.
        /// </summary>
        public AnalyticsProperties AddProperty<T>(string key,
            ICollection<T> value) where T : Enum =>
            _AddProperty(key, value.ToImmutableArray(x => x.ToString()));

        /// <summary>
        /// AddRange throws if a metric key already exists with a different value.
        /// </summary>
        public AnalyticsProperties AddMetrics(IDictionary<string, double> metrics) =>
            new AnalyticsProperties(_properties, _metrics.AddRange(metrics), _contextlessProperties, _context);

        public AnalyticsProperties AddMetric(string key, double value) =>
            new AnalyticsProperties(_properties, _metrics.Add(key, value), _contextlessProperties, _context);

        private AnalyticsProperties _AddContextlessProperty(string key,
            object value) =>
            new AnalyticsProperties(_properties, _metrics, _contextlessProperties.Add(key, value), _context);

        /// <summary>
        /// ImmutableDictionary.Add throws ArgumentException when the key is already present with a
        /// different value, so the same property cannot be set twice to different values.
        /// </summary>
        private AnalyticsProperties _AddProperty(string key, object value) =>
            new AnalyticsProperties(_properties.Add(key, value), _metrics, _contextlessProperties, _context);

        /// <summary>
        /// Builds a copy from the same dictionaries; its content equals the current instance.
        /// </summary>
        private AnalyticsProperties _CreateAnalyticsPropertiesFromExisting() =>
            new AnalyticsProperties(_properties, _metrics, _contextlessProperties, _context);

        private ImmutableDictionary<string, TProperty>
            _AddContextToKeys<TProperty>(ImmutableDictionary<string, TProperty> properties) =>
            _context != null ? properties.ToImmutableDictionary(x => _AddContext(x.Key), x => x.Value) : properties;

        /// <summary>
        /// With context "search" and key "Term", the result is "search" passed through ToTitleCase,
        /// then " - Term". With no context, the key is returned unchanged.
        /// </summary>
        private string _AddContext(string key) => _context != null ? _context.ToTitleCase() + " - " + key : key;

        [return: NotNullIfNotNullAttribute("value")]
        private static string _ConvertObjectToString(object value)
        {
            switch (value)
            {
                case null:
                    return null;
                case string asString:
                    return asString;
                case int _:
                case double _:
                case bool _:
                case Guid _:
                    return value.ToString();
                case DateTimeOffset asDateTimeWithOffset:
                    return asDateTimeWithOffset.ToString("O");
                // This also catches the ImmutableArray<string> built by the enum-collection
                // AddProperty, which is serialized with SerializeSimple.
                case ICollection<string> asStringCollection:
                    return asStringCollection.SerializeSimple();
                case MixpanelObject _:
                    // Structured data has no string form here, so it is reported as null rather
                    // than flattened.
                    return null;
                default:
                    // Unknown types are logged as errors but still emitted through their own
                    // ToString().
                    Log.Error("AnalyticsProperty value was of type {type} and there is no explicit string conversion for this type", value.GetType().FullName);
                    return value.ToString();
            }
        }
    }
}
