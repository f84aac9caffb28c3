using valviRel.Shared.DTO;

namespace valviRel.Ticket.PublicDto {
    public class UpdatePatientIdentityResponse {
        public PatientThreadPatientId PatientId { get; set; }
    }
}
