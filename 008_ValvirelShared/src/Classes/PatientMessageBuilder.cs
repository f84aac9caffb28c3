/*
 * Builds the plain-text lines of outgoing patient messages, and later strips chosen link lines
 * back out of a stored message body. PatientMessageBuilder's Build methods return single lines or
 * sections, mostly a fixed lead-in plus a URL. Several return null on missing input so that
 * RenderMessageSections and GenerateLinkSectionWithNewlineSpacing drop them. The
 * WithConversationRemoved methods match whole lines against patterns built from the same lead-in
 * texts, so lead-ins and removal patterns must stay in step. SanitisedPatientMessageBuilder splits
 * a body on '\n', applies the chosen removals in call order, and collapses blank-line runs in
 * Build.
 */
using Valvirel.Library.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Immutable;

namespace valviRel.Shared.Classes
{
    public static class PatientMessageBuilder
    {
        // Intentionally saying portal and link as must stay the same as SMS
        private const string _viewDocumentSinglePatientPortal = "To view your attachment, please follow this link";
        /// <summary>
        /// The portal lead-ins have no trailing colon because BuildDocumentLinksSignOffForPortal
        /// appends ": ". The removal method matches that colon form through its own literal
        /// strings.
        /// </summary>
        private const string _viewDocumentManyPatientPortal   = "To view your attachments, please follow this link";

        /// <summary>
        /// These and the legacy texts below are not built in this class; they appear only as
        /// patterns in WithConversationRemovedDocumentsLinks, which strips such lines from stored
        /// bodies.
        /// </summary>
        private const string _viewDocumentSingle = "To view your document, please follow this link within 28 days:";
        private const string _viewDocumentMany   = "To view your documents, please follow this link within 28 days:";
        // Note that LegacyDocument link sms payloads remain forever unless supressed so probably never required to be removed.
        private const string _legacyViewDocumentSingle     = "Please view your document here (link will expire in 28 days):";
        private const string _legacyViewDocumentMany       = "Please view your documents here (links will expire in 28 days):";
        private const string _legacyYouNeedInternetOnPhone = "You'll need internet on your phone (or you can open the link on a computer). If you cannot open it, please contact us.";

        private const string _respondOrViewDocumentSingleLink = "To RESPOND or VIEW ATTACHMENTS, please follow this link:";

        /// <summary>
        /// Lines are joined with '\n' alone, which is the same separator
        /// SanitisedPatientMessageBuilder splits on, so built bodies split back into the same
        /// lines.
        /// </summary>
        private const char   _newlineSep       = '\n';
        private const string _doubleNewlineSep = "\n\n";

        private const string _videoLinkStart           = "To join, please follow this link:";
        private const string _floreyLinkTextStart      = "Please complete this questionnaire:";
        private const string _patientResponseLinkTextStart = "TO RESPOND, please follow this link:";

        private const string _selfBookToBook       = "To book";
        private const string _selfBookToRespond    = "To respond";
        private const string _selfBookExpireTemplate   = "(Expires in X days)";

        public const string ConversationLinkPrefix = "p-";

        public static string BuildPatientAdviceLine(
            string name,
            string url) {
            // Both parts are required; the result is two lines, the advice name and then the URL.
            if (name.IsNullOrEmpty() || url.IsNullOrEmpty()) {
                return null;
            }

            return 
                "NHS UK Advice: " +
                name +
                _newlineSep +
                url;
        }

        public static string BuildDocumentLinksSignOffForPortal(
            string documentLink,
            int numberOfDocuments) {

            // Zero documents give null, so RenderMessageSections drops the section. A count of 1
            // gives the singular text, and any other count gives the plural: 2 with a URL gives
            // "To view your attachments, please follow this link: <url>".
            if (numberOfDocuments == 0) {
                return null;
            }

            return BuildDocumentCallToAction(numberOfDocuments) + ": " + documentLink;
        }

        public static string BuildDocumentCallToAction(
            int numberOfDocuments) {

        return
            numberOfDocuments == 1
                ? _viewDocumentSinglePatientPortal
                : _viewDocumentManyPatientPortal;
            }

        /// <summary>
        /// A non-blank URL always wins over the time. The time is used only when there is no URL,
        /// and null is returned when neither is present.
        /// </summary>
        public static string BuildVideoLinkLine(
            string videoUrl,
            DateTimeOffset? videoTime = default(DateTimeOffset?)) {

            // Priority on urls as we can't always render times
            // (e.g. if sessions not scheduled within 2 minute block or not on the hour)
            if (!videoUrl.IsNullEmptyOrWhiteSpace()) {
                return _videoLinkStart + " " + videoUrl;
            }

            if (videoTime.HasValue) {
                
                string timeDate = videoTime.Value.Date.ToLongDateWithDaySuffix();
                // "hh:mm tt" is a 12-hour clock with the current culture's AM/PM designator, so
                // 14:05 renders as "02:05 PM" under an English culture. The offset value's own
                // clock time is used, not a converted one.
                string timeStr = videoTime.Value.ToString("hh:mm tt");

                return $"Date: {timeDate}{_newlineSep}Time: {timeStr}{_newlineSep}You will receive a link to the Video Consult approximately {18} hours before the appointment.";
            }

            return null;
        }

        public static string BuildSelfBookLinkCallToAction(bool allowRespond) {
            return
                allowRespond
                    ? _selfBookToRespond
                    : _selfBookToBook;
        }

        /// <summary>
        /// Every "X" in the template is replaced, so 7 gives "(Expires in 7 days)".
        /// WithConversationRemovedSelfBookLink later matches this line with its "(Expires in"
        /// pattern.
        /// </summary>
        public static string BuildSelfBookLinkDescription(int expiryInDays) {
            return
                _selfBookExpireTemplate
                    .Replace("X", expiryInDays.ToString());
        }

        public static string BuildSelfBookLinkLine(
            string selfBookBookingUrl,
            bool allowRespond,
            int expiryInDays) {

            // With allowRespond false, a URL and 7 days, the result is "To book: <url>\n(Expires
            // in 7 days)". The call to action followed by ": " is what the "To book:" and "To
            // respond:" removal patterns expect.
            string callToAction = BuildSelfBookLinkCallToAction(allowRespond);
            string description  = BuildSelfBookLinkDescription(expiryInDays);

            return
                callToAction +
                ": " +
                selfBookBookingUrl +
                _newlineSep +
                description;
        }

        public static string BuildFloreyTextLinkLine(string floreyUrl) {
            // Only null returns null; an empty URL still yields the lead-in text with nothing
            // after it.
            if (floreyUrl == null) {
                return null;
            }

            return _floreyLinkTextStart + " " + floreyUrl;
        }

        public static string BuildPatientResponseTextLinkLine(string patientPortalUrl) {
            if (patientPortalUrl == null) {
                return null;
            }

            return _patientResponseLinkTextStart + " " + patientPortalUrl;
        }

        public static string BuildPatientResponseAndDocumentSingleLinkLine(string patientPortalUrl) {
            if (patientPortalUrl == null) {
                return null;
            }

            return _respondOrViewDocumentSingleLink + " " + patientPortalUrl;
        }

        /// <summary>
        /// Folds into an ImmutableList and skips a blank line only when the last kept line is also
        /// blank. ["a", "", "", "b"] becomes ["a", "", "b"], and a leading run of blanks shrinks to
        /// one.
        /// </summary>
        public static IEnumerable<string> WithoutMultiLineSpace(string[] lines) {
            // Preserve only single space lines i.e a section separator
            return lines.Aggregate(
                ImmutableList<string>.Empty,
                (lst, l) =>
                    l.IsNullOrEmpty() && lst.Any() && lst.Last().IsNullOrEmpty() // Check to avoid repetition of empty lines
                        ? lst
                        : lst.Add(l));
        }

        /// <summary>
        /// Blank sections are dropped before joining, so ("a", null, "b") renders as "a\nb" with no
        /// empty line between.
        /// </summary>
        public static string RenderMessageSections(params string[] sections) {
            return string.Join(
                _newlineSep.ToString(),
                sections.WhereNot(x => x.IsNullOrEmpty()));
        }

        public static string GenerateLinkSectionWithNewlineSpacing(
            params string[] linkTexts) {
            ImmutableArray<string> nonEmpty =
                linkTexts
                    .WhereNot(x => x.IsNullOrEmpty())
                    .ToImmutableArray();

            // Returns null when every entry is blank, so callers can drop the section. ("L1",
            // null, "L2") gives "\nL1\n\nL2\n"; once joined with other sections, this leaves a
            // blank line between the links and around the block.
            if (!nonEmpty.Any()) {
                return null;
            }

            return _newlineSep +
                   string.Join(_doubleNewlineSep, nonEmpty) +
                   _newlineSep;
        }

        /// <summary>
        /// Removal works line by line. A line is dropped only when the whole line is the lead-in,
        /// one whitespace character and a URL, so a line with any other text on it survives.
        /// </summary>
        public static string[] WithConversationRemovedResponseLink(string[] lines) {
            return lines.WhereNot(
                l => Regex.IsMatch(
                    l,
                    _BuildConversationLinkPattern(_patientResponseLinkTextStart)))
                .ToArray();
        }

        public static string[] WithConversationRemovedQuestionnaireLink(string[] lines) {
            return lines.WhereNot(
                l => Regex.IsMatch(
                    l,
                    _BuildConversationLinkPattern(_floreyLinkTextStart)))
                .ToArray();
        }

        /// <summary>
        /// The expiry pattern has no ^ anchor, so any line that merely contains "(Expires in" is
        /// removed, not just the one BuildSelfBookLinkDescription writes.
        /// </summary>
        public static string[] WithConversationRemovedSelfBookLink(string[] lines) {
            return lines
                .WhereNot(l => Regex.IsMatch(l, _BuildConversationLinkPattern("To book:")))
                .WhereNot(l => Regex.IsMatch(l, _BuildConversationLinkPattern("To respond:")))
                .WhereNot(l => Regex.IsMatch(l, "\\(Expires in.*"))
                .ToArray();
        }

        public static string[] WithConversationRemovedResponseAndDocumentsSingleLink(string[] lines) {
            return lines.WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(_respondOrViewDocumentSingleLink)))
                .ToArray();
        }

        /// <summary>
        /// Covers the current, legacy and portal wordings, so bodies stored under any of them lose
        /// their document lines. The portal texts are written with the colon that
        /// BuildDocumentLinksSignOffForPortal adds.
        /// </summary>
        public static string[] WithConversationRemovedDocumentsLinks(string[] lines) {
            return lines
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(_viewDocumentSingle)))
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(_legacyViewDocumentSingle)))
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(_legacyViewDocumentMany)))
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(_viewDocumentMany)))
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(_viewDocumentSingle)))
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(
                            "To view your attachment, please follow this link:")))
                .WhereNot(
                    l => Regex.IsMatch(
                        l,
                        _BuildConversationLinkPattern(
                            "To view your attachments, please follow this link:")))
                .ToArray();
        }

        /// <summary>
        /// Regex.Escape makes the parentheses and dots in the lead-ins literal. The URL part allows
        /// only word characters, ':', '/', '.' and '-', so a link containing '?', '=' or '&amp;'
        /// does not match and its line is kept.
        /// </summary>
        private static string _BuildConversationLinkPattern(string linkStart) {
            return
                "^" +
                Regex.Escape(linkStart) +
                "\\s" +
                "[\\w:/.-]+" +
                "$";
        }

        private static string _RenderDateWithDaySuffix(DateTime date) {
            int day = date.Day;
            // "MMMM, yyyy" gives the full month name, a comma and the four-digit year, in the
            // current culture.
            string monthYearStr = date.ToString("MMMM, yyyy");

            string suffix;
            // Days 11, 12 and 13 take "th" before the last-digit rule is applied, so 12 gives
            // "12th" while 22 gives "22nd" and 23 gives "23rd".
            if (day == 11 || day == 12 || day == 13) {
                suffix = "th";

            } else {
                switch (day % 10) {
                    case 1:
                        suffix = "st";
                        break;
                    case 2:
                        suffix = "nd";
                        break;
                    case 3:
                        suffix = "rd";
                        break;
                    default:
                        suffix = "th";
                        break;
                }
            }

            return $"{day}{suffix} {monthYearStr}";
        }
    }

    /// <summary>
    /// Decorator around PatientMessageBuilder that allows incremental functional filtering of sections to suit differing render out contexts
    /// </summary>
    public class SanitisedPatientMessageBuilder {
        private const char   _newlineSep       = '\n';

        /// <summary>
        /// Each With call replaces this array with a filtered copy and returns the same instance,
        /// so calls chain and apply in order on one mutable builder.
        /// </summary>
        private string[] _lines;

        public SanitisedPatientMessageBuilder(string messageBody) {
            // messageBody must not be null. Splitting on '\n' matches the separator
            // PatientMessageBuilder joins with.
            _lines = messageBody.Split(_newlineSep);
        }

        public SanitisedPatientMessageBuilder WithoutEmailHeader() {
            _lines = PatientEmailBuilder.WithRemovedEmailHeader(_lines);
            return this;
        }

        public SanitisedPatientMessageBuilder WithoutPatientResponse() {
            _lines = PatientMessageBuilder.WithConversationRemovedResponseLink(_lines);
            return this;
        }

        public SanitisedPatientMessageBuilder WithoutQuestionnaire() {
            _lines = PatientMessageBuilder.WithConversationRemovedQuestionnaireLink(_lines);
            return this;
        }

        public SanitisedPatientMessageBuilder WithoutSelfBook() {
            _lines = PatientMessageBuilder.WithConversationRemovedSelfBookLink(_lines);
            return this;
        }

        public SanitisedPatientMessageBuilder WithoutResponseAndDocumentsSingleLink() {
            _lines = PatientMessageBuilder.WithConversationRemovedResponseAndDocumentsSingleLink(_lines);
            return this;
        }

        public SanitisedPatientMessageBuilder WithoutDocumentLinks() {
            _lines = PatientMessageBuilder.WithConversationRemovedDocumentsLinks(_lines);
            return this;
        }

        private void _WithoutMultiLineSpace() {
            _lines = PatientMessageBuilder.WithoutMultiLineSpace(_lines).ToArray();
        }

        public string Build() {
            // Blank-line runs are collapsed only here, after all removals, because removed link
            // lines can leave blank lines next to each other.
            _WithoutMultiLineSpace();
            return string.Join(_newlineSep.ToString(), _lines);
        }
    }
}
