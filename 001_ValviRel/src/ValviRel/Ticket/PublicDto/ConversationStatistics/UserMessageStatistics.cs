/*
 * Holds the count of messages sent by one user, labelled by display name; both values are required
 * at initialisation.
 */
namespace Valvirel.Ticket.PublicDto.ConversationStatistics;

public record UserMessageStatistics
{
    public required string UserDisplayName { get; init; }

    public required int TotalMessagesSent { get; init; }
}
