namespace Valvirel.Ticket.PublicDto.Conversations.Requests;

/// <summary>
/// The patient a new conversation is about; nothing in the desktop sends it yet, so it holds no fields.
/// </summary>
public record PatientId;
