using System.ComponentModel.DataAnnotations;

namespace valviRel.Appointment.PublicDto;

/// <summary>
/// Names differ from the book results: ValviRelOrgId and Succeeded here, OrganisationId and Success
/// there.
/// </summary>
public class AppointmentCancelWorkResult
{
    [Required]
    public int? ValviRelOrgId { get; set; }
    [Required]
    public string? RequestId { get; set; }
    public required bool Succeeded { get; set; }
}
