/*
 * Envelope for a thread item: its id, organisation, patient and creation time. The generic
 * subclass takes its Type from the content it wraps, and PatientThreadItemIdentity is a plain pair
 * of type and id.
 */
using System;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadItemIdentity : IPatientThreadItemIdentity
    {
        public PatientThreadContentType Type { get; set; }
        public string Id { get; set; }
    }

    public abstract class PatientThreadItem : IPatientThreadItemIdentity, IPatientThreadTransportItem
    {
        public string Id { get; set; }
        public int? OrganisationId { get; set; }
        public string PatientValviRelId { get; set; }
        public DateTimeOffset CreatedAt { get; set; }

        public abstract PatientThreadContentType Type { get; }
    }

    public abstract class PatientThreadItem<T> : PatientThreadItem where T : PatientThreadContent
    {
        public T Message { get; set; }
        /// <summary>
        /// Reads Message.Type on each access, so Message must be set first or this throws a
        /// NullReferenceException.
        /// </summary>
        public override PatientThreadContentType Type => Message.Type;
    }
}
