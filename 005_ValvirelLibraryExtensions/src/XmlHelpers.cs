using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Serilog.Events;
using Log = Serilog.Log;

namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Strips characters that XML 1.0 cannot carry, and converts between XML and typed objects.
    /// </summary>
    public static class XMLHelpers
    {
        //see https://learn.microsoft.com/en-gb/dotnet/standard/base-types/character-encoding?redirectedfrom=MSDN#do-not-parse-certain-control-characters
        public static readonly Regex InvalidXmlCharacterRegex = new Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]" // Invalid surrogate pair missing the high surrogate
            + @"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])" // Invalid surrogate pair missing the low surrogate
            + @"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]" // Other unwanted/invalid characters and codepoints,
            ,RegexOptions.Compiled
        );
        
        /// <summary>
        /// Remove invalid XML characters
        /// </summary>
        /// <param name="text">The text to sanitise</param>
        /// <returns>The text without invalid XML characters</returns>
        public static string ReplaceInvalidXmlCharacters(string text)
        {
            if (text == null)
            {
                return text;
            }

            // Matching first lets text with no matches return unchanged, with nothing logged.
            var matchingCharacters = InvalidXmlCharacterRegex.Matches(text);
            if (matchingCharacters.Count == 0)
            {
                return text;
            }

            var invalidCharacters = new StringBuilder();
            foreach (Match m in matchingCharacters)
            {
                invalidCharacters.Append(m.Value);
            }
            
            // The removed characters themselves are written to the log, joined in match order.
            Log.Information("Replaced {InvalidCharacterCount} ({InvalidCharacters}) invalid characters with {ReplacedWith}",
                matchingCharacters.Count,
                invalidCharacters.ToString(),
                "");
            
            // This runs the regex a second time. Matches are deleted, not substituted, so the
            // result can be shorter than the input.
            return InvalidXmlCharacterRegex.Replace(text, "");
        }

        /// <summary>
        /// Convert XML string to class of requested type
        /// </summary>
        /// <typeparam name="T">The class of xml to convert to</typeparam>
        /// <param name="xml">The string representation of the xml data</param>
        /// <param name="context">A description of the calling method</param>
        /// <returns>XML of the requested type</returns>
        public static T GetClassFromString<T>(this string xml, string context) where T : class
        {
            // Null or empty input gives null rather than a serializer error.
            if (string.IsNullOrEmpty(xml))
            {
                return default;
            }
            var type = typeof(T);
            return PerformSafe.Perform(() =>
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(type);
                return (T)xmlSerializer.Deserialize(new StringReader(xml));
            }, $"{context}: Could not get XML for type {type.FullName} from string. " +
               $"Xml is valid: {_IsValidXmlString(xml)} with invalid string of {_GetInvalidString(xml)}", LogEventLevel.Error);
        }

        /// <summary>
        /// Convert XML node to class of requested type
        /// </summary>
        /// <typeparam name="T">The class of xml to convert to</typeparam>
        /// <param name="node">The xml data</param>
        /// <param name="context">A description of the calling method</param>
        /// <returns>XML of the requested type</returns>
        public static T GetClassFromNode<T>(this XmlNode node, string context) where T : class
        {
            if (node == null)
            {
                return default;
            }
            var type = typeof(T);
            return PerformSafe.Perform(() =>
            {
                var xmlSerializer = new System.Xml.Serialization.XmlSerializer(type);
                return (T)xmlSerializer.Deserialize(new XmlNodeReader(node));

            }, $"{context}: Could not get XML for type {type.FullName} from node", LogEventLevel.Error);
        }

        /// <summary>
        /// XmlConvert.IsXmlChar rejects each surrogate half, so a valid surrogate pair also shows
        /// up in this output.
        /// </summary>
        private static string _GetInvalidString(string xml)
        {
            return new string(xml.Where(ch => !XmlConvert.IsXmlChar(ch)).ToArray());
        }

        /// <summary>
        /// Any exception from VerifyXmlChars is reported as false, never rethrown.
        /// </summary>
        private static bool _IsValidXmlString(string text)
        {
            try {
                XmlConvert.VerifyXmlChars(text);
                return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Convert class to XML string
        /// </summary>
        /// <typeparam name="T">The class of xml to convert from</typeparam>
        /// <param name="xmlclass">The class to convert to xml</param>
        /// <returns>XML in string format</returns>
        public static string GetStringFromClass<T>(this T xmlclass, bool omitXmlDeclaration = false) where T : class
        {
            // Null gives an empty string, unlike the two Get methods, which return null.
            if (xmlclass == null) {
                return string.Empty;
            }
            return PerformSafe.PerformWithDefault(() => {
                var writer = new StringWriter();
                var xmlser = new System.Xml.Serialization.XmlSerializer(typeof(T));
                if (omitXmlDeclaration)
                {
                    // The declaration can only be dropped through XmlWriterSettings. The plain
                    // overload below always writes one.
                    var xmlWriter = XmlWriter.Create(writer, new XmlWriterSettings {OmitXmlDeclaration = true});
                    xmlser.Serialize(xmlWriter, xmlclass);
                }
                else
                {
                    xmlser.Serialize(writer, xmlclass);    
                }

                // StringWriter reports UTF-16, so any declaration written here names utf-16.
                return writer.ToString();
            }, string.Empty, "Could not convert string to XML", LogEventLevel.Error);
        }
    }
}
