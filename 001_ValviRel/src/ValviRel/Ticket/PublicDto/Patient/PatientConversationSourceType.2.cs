/*
 * Sources of a patient conversation item; None is the zero default value.
 */
namespace Valvirel.Ticket.PublicDto.Patient
{
    public enum PatientConversationSourceType
    {
		None,
		PatientSms,
		Note,
		PatientEmail,
        NhsAppMessage
    }
}
