/*
 * A thread note item for Florey responses that adds the Florey name and a single-response flag. It
 * shows a fixed bot sender and gives no user and no segments for reply tags. It builds both its
 * text summary and its notification text from the Florey name.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadFlorey : PatientThreadNoteBase<PatientThreadContentFlorey>
    {
        public PatientThreadFlorey(
            string serverId,
            DateTimeOffset createdAt,
            PatientThreadContentFlorey message,
            string floreyName,
            bool isPatientSingleResponse)
            : base(serverId, createdAt, message)
        {
            FloreyName = floreyName;
            IsPatientSingleResponse = isPatientSingleResponse;
        }

        public string FloreyName { get; }
        public bool IsPatientSingleResponse { get; }

        public override string GetSenderDisplay() => "valviRel Bot";

        public override PatientThreadUser GetUserForReplyTag() => null;

        public override ImmutableArray<NoteSegment> GetSegmentsForReplyTags() => ImmutableArray<NoteSegment>.Empty;

        public override ImmutableArray<NoteSegment> GetSegmentsForTextSummary()
        {
            // Falls back to "Florey Questionnaire" only when FloreyName is null; an empty name is
            // kept as it is.
            return ImmutableArray.Create(
                (NoteSegment)new NoteTextSegment(FloreyName ?? "Florey Questionnaire")
            );
        }
        
        public string GetNotificationDisplay()
        {
            // When IsPatientSingleResponse is true the Florey name is not used at all; otherwise
            // the name is inserted into the text.
            var finalMessage = IsPatientSingleResponse
                ? "Patient has responded to you"
                : $"Patient has responded to the {FloreyName}";

            return finalMessage;
        }
    }
}
