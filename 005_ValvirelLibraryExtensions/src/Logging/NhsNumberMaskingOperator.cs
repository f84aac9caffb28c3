/*
 * Finds 3-3-4 digit groups in log text and replaces them with a fixed marker, but only when the
 * matched digits also pass the NHS number structure check.
 */
using System.Text.RegularExpressions;
using Serilog.Enrichers.Sensitive;

namespace Valvirel.Library.Extensions.Logging
{
    /// <summary>
    /// Masks text that looks like an NHS number and has a valid NHS number structure
    /// </summary>
    public class NhsNumberMaskingOperator : RegexMaskingOperator
    {
        /// <summary>
        /// Digit groups may be split by one space or hyphen; the lookarounds reject matches
        /// touching further digits, decimals, hyphens or word characters.
        /// </summary>
        private const string NhsRegex = @"(?<!\d\s*|\d\.|-|[a-zA-BD-Z]|^(nhs-number\%7)C)\d\d\d[ -]?\d\d\d[ -]?\d\d\d\d(?!\s*\d|\.\d|\w|-)"; 
        private const string MaskText = "***MASKED_SUSPECTED_NHS_NUMBER***";
        
        public NhsNumberMaskingOperator() : base(NhsRegex)
        {
        }

        public NhsNumberMaskingOperator(RegexOptions options) : base(NhsRegex, options)
        {
        }

        protected override bool ShouldMaskMatch(Match match)
        {
            return base.ShouldMaskMatch(match) && match.Success && NhsNumberHelper.IsValidNhsNumberStructureFromDisplay(match.Value);
        }

        /// <summary>
        /// Both overloads ignore the given mask and return the fixed marker.
        /// </summary>
        protected override string PreprocessMask(string mask)
        {
            return MaskText;
        }
        
        protected override string PreprocessMask(string mask, Match match)
        {
            return MaskText;
        }
    }
}
