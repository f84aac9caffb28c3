/*
 * Names the thread item type whose content is a conversation label.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadLabel : PatientThreadItem<PatientThreadContentLabel> { }
}
