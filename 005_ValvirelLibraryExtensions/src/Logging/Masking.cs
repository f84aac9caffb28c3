/*
 * Registers Serilog's sensitive-data masking enricher with a fixed set of property names to mask,
 * two default operators (email and NHS number) plus any operators the caller supplies, and a set
 * of property names to leave unmasked. Each list comes from a property that builds a new list on
 * every read, so one call's additions never carry into another.
 */
using System.Collections.Generic;
using Serilog;
using Serilog.Configuration;
using Serilog.Enrichers.Sensitive;

namespace Valvirel.Library.Extensions.Logging
{
    public static class Masking
    {
        public static LoggerConfiguration ApplyMasking(this LoggerEnrichmentConfiguration loggerEnrichmentConfiguration, IEnumerable<IMaskingOperator> maskingOperators = null)
        {
            return loggerEnrichmentConfiguration.WithSensitiveDataMasking(o =>
            {
                o.MaskProperties = _GetAllProperties;
                o.MaskingOperators = _GetAllOperators;
                if (maskingOperators != null)
                {
                    // Added after the defaults, so the caller's operators run alongside the two
                    // built-in ones rather than replacing them; a null argument keeps just the
                    // defaults.
                    o.MaskingOperators.AddRange(maskingOperators);
                }

                o.ExcludeProperties = _GetExcludedProperties;
                // Masks every event, not only those logged inside an explicitly opened sensitive
                // area.
                o.Mode = MaskingMode.Globally;
            });
        }
        
        /// <summary>
        /// A list of property keys in Structured Logging that we know contain sensitive information
        /// </summary>
        private static List<string> _GetAllProperties => new List<string>
        {
            "nhsnumber",
            "email",
            "firstname",
            "lastname",
            "surname",
            "callingname",
            "gender",
            "mobilenumber",
            "phonenumber",
            "dateofbirth"
        };
        
        private static List<IMaskingOperator> _GetAllOperators => new List<IMaskingOperator>
        {
            new EmailAddressMaskingOperator(),
            new NhsNumberMaskingOperator()
        };

        private static List<string> _GetExcludedProperties => new List<string>()
        {
            "unmaskedmobile",
            "unmaskedemail",
            "unmaskedemailaddress",
            "unmaskedemailaccount",
            "unmaskedmessage",
            "unmaskedmessageid"
        };

    }
}
