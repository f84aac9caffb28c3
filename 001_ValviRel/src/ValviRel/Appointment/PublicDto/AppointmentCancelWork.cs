/*
 * Asks for one appointment to be cancelled by AppointmentId. Patient is the only Required field
 * and the only non-nullable one.
 */
using valviRel.Shared.DTO;

using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

public class AppointmentCancelWork
{
    public int? OrganisationId { get; set; }
    public string? RequestId { get; set; }
    public string? AppointmentId { get; set; }
    [Required]
    public PatientExternalIdentityDto Patient { get; set; }
}
