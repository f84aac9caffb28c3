/*
 * Asks to change an organisation's self-book slot types. Only OrganisationId is marked Required;
 * the slot types, move flag and row version may be null.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto {
    public class SelfBookOrganisationSettingsUpdateRequest {
        [Required]
        public int? OrganisationId { get; set; }
        public ImmutableArray<string>? AppointmentSlotTypes { get; set; }
        public bool? MoveOldRequestsToNewSlotType { get; set; }
        public byte[] CurrentSettingsRowVersion { get; set; }
    }
}
