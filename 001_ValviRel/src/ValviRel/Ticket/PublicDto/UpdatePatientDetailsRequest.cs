/*
 * Update of one patient's details within an organisation.
 */
namespace Valvirel.Ticket.PublicDto {
    public class UpdatePatientDetailsRequest {
        public int? OrganisationId { get; set; }
        public UpdatePatientsPatient Patient { get; set; }
    }
}
