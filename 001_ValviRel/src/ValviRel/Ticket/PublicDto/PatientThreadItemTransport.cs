using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    /// <summary>
    /// One thread item as the server sends it: Type names the one item property that is set.
    /// </summary>
    public class PatientThreadItemTransport
    {
        public PatientThreadContentType Type { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadNote Note { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadSMS Sms { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadEmail PatientEmail { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadNhsAppMessage NhsAppMessage { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadSmsLinkNote SmsLinkNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadEmailLinkNote PatientEmailLinkNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadNhsAppMessageLinkNote NhsAppMessageLinkNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadFloreyResponseNote FloreyResponseNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadTicketStateChangeNote TicketStateChangeNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadTriageRequestNote PatientThreadTriageRequestNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadPatientAppointmentRequestNote PatientThreadPatientAppointmentRequestNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadGenericNote GenericNote { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientThreadLabel ConversationLabel { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Conversations.ConversationItem ConversationItem { get; set; }

        protected void CopyItemFrom(PatientThreadItemTransport other)
        {
            Type = other.Type;
            Note = other.Note;
            Sms = other.Sms;
            PatientEmail = other.PatientEmail;
            NhsAppMessage = other.NhsAppMessage;
            SmsLinkNote = other.SmsLinkNote;
            PatientEmailLinkNote = other.PatientEmailLinkNote;
            NhsAppMessageLinkNote = other.NhsAppMessageLinkNote;
            FloreyResponseNote = other.FloreyResponseNote;
            TicketStateChangeNote = other.TicketStateChangeNote;
            PatientThreadTriageRequestNote = other.PatientThreadTriageRequestNote;
            PatientThreadPatientAppointmentRequestNote = other.PatientThreadPatientAppointmentRequestNote;
            GenericNote = other.GenericNote;
            ConversationLabel = other.ConversationLabel;
            ConversationItem = other.ConversationItem;
        }
    }

    /// <summary>
    /// A pushed item together with the summary of the ticket that it belongs to.
    /// </summary>
    public class PatientThreadItemTransportPush : PatientThreadItemTransport
    {
        public TicketSummary TicketSummary { get; set; }
    }
}
