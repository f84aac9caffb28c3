/*
 * Represents a request a patient started, as a thread note and its content.
 * PatientThreadPatientInitiated supplies fixed display behaviour: a constant sender label, no user
 * or segments for reply tags, and a text summary that is just the request type.
 * PatientThreadContentPatientInitiated holds the submitted responses, request type,
 * patient-matching data and write events. From these it builds display text and per-patient lists
 * of write events.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadPatientInitiated
        : PatientThreadNoteBase<PatientThreadContentPatientInitiated>
    {
        public PatientThreadPatientInitiated(
            string serverId,
            DateTimeOffset createdAt,
            PatientThreadContentPatientInitiated message
        )
            : base(serverId, createdAt, message) {}

        public PatientThreadUserGroup ToAssignGroup { get; }

        /// <summary>
        /// Sender label is constant and does not depend on the message.
        /// </summary>
        public override string GetSenderDisplay() => "Patient Request";

        public override PatientThreadUser GetUserForReplyTag() => null;

        public override ImmutableArray<NoteSegment> GetSegmentsForReplyTags() => ImmutableArray<NoteSegment>.Empty;

        /// <summary>
        /// The summary is one text segment holding RequestType, which may be null.
        /// </summary>
        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary() => ImmutableArray.Create(
            (NoteSegment)new NoteTextSegment(Message.RequestType)
        );

        /// <summary>
        /// Example: with RequestType "Admin" this gives "New patient request: Admin"; with a null
        /// RequestType it gives just "New patient request".
        /// </summary>
        public string GetNotificationDisplay()
            => Message.AppendRequestType("New patient request");
    }

    public class PatientThreadContentPatientInitiated
        : PatientThreadContentNoteBase
    {
        public PatientThreadContentPatientInitiated(
            ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates,
            ImmutableArray<PatientThreadContentFlorey.Response> responses,
            string requestType,
            PatientInfo suggestedPatient,
            PatientMatchType initialMatchType,
            ImmutableArray<PatientThreadWriteEvent> writeEvents,
            PatientInitiatedContentRequestType contentRequestType,
            bool? isReceptionFlow = null,
            string submissionNote = null,
            string translationLanguage = null
        )
            : base(false, noteUserStates, noteUserGroupStates)
        {
            Responses = responses;
            WriteEvents = writeEvents;
            RequestType = requestType;
            SuggestedPatient = suggestedPatient;
            InitialMatchType = initialMatchType;
            SubmissionNote = submissionNote;
            ContentRequestType = contentRequestType;

            IsReceptionFlow = isReceptionFlow;
            TranslationLanguage = translationLanguage;
        }

        public ImmutableArray<PatientThreadContentFlorey.Response> Responses { get; }
        public string RequestType { get; }
        public PatientMatchType InitialMatchType { get; }
        public PatientInitiatedContentRequestType ContentRequestType { get; }
        public PatientInfo SuggestedPatient { get; }

        /// <summary>
        /// Returns no events for an unmatched patient; otherwise keeps every event whose WrittenTo
        /// identifies the same patient, whether or not the write succeeded.
        /// </summary>
        public ImmutableArray<PatientThreadWriteEvent> WriteEventsForPatient(PatientIdentity patient)
            => WriteEvents.FilterToImmutableArray(x => !(patient.IsUnmatched()) && x.WrittenTo.IdentifiesSamePatient(patient));

        public ImmutableArray<PatientThreadWriteEvent> WriteEvents { get; }

        /// <summary>
        /// Fixed for every instance, so callers can switch on Type to recognise this content.
        /// </summary>
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.PatientInitiated;

        public string SubmissionNote { get; }

        /// <summary>
        /// Null when the caller omitted it, which callers can tell apart from an explicit false.
        /// </summary>
        public bool? IsReceptionFlow { get; }
        public string TranslationLanguage { get; }

        public string AppendRequestType(string text)
        {
            if (RequestType == null)
            {
                return text;
            }

            return $"{text}: {RequestType}";
        }
        /// <summary>
        /// Values are explicit and None is 0, so a default-initialised field reads as None.
        /// </summary>
        public enum PatientInitiatedContentRequestType
        {
            None = 0,
            Triage = 1,
            Appointment = 2,
        }
        /// <summary>
        /// None is 0, so a default-initialised value reads as None rather than as any match
        /// outcome.
        /// </summary>
        public enum PatientMatchType
        {
            None = 0,
            NoMatch = 1,
            Suggested = 2,
            Verified = 3,
        }
    }
}
