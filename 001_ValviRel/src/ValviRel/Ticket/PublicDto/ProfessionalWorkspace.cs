namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// A workspace that the items of a ticket refer to; the desktop reads none of its fields.
    /// </summary>
    public class ProfessionalWorkspace
    {
    }
}
