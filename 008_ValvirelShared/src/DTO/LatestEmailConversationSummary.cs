using valviRel.Shared.DTO.ExternalEmail;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// The three id members are independent. For example, a conversation with emails but none
    /// archived has LatestEmailId set and LatestArchivedEmailId null.
    /// </summary>
    public class LatestEmailConversationSummary
    {
        /// <summary>
        /// Identifies the externalTicket
        /// </summary>
        public string CaseReference { get; set; }

        /// <summary>
        /// null if none exist
        /// </summary>
        public ExternalEmailId LatestEmailId { get; set; }

        /// <summary>
        /// null if none exist
        /// </summary>
        public ExternalEmailId LatestWrittenToRecordEmailId { get; set; }

        /// <summary>
        /// null if none exist
        /// </summary>
        public ExternalEmailId LatestArchivedEmailId { get; set; }

        /// <summary>
        /// fetched event for client
        /// </summary>
        public string LatestEventId { get; set; }
    }
}
