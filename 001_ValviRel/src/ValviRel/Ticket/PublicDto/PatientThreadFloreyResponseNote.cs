/*
 * Thread item type that binds PatientThreadItem to PatientThreadFloreyResponses content.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadFloreyResponseNote : PatientThreadItem<PatientThreadFloreyResponses>
    { }
}
