namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// The kind of conversation a ticket identity points at; the web conversation url carries its
    /// number.
    /// </summary>
    public enum TicketIdentityType
    {
        Sms,
        Note,
        HealthcareEmail,
        PatientEmail,
        NhsAppMessage,
        Conversation
    }

    /// <summary>
    /// Names a conversation (ticket) by its type and id, as the server sends it.
    /// </summary>
    public class TicketIdentity
    {
        public TicketIdentityType Type { get; set; }
        public string Id { get; set; }
    }
}
