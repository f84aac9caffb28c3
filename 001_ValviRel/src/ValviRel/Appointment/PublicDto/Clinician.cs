/*
 * Pairs an optional user id with an optional display name.
 */
namespace valviRel.Appointment.PublicDto;

public class Clinician
{
    public string? UserId { get; set; }
    public string? DisplayName { get; set; }
}
