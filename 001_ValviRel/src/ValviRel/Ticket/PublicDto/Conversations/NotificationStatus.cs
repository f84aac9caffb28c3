namespace Valvirel.Ticket.PublicDto.Conversations;

/// <summary>
/// How far the notification of a message to one recipient has got.
/// </summary>
public record NotificationStatus
{
    public required DeliveryStatus DeliveryStatus { get; init; }
}
