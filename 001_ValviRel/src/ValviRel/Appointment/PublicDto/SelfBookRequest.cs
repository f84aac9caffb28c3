/*
 * Immutable view of one self-book request. The constructor copies its ten arguments into get-only
 * properties, so every value is fixed at creation. The three time fields are nullable, so a
 * request may lack an expiry, a start time or a booked time.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Appointment.PublicDto {
    public class SelfBookRequest {
        /// <summary>
        /// No argument is checked, so null strings and null times pass straight through to the
        /// properties.
        /// </summary>
        public SelfBookRequest(
            string urlId,
            SelfBookRequestStatus status,
            SelfBookAppointmentType type,
            DateTimeOffset? expiryDate,
            bool canBeDeclined,
            DateTimeOffset? startTime,
            string location,
            DateTimeOffset? updatedToBookedAt,
            string slotType,
            ImmutableArray<string>? clinicians) {
            UrlId = urlId;
            Status = status;
            Type = type;
            ExpiryDate = expiryDate;
            CanBeDeclined = canBeDeclined;
            StartTime = startTime;
            Location = location;
            UpdatedToBookedAt = updatedToBookedAt;
            SlotType = slotType;
            Clinicians = clinicians;
        }
        
        public string UrlId { get; }
        public SelfBookRequestStatus Status { get; }
        public SelfBookAppointmentType Type { get; }
        public DateTimeOffset? ExpiryDate { get; }
        public bool CanBeDeclined { get; }
        public DateTimeOffset? StartTime { get; }
        public string Location { get; }
        public DateTimeOffset? UpdatedToBookedAt { get; }
        public string SlotType { get; }
        /// <summary>
        /// Being a nullable ImmutableArray, null here means no list was given, which differs from
        /// an empty array.
        /// </summary>
        public ImmutableArray<string>? Clinicians { get; }
    }
}
