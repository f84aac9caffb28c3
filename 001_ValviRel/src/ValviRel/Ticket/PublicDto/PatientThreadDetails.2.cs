/*
 * Read-only wrapper for the patient details a thread refers to, set once in the constructor.
 */
using valviRel.Shared.DTO;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadDetails
    {
        public PatientThreadDetails(
            ImmutableArray<PatientThreadPatientDetails> referencedPatients)
        {
            ReferencedPatients = referencedPatients;
        }

        public ImmutableArray<PatientThreadPatientDetails> ReferencedPatients { get; }
    }
}
