/*
 * Opens a conversation for a patient with its first item; both values are required.
 */
namespace Valvirel.Ticket.PublicDto.Conversations.Requests;

public class NewConversationRequest
{
    public required PatientId PatientId { get; set; }

    public required NewConversationItem Item { get; set; }
}
