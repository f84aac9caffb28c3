using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// Pushed to the organisation while a user types a note on a ticket.
    /// </summary>
    public class NoteTypingReceive
    {
        public int? OrganisationId { get; set; }
        public PatientThreadUser Sender { get; set; }
        public string PatientId { get; set; }
        public TicketIdentity TicketIdentity { get; set; }
    }
}
