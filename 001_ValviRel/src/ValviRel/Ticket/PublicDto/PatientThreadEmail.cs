/*
 * Email thread item; its content sets Type to PatientEmail and adds an EmailAddress.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadEmail : PatientThreadItem<PatientThreadContentEmail>
    {
    }

    public class PatientThreadContentEmail : PatientThreadContentMessage
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.PatientEmail;
        public string EmailAddress { get; set; }
    }
}
