/*
 * Plain-text message content with a required Message; LinkedMessageContent inherits it.
 */
namespace Valvirel.Ticket.PublicDto.Conversations.Contents;

public record SimpleMessageContent : MessageItemContent
{
    public required string Message { get; init; }
}
