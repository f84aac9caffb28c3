/*
 * Wraps a single required new message for posting to a conversation.
 */
namespace Valvirel.Ticket.PublicDto.Conversations.Requests;

public class NewMessageRequest
{
    public required NewMessage Message { get; set; }
}
