/*
 * Work item carrying one required organisation id, fixed once initialized.
 */
namespace valviRel.Appointment.PublicDto {
    public class AppointmentCancelOrganisationRetryWork {
        public required int OrganisationId { get; init; }
    }
}
