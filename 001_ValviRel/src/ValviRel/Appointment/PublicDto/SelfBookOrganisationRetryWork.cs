/*
 * Same shape as the cancel retry work: one required, init-only organisation id.
 */
namespace valviRel.Appointment.PublicDto {
    public class SelfBookOrganisationRetryWork {
        public required int OrganisationId { get; init; }
    }
}
