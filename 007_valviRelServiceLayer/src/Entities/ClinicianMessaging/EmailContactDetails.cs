using System;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// When mail to a contact last bounced (a non-delivery report); null if it never has.
    /// </summary>
    public class EmailContactNdrDetails
    {
        public EmailContactNdrDetails(DateTimeOffset? ndrReceivedAt) => NdrReceivedAt = ndrReceivedAt;

        public DateTimeOffset? NdrReceivedAt { get; }
    }

    /// <summary>
    /// A contact's activity as the directory shows it, with its badges.
    /// </summary>
    public class EmailContactDirectoryMetadata
    {
        public EmailContactDirectoryMetadata(bool canDisplayMetadata, string numberOfMessagesSentToContact, string numberOfMessagesBadge,
            string averageResponseTime, string responseTimeBadge, double? daysSinceLastMessage, double? responseTimeDays,
            int? numberOfMessagesSentInLastMonth)
        {
            CanDisplayMetadata = canDisplayMetadata;
            NumberOfMessagesSentToContact = numberOfMessagesSentToContact;
            NumberOfMessagesBadge = numberOfMessagesBadge;
            AverageResponseTime = averageResponseTime;
            ResponseTimeBadge = responseTimeBadge;
            DaysSinceLastMessage = daysSinceLastMessage;
            ResponseTimeDays = responseTimeDays;
            NumberOfMessagesSentInLastMonth = numberOfMessagesSentInLastMonth;
        }

        public bool CanDisplayMetadata { get; }
        public string NumberOfMessagesSentToContact { get; }
        public string NumberOfMessagesBadge { get; }
        public string AverageResponseTime { get; }
        public string ResponseTimeBadge { get; }
        public double? DaysSinceLastMessage { get; }
        public double? ResponseTimeDays { get; }
        public int? NumberOfMessagesSentInLastMonth { get; }
    }

    /// <summary>
    /// A contact's automatic reply (out of office and the like), keyed by its address.
    /// </summary>
    public class EmailAutoReply
    {
        public EmailAutoReply(string email, DateTimeOffset? lastUpdated, string text, string summaryText)
        {
            Email = email;
            LastUpdated = lastUpdated;
            Text = text;
            SummaryText = summaryText;
        }

        public string Email { get; }
        public DateTimeOffset? LastUpdated { get; }
        public string Text { get; }
        public string SummaryText { get; }
    }
}
