namespace Valvirel.Ticket.PublicDto.Conversations;

/// <summary>
/// An action taken on a conversation item in a connected system, such as saving it to the record.
/// </summary>
public record IntegrationAction
{
    public required IntegrationActionType Type { get; init; }
    public required IntegrationActionStatus Status { get; init; }
}
