using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// Pushed to the organisation when a user has a ticket open; a null TicketIdentity means the
    /// sender has none open.
    /// </summary>
    public class ThreadActiveReceive
    {
        public int? OrganisationId { get; set; }
        public PatientThreadUser Sender { get; set; }
        public TicketIdentity TicketIdentity { get; set; }
        public string PatientThreadId { get; set; }
        public string PatientName { get; set; }
        public string PatientShortName { get; set; }
        public string PatientDateOfBirthFormatted { get; set; }
        public string PatientGenderFormatted { get; set; }
        public string TicketSnippet { get; set; }
        public string TicketSubject { get; set; }
        public string TicketNhsNumberFormatted { get; set; }
        public string TicketEventString { get; set; }
    }
}
