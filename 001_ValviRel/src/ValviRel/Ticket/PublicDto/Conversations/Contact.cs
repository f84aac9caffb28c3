/*
 * Data shape for a contact, identified by a required string Id.
 */
namespace Valvirel.Ticket.PublicDto.Conversations;

public class Contact
{
    public required string Id { get; set; }
}
