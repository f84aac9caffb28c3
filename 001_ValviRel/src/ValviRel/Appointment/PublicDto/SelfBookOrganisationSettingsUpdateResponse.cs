/*
 * Outcome of a settings update: a nullable success flag and an error text.
 */
namespace valviRel.Appointment.PublicDto {
    public class SelfBookOrganisationSettingsUpdateResponse
    {
        public bool? Success { get; set; }
        public string ErrorMessage { get; set; }
    }
}
