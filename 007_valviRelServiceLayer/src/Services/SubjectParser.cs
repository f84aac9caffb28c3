/*
 * Tells whether an email subject has one of two NHS-number subject formats, using a single
 * case-insensitive regular expression built once per instance.
 */
using System.Text.RegularExpressions;

namespace valviRel.ServiceLayer.Services
{
    public class SubjectParser : ISubjectParser
    {
        private const string _subjectPattern = @"^(?:\[URGENT\] )?(?:[a-zA-Z]*, )?NHS No (?:\d{3}[\s-]\d{3}[\s-]\d{4}|\d{10}|Unknown)$";
        private const string _alternativeSubjectPattern = @"^Request concerning patient with NHS No. (\d{3}[\s-]\d{3}[\s-]\d{4}|\d{10}|Unknown)$";

        /// <summary>
        /// The two anchored patterns are joined with alternation. For example, both "[URGENT]
        /// Smith, NHS No 123 456 7890" and "Request concerning patient with NHS No. Unknown" match.
        /// </summary>
        private readonly Regex _subjectPatterns = new Regex(
            $"({_subjectPattern})|({_alternativeSubjectPattern})",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

        public bool IsValvirelSubject(string subject)
        {
            return _subjectPatterns.IsMatch(subject);
        }
    }
}
