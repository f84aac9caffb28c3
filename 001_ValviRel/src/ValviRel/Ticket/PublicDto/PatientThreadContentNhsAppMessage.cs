/*
 * Defines an NHS App message thread item whose content reports the NhsAppMessage content type and
 * reuses the shared message fields.
 */
namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadNhsAppMessage : PatientThreadItem<PatientThreadContentNhsAppMessage>
    {
    }

    public class PatientThreadContentNhsAppMessage : PatientThreadContentMessage
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.NhsAppMessage;
    }
}
