/*
 * Inbound payload that wraps one external patient identity. It also serves as the base for other
 * patient requests.
 */
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

public class PatientIdentityRequest(
    PatientExternalIdentityDto patientExternalIdentityDto)
{
    public PatientExternalIdentityDto PatientExternalIdentityDto { get; } = patientExternalIdentityDto;
}
