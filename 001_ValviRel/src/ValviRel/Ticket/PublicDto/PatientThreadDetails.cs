/*
 * Immutable wrapper over the patient details a thread refers to, stored exactly as passed to the
 * constructor.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadDetails
    {
        public PatientThreadDetails(ImmutableArray<PatientThreadPatientDetails> referencedPatients)
        {
            ReferencedPatients = referencedPatients;
        }

        public ImmutableArray<PatientThreadPatientDetails> ReferencedPatients { get; }
    }
}
