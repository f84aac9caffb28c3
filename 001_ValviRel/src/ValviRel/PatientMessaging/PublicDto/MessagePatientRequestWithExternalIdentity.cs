/*
 * A message-patient request that identifies the patient by external identity. It can also carry
 * demographics and a demographics mobile number alongside the inherited MobileNumber.
 */
using valviRel.Shared.DTO;

namespace Valvirel.PatientMessaging.PublicDto;

public class MessagePatientRequestWithExternalIdentity : MessagePatientRequestBase
{
    public PatientExternalIdentityDto? PatientExternalIdentity { get; set; }
    public string? DemographicsMobileNumber { get; set; }
    public PatientDemographicDetails? PatientDemographics { get; set; }
}
