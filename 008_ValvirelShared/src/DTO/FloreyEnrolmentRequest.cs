using System;
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO
{
    /// <summary>
    /// Inherits the required ValviRelOrgId and patient fields from PatientDetailsRequest.
    /// ConditionId is a nullable Guid so that Required rejects a missing value. A plain Guid would
    /// take its default and pass. A null ScheduleTimes means no schedule was supplied, which is
    /// different from an empty array.
    /// </summary>
    public class FloreyEnrolmentRequest : PatientDetailsRequest
    {
        /// <summary>
        /// Disease Id
        /// </summary>
        [Required]
        public Guid? ConditionId { get; set; }

        /// <summary>
        /// Disease Name
        /// Is optional to allow for clients still using the old enrollment that do not need to supply this field.
        /// </summary>
        public string ConditionName { get; set; }

        /// <summary>
        /// The timezone offset in minutes from UTC of the client.
        /// If not supplied then no timezone.
        /// </summary>
        public int? TimezoneOffsetMinutes { get; set; }
      
        
        /// <summary> 
        /// Message to send as the text greeting.
        /// Florey Title / First surveys
        /// </summary>
        public string TextMessageGreeting { get; set; }

        /// <summary> 
        /// Message to send as the text body.
        /// Florey Description / First surveys
        /// </summary>
        public string TextMessageBody { get; set; }

        /// <summary>
        /// Message to send as the text footer.
        /// Florey Footer / First surveys
        /// </summary>
        public string TextMessageFooter { get; set; }
        
        /// <summary>
        /// The timestamp that the request should be sent.
        /// This is so that jobs can be scheduled for a different time in the future.
        /// </summary>
        public DateTimeOffset? SendTime { get; set; }

        /// <summary>
        /// Schedule of dates to send the message
        /// </summary>
        public ImmutableArray<DateTimeOffset>? ScheduleTimes { get; set; }

        /// <summary>
        /// Optional client message Id value used in Florey enrollment tracking.
        /// </summary>
        public string ClientMessageId { get; set; }
    }
}
