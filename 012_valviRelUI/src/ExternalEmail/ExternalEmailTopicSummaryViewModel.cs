/*
 * Builds a read-only list summary of one patient email conversation: unread badge, patient name,
 * sender and recipient, message count, a cleaned text preview and a formatted last-activity time.
 * Every value is computed once in the constructor, so a changed conversation needs a new instance.
 * Two summaries are equal when they share a case reference and subfolder, and the hash code uses
 * the same pair.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.ValueConverters;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ExternalEmail
{
    public class ExternalEmailTopicSummaryViewModel
    {
        /// <summary>
        /// Matches a salutation line, then an RE line with a name, a date such as 3-Jan-2020, and
        /// either the literal unknown-number text or a 3-3-4 digit number, plus any trailing
        /// newlines; under Multiline, ^ and $ match at any line start or end.
        /// </summary>
        private const string _headerPattern = @"^Dear .*?,\nRE: .*?, \d{1,2}-[a-zA-Z]{3}-\d{4}, (?:NHS No. Unknown|\d{3}-\d{3}-\d{4})$\n*";

        public ExternalEmailTopicSummaryViewModel(PatientEmailConversation emailConversation, Subfolder subfolder,
                                                  DateTimeOffset? lastActivity)
        {
            // An archived conversation always shows zero unread; otherwise unread emails and
            // unread events are summed, so 2 unread emails and 1 unread event give 3.
            var unreadMessageCount = !emailConversation.IsArchived
                                         ? emailConversation.Emails.Count(x => x.IsUnread) + emailConversation.Events.Count(x => x.IsUnread)
                                         : 0;

            // Takes the last email in array order for From and To, while the preview picks the
            // latest email by SentTime.
            var lastEmailMessage = emailConversation.Emails.LastOrDefault();

            // A zero count gives null rather than "0", so the badge has no text.
            BadgeDisplay = unreadMessageCount > 0 ? unreadMessageCount.ToString() : null;
            PatientName = emailConversation.Patient.PatientInfo.DisplayName;
            From = lastEmailMessage?.SenderName ?? String.Empty;
            To = lastEmailMessage?.RecipientName ?? String.Empty;
            EmailPreview = _GenerateEmailPreview(emailConversation);
            LastActivity = lastActivity;
            // Converts to local time and drops the offset before formatting; a null lastActivity
            // stays null through the ?. chain.
            LastActivityDisplay = DateTimeHelpers.ToSummaryDateDisplay((DateTimeOffset?)lastActivity?.ToLocalTime().DateTime);
            EmailConversation = emailConversation;
            Subfolder = subfolder;
            // Counts emails only, not events, unlike the unread badge.
            NumberOfMessages = emailConversation.Emails.Length.ToString();
        }

        public string BadgeDisplay { get; }

        public string PatientName { get; }
        public string From { get; }
        public string To { get; }
        public string EmailPreview { get; }
        public string NumberOfMessages { get; }
        public string LastActivityDisplay { get; }
        public DateTimeOffset? LastActivity { get; }
        public PatientEmailConversation EmailConversation { get; }
        public Subfolder Subfolder { get; }

        protected bool Equals(ExternalEmailTopicSummaryViewModel other)
        {
            return EmailConversation.CaseReference == other.EmailConversation.CaseReference
                   && Subfolder == other.Subfolder;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((ExternalEmailTopicSummaryViewModel)obj);
        }

        public override int GetHashCode()
        {
            // Hashes the same two values that Equals compares, so equal summaries land in the same
            // hash bucket.
            return (EmailConversation.CaseReference, Subfolder).GetHashCode();
        }

        private static string _GenerateEmailPreview(PatientEmailConversation conversation)
        {
            // Orders by SentTime before taking the last, so the preview comes from the most
            // recently sent email; no emails gives the fixed placeholder text.
            var lastEmailMessage = conversation.Emails.OrderBySafe(e => e.SentTime).LastOrDefault();

            if (lastEmailMessage is null)
            {
                return "Empty message";
            }

            // Removes the header matched by _headerPattern, so the preview starts with the message
            // content itself.
            var modifiedMessageBody = Regex.Replace(lastEmailMessage.MessageBody.MainMessage,
                                                    _headerPattern,
                                                    string.Empty,
                                                    RegexOptions.Multiline);

            // Caps the preview at 200 characters, so a 350-character body is cut to its first 200;
            // shorter text is returned unchanged.
            return modifiedMessageBody.Length > 200 ? modifiedMessageBody.Substring(0, 200) : modifiedMessageBody;
        }
    }
}
