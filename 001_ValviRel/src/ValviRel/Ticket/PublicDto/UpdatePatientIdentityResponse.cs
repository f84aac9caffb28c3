/*
 * Returns a patient thread id as the reply to an identity update.
 */
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto {
    public class UpdatePatientIdentityResponse {
        public PatientThreadPatientId PatientId { get; set; }
    }
}
