/*
 * Immutable pair of pushed notification items and the patient details they reference, both fixed
 * at construction.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadNotifications
    {
        public ImmutableArray<PatientThreadItemTransportPush> Notifications { get; }
        public ImmutableArray<PatientThreadPatientDetails> ReferencedPatients { get; }

        /// <summary>
        /// Struct arrays are stored as passed; a default ImmutableArray is accepted here and will
        /// throw when enumerated.
        /// </summary>
        public PatientThreadNotifications(ImmutableArray<PatientThreadItemTransportPush> notifications, ImmutableArray<PatientThreadPatientDetails> referencedPatients)
        {
            Notifications = notifications;
            ReferencedPatients = referencedPatients;
        }
    }
}
