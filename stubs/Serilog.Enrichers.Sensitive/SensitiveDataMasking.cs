// Stand-in for the Serilog.Enrichers.Sensitive package, which no registry here serves. Written from
// its callers in 005_ValvirelLibraryExtensions/src/Logging: an enricher that masks sensitive log
// event property values (by property name, and by masking operators run over string values, nested
// structures and sequences included). It does not rewrite the message template text itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog.Enrichers.Sensitive
{
    public enum MaskingMode
    {
        Globally
    }

    public class MaskingResult
    {
        public bool Match { get; set; }
        public string Result { get; set; }
    }

    public interface IMaskingOperator
    {
        MaskingResult Mask(string input, string mask);
    }

    /// <summary>Replaces each match of a pattern with the mask.</summary>
    public abstract class RegexMaskingOperator : IMaskingOperator
    {
        private readonly Regex _regex;

        protected RegexMaskingOperator(string regexString) : this(regexString, RegexOptions.None)
        {
        }

        protected RegexMaskingOperator(string regexString, RegexOptions options)
        {
            _regex = new Regex(regexString, options);
        }

        public MaskingResult Mask(string input, string mask)
        {
            var matched = false;
            var result = _regex.Replace(input, match =>
            {
                if (!ShouldMaskMatch(match)) return match.Value;
                matched = true;
                return PreprocessMask(mask, match);
            });
            return new MaskingResult { Match = matched, Result = matched ? result : input };
        }

        protected virtual bool ShouldMaskMatch(Match match) => true;

        protected virtual string PreprocessMask(string mask) => mask;

        protected virtual string PreprocessMask(string mask, Match match) => PreprocessMask(mask);
    }

    public class EmailAddressMaskingOperator : RegexMaskingOperator
    {
        public EmailAddressMaskingOperator()
            : base(@"[A-Za-z0-9._%+'-]+@[A-Za-z0-9.-]+\.[A-Za-z]{2,}", RegexOptions.IgnoreCase)
        {
        }
    }

    public class SensitiveDataEnricherOptions
    {
        public MaskingMode Mode { get; set; } = MaskingMode.Globally;
        public string MaskValue { get; set; } = "***MASKED***";
        public List<IMaskingOperator> MaskingOperators { get; set; } = new List<IMaskingOperator>();
        public List<string> MaskProperties { get; set; } = new List<string>();
        public List<string> ExcludeProperties { get; set; } = new List<string>();
    }

    public class SensitiveDataEnricher : ILogEventEnricher
    {
        private readonly SensitiveDataEnricherOptions _options;

        public SensitiveDataEnricher(SensitiveDataEnricherOptions options) => _options = options;

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            foreach (var property in logEvent.Properties.ToList())
            {
                if (_IsExcluded(property.Key)) continue;
                var masked = _Mask(property.Key, property.Value);
                if (!ReferenceEquals(masked, property.Value))
                {
                    logEvent.AddOrUpdateProperty(new LogEventProperty(property.Key, masked));
                }
            }
        }

        private bool _IsExcluded(string name) =>
            _options.ExcludeProperties.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Returns the same instance when nothing was masked.</summary>
        private LogEventPropertyValue _Mask(string name, LogEventPropertyValue value)
        {
            if (name != null && _options.MaskProperties.Any(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase)))
            {
                return new ScalarValue(_options.MaskValue);
            }

            switch (value)
            {
                case ScalarValue { Value: string text }:
                    var result = text;
                    foreach (var op in _options.MaskingOperators)
                    {
                        var masking = op.Mask(result, _options.MaskValue);
                        if (masking.Match) result = masking.Result;
                    }
                    return result == text ? value : new ScalarValue(result);
                case StructureValue structure:
                    var properties = structure.Properties
                        .Select(p => _IsExcluded(p.Name) ? p : new LogEventProperty(p.Name, _Mask(p.Name, p.Value)))
                        .ToList();
                    return properties.Where((p, i) => !ReferenceEquals(p.Value, structure.Properties[i].Value)).Any()
                        ? new StructureValue(properties, structure.TypeTag)
                        : value;
                case SequenceValue sequence:
                    var elements = sequence.Elements.Select(e => _Mask(null, e)).ToList();
                    return elements.Where((e, i) => !ReferenceEquals(e, sequence.Elements[i])).Any()
                        ? new SequenceValue(elements)
                        : value;
                default:
                    return value;
            }
        }
    }

    public static class SensitiveDataMaskingExtensions
    {
        public static LoggerConfiguration WithSensitiveDataMasking(
            this LoggerEnrichmentConfiguration loggerConfiguration,
            Action<SensitiveDataEnricherOptions> configure)
        {
            var options = new SensitiveDataEnricherOptions();
            configure?.Invoke(options);
            return loggerConfiguration.With(new SensitiveDataEnricher(options));
        }
    }
}
