/*
 * Base content for sent messages: sender, body, delivery status and times, medical record write
 * state and linked content. Null delivery timestamps are left out of JSON. MedicalRecordWriteState
 * defaults to Unknown, the enum's zero value, when it is never set, and FailedToLoad may be true,
 * false or null.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using Valvirel.Ticket.PublicDto.Content;

namespace Valvirel.Ticket.PublicDto
{
    public abstract class PatientThreadContentMessage : PatientThreadContent
    {
        public string SentByUserId { get; set; }
        public string MessageBody { get; set; }
        public string DeliveryStatus { get; set; }
        
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTimeOffset? DeliveryStatusUpdatedAt { get; set; }
        
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public DateTimeOffset? DeliveryScheduledAt { get; set; }
        
        public string ValviRelMessageId { get; set; }
        public MedicalRecordWriteStatus MedicalRecordWriteState { get; set; }
        public ImmutableArray<LinkedContent>? LinkedContent { get; set; }
        public bool? FailedToLoad { get; set; }
        public enum MedicalRecordWriteStatus
        {
            Unknown,
            Success,
            Failed
        }
    }
}
