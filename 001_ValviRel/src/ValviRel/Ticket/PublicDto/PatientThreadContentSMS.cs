/*
 * Defines an SMS thread item whose content adds the recipient mobile number to the shared message
 * fields.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadSMS : PatientThreadItem<PatientThreadContentSMS> { }
    public class PatientThreadContentSMS : PatientThreadContentMessage
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.Sms;

        public string MobileNumber { get; set; }
    }
}
