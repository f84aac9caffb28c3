/*
 * Records which user read an item and when; both values are required.
 */
namespace Valvirel.Ticket.PublicDto.Conversations;

public record ReadingUser
{
    public required string UserId { get; init; }

    public required DateTimeOffset ReadAt { get; init; }
}
