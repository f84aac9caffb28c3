/*
 * Immutable medical record item for a coded event, holding an event date and a separate system
 * date, either of which may be null. It reports itself as item type Event.
 */
using System;

namespace valviRel.Shared.MedicalRecord
{
    public class Event : IMedicalRecordItem
    {
        public Event(Guid id, CodedTerm codedTerm, DateTime? eventDate, DateTime? systemDate)
        {
            Id = id;
            CodedTerm = codedTerm;
            EventDate = eventDate;
            SystemDate = systemDate;
        }
        public Guid Id { get; }
        public CodedTerm CodedTerm { get; }
        public DateTime? EventDate { get; }
        public DateTime? SystemDate { get; }

        public MedicalRecordTtemType ItemType => MedicalRecordTtemType.Event;
    }
}
