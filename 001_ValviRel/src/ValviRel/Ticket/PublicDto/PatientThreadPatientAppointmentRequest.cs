/*
 * Holds a patient's appointment request as a thread entry: the kind of request, optional
 * questionnaire responses, write-to-record state and the per-user and per-group states.
 */
using Valvirel.Library.Extensions;
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadPatientAppointmentRequestNote : PatientThreadItem<PatientThreadPatientAppointmentRequest>
    {
    }

    public class PatientThreadPatientAppointmentRequest : PatientThreadContent
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.PatientThreadPatientAppointmentRequestNote;
        public ImmutableArray<NoteUserState>? UserStates { get; set; }
        public ImmutableArray<NoteUserGroupState>? UserGroupStates { get; set; }
        public PatientAppointmentRequestType PatientRequestType  { get; set; }
        public ImmutableArray<PatientThreadFloreyResponses.FloreyResponse>? Responses { get; set; }
        public PatientThreadWriteToRecordState WriteToRecordState { get; set; }

        /// <summary>
        /// EnumDescription attaches readable text to every value except None, so any code that
        /// displays these descriptions has no text to show for an unset request type.
        /// </summary>
        public enum PatientAppointmentRequestType
        {
            None = 0,
            [EnumDescription("Appointment reschedule")]
            Reschedule = 1,
            [EnumDescription("Appointment cancellation")]
            Cancel = 2,
            [EnumDescription("Appointment query")]
            GeneralEnquiry = 3,
            [EnumDescription("Appointment cancellation request")]
            CancelRequest = 4,
            [EnumDescription("Appointment rebook request")]
            RebookRequest = 5,
        }
    }
}
