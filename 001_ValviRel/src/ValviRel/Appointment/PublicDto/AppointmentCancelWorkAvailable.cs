/*
 * Adds nothing to SyncWorkDto, giving cancel work its own type.
 */
using valviRel.Shared.DTO;

namespace valviRel.Appointment.PublicDto;

public class AppointmentCancelWorkAvailable : SyncWorkDto { }
