namespace Valvirel.Ticket.PublicDto.Conversations.Requests;

/// <summary>
/// The first item of a new conversation; nothing in the desktop sends it yet, so it holds no fields.
/// </summary>
public record NewConversationItem;
