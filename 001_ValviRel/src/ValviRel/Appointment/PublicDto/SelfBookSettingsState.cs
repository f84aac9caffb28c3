/*
 * Current self-book settings: the row version, the configured slot types and a count of open
 * requests for the slot type.
 */
using System.Collections.Immutable;
using valviRel.Shared.DTO;

namespace valviRel.Appointment.PublicDto {
    public class SelfBookSettingsState {
        public byte[] SettingsRowVersion { get; set; }
        public ImmutableArray<string>? AppointmentSlotTypes { get; set; }
        public int? OpenRequestsForSlotTypeCount { get; set; }
    }
}
