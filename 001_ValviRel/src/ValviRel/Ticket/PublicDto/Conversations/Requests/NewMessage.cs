namespace Valvirel.Ticket.PublicDto.Conversations.Requests;

/// <summary>
/// A message added to a conversation; nothing in the desktop sends it yet, so it holds no fields.
/// </summary>
public record NewMessage;
