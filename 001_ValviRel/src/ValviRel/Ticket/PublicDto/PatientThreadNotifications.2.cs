/*
 * Read-only pair of arrays: pushed thread items and the patient details they refer to. Both are
 * set together in the constructor, so the full result must exist before the object is created.
 */
using System.Collections.Immutable;
using Valvirel.Ticket.PublicDto;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadNotifications
    {
        public PatientThreadNotifications(
            ImmutableArray<PatientThreadItemTransportPush> notifications,
            ImmutableArray<valviRel.Shared.DTO.PatientThreadPatientDetails> referencedPatients)
        {
            Notifications = notifications;
            ReferencedPatients = referencedPatients;
        }

        public ImmutableArray<PatientThreadItemTransportPush> Notifications { get; }
        public ImmutableArray<valviRel.Shared.DTO.PatientThreadPatientDetails> ReferencedPatients { get; }
    }
}
