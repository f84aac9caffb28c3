/*
 * Lists where a patient conversation item came from, with None as 0.
 */
namespace Valvirel.Ticket.PublicDto.Patient
{
    public enum PatientConversationSourceType
    {
        None,
        PatientSms,
        Note,
        PatientEmail,
        NhsAppMessage,
        Conversation
    }
}
