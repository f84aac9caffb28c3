using System.Text.RegularExpressions;
using Serilog;

namespace Valvirel.Library.Extensions
{
    public static class UkPostCodeHelper
    {
        private const string _outcodePattern = 
            @"[A-Z]\d\d?|[A-Z][A-Z]\d\d?|[A-Z]\d[A-Z]|[A-Z][A-Z]\d[A-Z]";
        // alpha part of numeric-alpha-alpha, or numeric-alpha or
        // alpha-numeric is optional
        private const string _incodePatternPrefix = @"\d[A-Z]?[A-Z]?";
        private static readonly Regex _validPostCode = 
            new Regex("^("+_outcodePattern+")("+_incodePatternPrefix+")$");
        private static readonly Regex _nonDigitOrWhitespace = new Regex( @"[^0-9\s]") ;
        private static readonly Regex _digits = new Regex(@"\d");

        /// <summary>
        /// Output is the outcode and incode separated by one space, for example "eh1 1aa" becomes
        /// "EH1 1AA". Input of four characters or fewer passes through without checks, as a
        /// postcode prefix.
        /// </summary>
        public static WrappedResult<string> NormalizePostCode(string source)
        {
            if (source.IsNullEmptyOrWhiteSpace())
                return WrappedResult.Fail<string>("Blank value", null);
            // normalizing accented characters and converting to
            // upper case. Partly to be consistent, but also
            // because .Normalize seems to break that we have this
            // single method to normalize.
            var candidate = source.Trim().Normalize().ToUpperInvariant();
            // is the postcode valid?  If the length is 5 or
            // shorter it may not be (e.g. EH1 1) and we
            // need to detect that case.
            string result = candidate.Length > 4
                ? _SplitValidPostCodePrefix(candidate)
                : candidate;
            if (result == null)
            {
                // The failure message holds only the shape of the input, with letters as A and
                // digits as N, so the real value never reaches the message.
                return WrappedResult.Fail<string>($"Not a UK postcode/prefix: {_AsStructure(source)}", null);
            }

            return WrappedResult.Create(result);
        }

        public static string ToStructureOnly(string input)
        {
            if (input == null) return null;
            return _AsStructure(input);
        }

        private static string _SplitValidPostCodePrefix(string input)
        {
            // need to remove spaces in order to match outcode regex,
            // which seems robust to only outcode/postfix format
            var match = _validPostCode.Match(input.ReplaceWhitespace(""));
            // Group 1 is the outcode and group 2 is the incode prefix. Spaces were already
            // stripped, so the split comes from the patterns alone.
            if (match.Success)
            {
                var outcode = match.Groups[1];
                var incode = match.Groups[2];
                return $"{outcode} {incode}";
            }

            return null;
        }

        /// <summary>
        /// Non-digits other than whitespace become A first, then digits become N. For example "EH1
        /// 1AA" becomes "AAN NAA".
        /// </summary>
        private static string _AsStructure(string input)
        {
            // have to use replace if using regex w/replacements
            return _digits.Replace(_nonDigitOrWhitespace.Replace(input, "A"), "N");
        }
    }
}
