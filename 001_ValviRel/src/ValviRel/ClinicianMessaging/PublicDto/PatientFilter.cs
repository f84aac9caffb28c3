using valviRel.Shared.DTO;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// Limits a conversation search to one patient; a null Patient filters on a patient with no
/// identity.
/// </summary>
public class PatientFilter
{
    public PatientExternalIdentityDto Patient { get; set; }
}
