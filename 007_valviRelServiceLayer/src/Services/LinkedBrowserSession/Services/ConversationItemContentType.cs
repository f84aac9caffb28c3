/*
 * Conversation item kinds from the web; the save service maps every one except None, which throws.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public enum ConversationItemContentType
    {
        None,
        PatientSms,
        PatientEmail,
        NhsAppMessage,
        FloreyResponseNote,
        PatientSingleResponse,
        PatientTriageRequestNote,
        PatientAppointmentRequestNote,
        LabelTag
    }
}
