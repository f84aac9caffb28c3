/*
 * A message-patient request keyed by a patient token. It can ask to use the PDS mobile number and
 * can carry integration-app external ids.
 */
using valviRel.Shared.DTO;

namespace Valvirel.PatientMessaging.PublicDto;

public class MessagePatientRequestWithToken : MessagePatientRequestBase
{
    public string? PatientToken { get; set; }
    public bool? UseMobileNumberFromPds { get; set; }
    public PatientExternalIdentityDto? IntegrationAppExternalIds { get; set; }
}
