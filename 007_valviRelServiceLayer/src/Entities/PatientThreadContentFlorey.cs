/*
 * Holds the content of a Florey thread note: general codes, one Response per answered question,
 * write-to-record flags, linked message ids, a reference and a markdown rendering. Nested types
 * model each response's display text, its patient attachments with an optional soft-delete record,
 * and the reference text with its link. The constructor always passes false as the note base's
 * first argument. The user states and user-group states go through to the base unchanged.
 */
using System;
using System.Collections.Immutable;
using valviRel.Shared.Classes;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadContentFlorey : PatientThreadContentNoteBase
    {
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.Florey;

        /// <summary>
        /// Display data for one response: a section number, a bold flag, and the question and
        /// answer text as given.
        /// </summary>
        public class FloreyResponseDisplay
        {
            public FloreyResponseDisplay(int section, bool displayBold, string question, string answer)
            {
                Section = section;
                DisplayBold = displayBold;
                Question = question;
                Answer = answer;
            }

            public int Section { get; }
            public bool DisplayBold { get; }
            public string Question { get; }
            public string Answer { get; }
        }

        /// <summary>
        /// Groups one response's display data with its patient attachments and the items to write
        /// to the record for that response.
        /// </summary>
        public class Response
        {
            public Response(
                FloreyResponseDisplay display,
                ImmutableArray<PatientAttachment> patientAttachments,
                ImmutableArray<FloreyWriteToRecordItem> floreyWriteToRecordItems)
            {
                Display = display;
                FloreyWriteToRecordItems = floreyWriteToRecordItems;
                PatientAttachments = patientAttachments;
            }

            public FloreyResponseDisplay Display { get; }
            public ImmutableArray<PatientAttachment> PatientAttachments { get; }
            public ImmutableArray<FloreyWriteToRecordItem> FloreyWriteToRecordItems { get; }
        }

        public class PatientAttachment
        {
            public PatientAttachment(string attachmentId, SoftDeleteEvent softDelete)
            {
                AttachmentId = attachmentId;
                SoftDelete = softDelete;
            }

            public string AttachmentId { get; }

            /// <summary>
            /// Derived from SoftDelete rather than stored, so an attachment counts as deleted
            /// exactly when a soft-delete event was supplied. Passing null keeps it live.
            /// </summary>
            public bool HasBeenDeleted => SoftDelete != null;
            public SoftDeleteEvent SoftDelete { get; }

            /// <summary>
            /// Records who deleted the attachment, the reason and the time. The attachment keeps
            /// its id, and this event hangs on it rather than the attachment being removed.
            /// </summary>
            public class SoftDeleteEvent
            {
                public SoftDeleteEvent(PatientThreadUser user, string reason, DateTimeOffset deleteTime)
                {
                    User = user;
                    Reason = reason;
                    DeleteTime = deleteTime;
                }

                public PatientThreadUser User { get; }
                public string Reason { get; }
                public DateTimeOffset DeleteTime { get; }
            }
        }

        public class FloreyReference
        {
            public string Text { get; }
            public string Link { get; }

            public FloreyReference(string text, string link)
            {
                Text = text;
                Link = link;
            }
        }

        /// <summary>
        /// lastWrittenBy and lastWrittenAt default to null, so callers may omit them. The two write
        /// flags are taken separately, so an attempt can be recorded without a success.
        /// </summary>
        public PatientThreadContentFlorey(
            ImmutableArray<NoteUserState> noteUserStates,
            ImmutableArray<NoteUserGroupState> noteUserGroupStates,
            ImmutableArray<FloreyCode> generalCodes,
            ImmutableArray<Response> responses,
            bool hasWrittenToRecordAttempt,
            bool isWrittenToRecord,
            string linkedSmsId,
            string linkedEmailId,
            string linkedNhsAppMessageId,
            FloreyReference reference,
            string patientThreadMarkdown,
            PatientThreadUser lastWrittenBy = null,
            DateTimeOffset? lastWrittenAt = null)
            : base(false, noteUserStates, noteUserGroupStates)
        {
            GeneralCodes = generalCodes;
            Responses = responses;
            IsWrittenToRecord = isWrittenToRecord;
            LinkedSmsId = linkedSmsId;
            LinkedEmailId = linkedEmailId;
            LinkedNhsAppMessageId = linkedNhsAppMessageId;
            Reference = reference;
            LastWrittenBy = lastWrittenBy;
            LastWrittenAt = lastWrittenAt;
            PatientThreadMarkdown = patientThreadMarkdown;
            HasWrittenToRecordAttempt = hasWrittenToRecordAttempt;
        }

        public ImmutableArray<FloreyCode> GeneralCodes { get; }

        public ImmutableArray<Response> Responses { get; }

        /// <summary>
        /// Neither flag constrains the other in this code, so every combination of attempted and
        /// written can be stored.
        /// </summary>
        public bool HasWrittenToRecordAttempt { get; }
        public bool IsWrittenToRecord { get; }

        public string PatientThreadMarkdown { get; }

        public PatientThreadUser LastWrittenBy { get; }
        public DateTimeOffset? LastWrittenAt { get; }

        /// <summary>
        /// Ids of the linked SMS, email and NHS App messages, stored as given with no checks here.
        /// </summary>
        public string LinkedSmsId { get; }
        public string LinkedEmailId { get; }
        public string LinkedNhsAppMessageId { get; }

        public FloreyReference Reference { get; }
    }
}
