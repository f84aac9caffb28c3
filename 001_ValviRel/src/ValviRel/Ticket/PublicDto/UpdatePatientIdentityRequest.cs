/*
 * Sets a patient's external identity within an organisation; both fields are nullable.
 */
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto {
    public class UpdatePatientIdentityRequest {
        public int? OrganisationId { get; set; }
        public PatientExternalIdentityDto PatientExternalIdentity { get; set; }
    }
}
