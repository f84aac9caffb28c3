using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// The kind of a thread item and of its content. A transport carries the item in the property
    /// that this type names. Written and read by name, so the order of the members is not part of
    /// the contract.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum PatientThreadContentType
    {
        Unset,
        Note,
        Sms,
        PatientEmail,
        NhsAppMessage,
        SmsLinkNote,
        PatientEmailLinkNote,
        NhsAppMessageLinkNote,
        FloreyResponseNote,
        TicketStateChangeNote,
        PatientThreadTriageRequestNote,
        PatientThreadPatientAppointmentRequestNote,
        GenericNote,
        ConversationLabel,
        GenericHealthcareEmail,
        UnstructuredQuestionnaire,
        ValvirelWebRequestHelpBecausePatientInitiated,
        Message
    }
}
