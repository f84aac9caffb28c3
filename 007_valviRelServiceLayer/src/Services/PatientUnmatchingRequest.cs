namespace valviRel.Shared.DTO.ExternalEmail;

/// <summary>
/// The body of the unmatch-patient call (ApiClient.UnmatchPatientFromConversation): the route
/// names the conversation, so the request carries nothing.
/// </summary>
public class PatientUnmatchingRequest
{
}
