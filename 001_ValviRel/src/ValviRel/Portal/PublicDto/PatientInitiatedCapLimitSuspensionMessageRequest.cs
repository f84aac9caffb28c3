/*
 * Carries a suspension message header and body, both set once through the constructor and exposed
 * read-only.
 */
namespace valviRel.Portal.PublicDto;

public class PatientInitiatedCapLimitSuspensionMessageRequest(string messageBody, string messageHeader)
{
    public string MessageBody { get; } = messageBody;

    public string MessageHeader { get; } = messageHeader;
}
