/*
 * Carries a patient's triage request as a thread entry. It holds the request type and translation
 * language, how the patient was matched when the request arrived, and any suggested match. It also
 * has questionnaire responses, proxy and reception data, write-to-record state and the per-user
 * and per-group states.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadTriageRequestNote : PatientThreadItem<PatientThreadTriageRequest>
    {
    }

    public class PatientThreadTriageRequest : PatientThreadContent
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.PatientThreadTriageRequestNote;
        public ImmutableArray<NoteUserState>? UserStates { get; set; }
        public ImmutableArray<NoteUserGroupState>? UserGroupStates { get; set; }
        /// <summary>
        /// Unlike the appointment request, the request type here is a free string rather than an
        /// enum, so no set of values is enforced.
        /// </summary>
        public string PatientRequestType { get; set; }
        public string TranslationLanguage { get; set; }
        public MatchState InitialRequestMatchState { get; set; }
        public PatientThreadSuggestedPatientDetails SuggestedMatch { get; set; }
        public ImmutableArray<PatientThreadFloreyResponses.FloreyResponse>? Responses { get; set; }
        public PatientThreadWriteToRecordState WriteToRecordState { get; set; }
        public PatientThreadTriageProxyInformation PatientTriageProxyInformation { get; set; }
        public RequestReceptionData RequestReceptionData { get; set; }

        /// <summary>
        /// Explicit numbers with None as 0, so a missing InitialRequestMatchState reads as None
        /// rather than NoMatch.
        /// </summary>
        public enum MatchState
        {
            None = 0,
            NoMatch = 1,
            Verified = 2,
            Suggested = 3
        }
    }
}
