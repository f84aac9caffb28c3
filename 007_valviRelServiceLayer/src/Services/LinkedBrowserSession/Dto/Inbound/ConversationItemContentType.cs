/*
 * Kinds of conversation item content received inbound from a linked browser session, with None as
 * the default value.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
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
        LabelTag,
        ConversationItem
    }
}
