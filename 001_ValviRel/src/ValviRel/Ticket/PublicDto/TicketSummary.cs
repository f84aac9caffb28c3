/*
 * Summary of one ticket: identity, assignee, done and urgent flags, last update time, latest
 * token, patient, conversation type and members.
 */
using Valvirel.Ticket.PublicDto.Conversations;
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    public class TicketSummary
    {
        public TicketIdentity Identity { get; set; }

        /// <summary>
        /// With System.Text.Json, properties marked this way are left out of the output when null;
        /// the nullable flags and LastUpdated are still written as null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadAssignee Assignee { get; set; }

        public bool? IsDone { get; set; }

        public bool? IsUrgent { get; set; }

        public DateTimeOffset? LastUpdated { get; set; }

        public string LatestToken { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string PatientId { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public ConversationType? ConversationType { get; set; }

        public ImmutableArray<Member>? Members { get; set; }
    }
}
