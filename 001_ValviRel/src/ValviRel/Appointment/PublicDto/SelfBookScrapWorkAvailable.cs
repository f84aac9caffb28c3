/*
 * Adds nothing to SyncWorkDto; only its type distinguishes this message.
 */
using valviRel.Shared.DTO;

namespace valviRel.Appointment.PublicDto {
    public class SelfBookScrapWorkAvailable : SyncWorkDto {
    }
}
