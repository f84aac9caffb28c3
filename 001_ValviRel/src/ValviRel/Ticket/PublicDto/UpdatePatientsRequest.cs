/*
 * Batch form of the update: several UpdatePatientsPatient entries for one organisation.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto {
    public class UpdatePatientsRequest {
        public int? OrganisationId { get; set; }
        public ImmutableArray<UpdatePatientsPatient>? Patients { get; set; }
    }
}
