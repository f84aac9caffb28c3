/*
 * Finds, reads and rewrites XML elements inside raw strings with regular expressions, without
 * parsing the XML. Each instance holds one element name, and each static method builds a throwaway
 * instance for a single call. Matching ignores case and lets '.' cross newlines. Element content
 * is matched lazily, so when an element contains another element of the same name, the first
 * closing tag ends the match. The element name goes into the patterns unescaped, so any regex
 * metacharacters in it are read as pattern syntax.
 */
namespace valviRel.SystemProvider.GPSoC.Helpers
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// RegexHelper for simple XML retrieval from ALTATEC
    /// </summary>
    public class RegexHelper
    {
        /// <summary>
        /// Matches the exact name followed by any attributes, then the shortest content up to the
        /// closing tag. The lookahead stops a word character, '.', ':' or '-' from following the
        /// name. For the name Code, it matches &lt;Code a="1"&gt;X&lt;/Code&gt; but not
        /// &lt;CodeType&gt;X&lt;/CodeType&gt;.
        /// </summary>
        private const string _elementWithValueFormattedRegexPattern = "<{0}(?![\\w.:-])[^>]*>.*?</{0}>";

        /// <summary>
        /// Matches only the self-closing form with optional spaces, such as &lt;Code/&gt; or
        /// &lt;Code /&gt;. A self-closing tag that has attributes does not match.
        /// </summary>
        private const string _emptyElementFormattedRegexPattern = "<{0}[ ]*/>";

        /// <summary>
        /// Run against an element that has already matched, to recover its real opening tag with
        /// its attributes.
        /// </summary>
        private const string _openTagFormattedRegexPattern = "<{0}[^>]*>";

        private const RegexOptions _options = RegexOptions.Singleline | RegexOptions.IgnoreCase;

        private readonly string _elementName;

        public RegexHelper(string elementName)
        {
            _elementName = elementName;
        }

        public static bool Replace(string elementName, ref string originalString, string replacementValue)
        {
            return new RegexHelper(elementName).Replace(ref originalString, replacementValue);
        }

        /// <summary>
        /// Tries the element with content first and the self-closing form second. If neither is
        /// found, it returns false and leaves the string unchanged.
        /// </summary>
        public bool Replace(ref string originalString, string replacementValue)
        {
            var elementRegex = new Regex(string.Format(_elementWithValueFormattedRegexPattern, _elementName), _options);
            var match = elementRegex.Match(originalString);

            var hasValue = true;

            if (!match.Success)
            {
                var emptyElementRegex = new Regex(string.Format(_emptyElementFormattedRegexPattern, _elementName), _options);
                match = emptyElementRegex.Match(originalString);

                if (!match.Success)
                {
                    return false;
                }

                hasValue = false;
            }

            // A self-closing match is rewritten as a bare open and close pair, so <Code/> with the
            // value X becomes <Code>X</Code>.
            string startString = "<" + _elementName + ">";
            if (hasValue)
            {
                var openTagRegex = new Regex(string.Format(_openTagFormattedRegexPattern, _elementName), _options);
                Match openTagMatch = openTagRegex.Match(match.Value);

                if (openTagMatch.Success)
                {
                    startString = openTagMatch.Value;
                }
            }

            string endString = "</" + _elementName + ">";
            string replacement = startString + replacementValue + endString;
            // string.Replace substitutes every occurrence of the matched text, so identical copies
            // of the element elsewhere in the string are rewritten too.
            originalString = originalString.Replace(match.Value, replacement);

            return true;
        }

        public static string GetValue(string elementName, string originalString)
        {
            return new RegexHelper(elementName).GetValue(originalString);
        }

        public string GetValue(string originalString)
        {
            var elementRegex = new Regex(string.Format(_elementWithValueFormattedRegexPattern, _elementName), _options);
            var match = elementRegex.Match(originalString);

            // A missing element and a self-closing element both give an empty string, the same as
            // an element with empty content.
            if (!match.Success)
            {
                return string.Empty;
            }

            string startString = "<" + _elementName + ">";
            var openTagRegex = new Regex(string.Format(_openTagFormattedRegexPattern, _elementName), _options);
            Match openTagMatch = openTagRegex.Match(match.Value);

            if (openTagMatch.Success)
            {
                startString = openTagMatch.Value;
            }

            string endString = "</" + _elementName + ">";

            // Removes every copy of the open and close tags from the match and then trims. For
            // example, <Code a="1"> X </Code> gives X.
            return match.Groups[0].Value.Replace(startString, string.Empty).Replace(endString, string.Empty).Trim();
        }

        public static string GetXmlString(string elementName, string originalString)
        {
            return new RegexHelper(elementName).GetXmlString(originalString);
        }

        public string GetXmlString(string originalString)
        {
            var elementRegex = new Regex(string.Format(_elementWithValueFormattedRegexPattern, _elementName), _options);
            Match match = elementRegex.Match(originalString);

            if (!match.Success)
            {
                return string.Empty;
            }
            else
            {
                // The first whole element, tags included.
                return match.Value;
            }
        }

        public static MatchCollection SplitByXmlString(string elementName, string originalString)
        {
            return new RegexHelper(elementName).SplitByXmlString(originalString);
        }

        public MatchCollection SplitByXmlString(string originalString)
        {
            var elementRegex = new Regex(string.Format(_elementWithValueFormattedRegexPattern, _elementName), _options);
            // Each match is one whole element; the matches do not overlap and come in document
            // order.
            return elementRegex.Matches(originalString);
        }
    }
}
