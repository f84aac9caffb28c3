/*
 * Represents one appointment slot within a session, including its booking state, reason, notes,
 * status and patient identity. Instances are immutable, so a booking change goes through
 * CloneWithUpdates.
 */
using System;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;

namespace valviRel.Domain
{
    public class Slot
    {
        public Slot(int id, SlotType slotType, DateTime start, TimeSpan duration, AppointmentSession session, bool isBooked, string reason, string notes, SlotStatus status, PatientIdentityData patientIdentity)
        {
            Id = id;
            SlotType = slotType;
            Start = start;
            Duration = duration;
            Session = session;
            IsBooked = isBooked;
            Notes = notes;
            Reason = reason;
            Status = status;
            PatientIdentity = patientIdentity;
        }

        public int Id { get; }
        public SlotType SlotType { get; }
        public DateTime Start { get; }
        public TimeSpan Duration { get; }
        public AppointmentSession Session { get; }
        public bool IsBooked { get; }
        public string Reason { get; }
        public string Notes { get; } 
        public SlotStatus Status { get; }
        public PatientIdentityData PatientIdentity { get; }

        /// <summary>
        /// Keeps Id, Start, Duration and Session, and replaces every other field with the
        /// arguments. bookingNotes becomes Notes, and a null patientIdentity clears the identity in
        /// the copy.
        /// </summary>
        public Slot CloneWithUpdates(
            SlotType slotType, 
            bool isBooked, 
            string reason, 
            string bookingNotes, 
            SlotStatus status,
            PatientIdentityData patientIdentity) =>
            new Slot(Id, slotType, Start, Duration,
                Session, isBooked, reason, bookingNotes, status, patientIdentity: patientIdentity);
    }
}
