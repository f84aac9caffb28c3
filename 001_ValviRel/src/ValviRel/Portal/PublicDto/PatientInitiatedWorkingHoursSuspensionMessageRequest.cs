/*
 * Carries only a suspension message header, set once through the constructor.
 */
namespace valviRel.Portal.PublicDto;

public class PatientInitiatedWorkingHoursSuspensionMessageRequest(string messageHeader)
{
    public string MessageHeader { get; } = messageHeader;
}
