/*
 * Requests booking for a Required patient at an organisation. Slots can come as bare
 * AppointmentIds, as full BookableAppointment entries, or both, with an optional BookingNote.
 */
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;

using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class SelfBookPatientBookingWork
{
    public int? OrganisationId { get; set; }
    public string? RequestId { get; set; }

    [Legacy("Need more appointment data for SystmOne", UsedByClientsUpToVersion = "3.144")]
    public ImmutableArray<string>? AppointmentIds { get; set; }
    public ImmutableArray<BookableAppointment>? Appointments { get; set; }

    [Required]
    public PatientExternalIdentityDto? Patient { get; set; }
    public string? BookingNote { get; set; }
}
