namespace Valvirel.Ticket.PublicDto.Conversations;

/// <summary>
/// A participant of a conversation; the desktop reads none of its fields.
/// </summary>
public record Member;
