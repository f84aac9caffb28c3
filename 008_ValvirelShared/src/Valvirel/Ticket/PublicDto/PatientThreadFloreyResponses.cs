/*
 * A thread payload holding a patient's Florey answers, plus read and archive state per user and
 * per group, the ids of linked outbound messages, codes and write-to-record history. Nested types
 * form a tree: each FloreyResponse pairs a question with a FloreyAnswer, whose record items join
 * text with an optional code, numeric value and write-to-record type. The static Create methods
 * only set properties in one expression.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;
using valviRel.Shared.DTO;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadFloreyResponses : PatientThreadContent
    {
        /// <summary>
        /// Get-only with an initializer, so every instance reports FloreyResponseNote;
        /// PatientThreadItem&lt;T&gt; reads its Type from here through Message.
        /// </summary>
        public override PatientThreadContentType Type { get; } = PatientThreadContentType.FloreyResponseNote;


        public string LinkedSmsId { get; set; }
        public string LinkedEmailId { get; set; }
        public string LinkedNhsAppMessageId { get; set; }
        /// <summary>
        /// These nullable arrays carry no ignore attribute, so null is written as an explicit null,
        /// and null stays distinct from an empty array.
        /// </summary>
        public ImmutableArray<NoteUserState>? UserStates { get; set; }
        public ImmutableArray<NoteUserGroupState>? UserGroupStates { get; set; }
        public string FloreyName { get; set; }
        public string FloreyUserGroupId { get; set; }
        public bool IsPatientSingleResponse { get; set; }
        public ImmutableArray<PatientThreadFloreyCode>? Codes { get; set; }
        public ImmutableArray<FloreyResponse>? Responses { get; set; }
        public PatientThreadWriteToRecordState WriteToRecordState { get; set; }
        
        /// <summary>
        /// Reference and PatientThreadMarkdown are the only members of this class dropped from the
        /// JSON when null.
        /// </summary>
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public FloreyReference Reference { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string PatientThreadMarkdown { get; set; }

        public class FloreyResponse
        {
            public int? DisplaySection { get; set; }
            public bool? DisplayQuestionBold { get; set; }
            public string Question { get; set; }
            public FloreyAnswer Answer { get; set; }
        }


        public class FloreyAnswer
        {
            /// <summary>
            /// recordItems is not nullable, so an answer built here always has
            /// FloreyWriteToRecordItems set, while attachments may still be null.
            /// </summary>
            public static FloreyAnswer CreateComplete(string displayAnswer,
                ImmutableArray<FloreyWriteToRecordData> recordItems,
                ImmutableArray<FloreyPatientAttachment>? attachments)
            {
                return new FloreyAnswer
                {
                    DisplayAnswer = displayAnswer,
                    FloreyWriteToRecordItems = recordItems,
                    FloreyPatientAttachments = attachments,
                };
            }

            public string DisplayAnswer { get; set; }
            public ImmutableArray<FloreyPatientAttachment>? FloreyPatientAttachments { get; set; }
            public ImmutableArray<FloreyWriteToRecordData>? FloreyWriteToRecordItems { get; set; }
        }

        public class FloreyPatientAttachment
        {
            public string AttachmentId { get; set; }
            public AttachmentEvent Event { get; set; }

            public class AttachmentEvent
            {
                public DateTimeOffset EventTime { get; set; }
                public string UserId { get; set; }
                /// <summary>
                /// Nullable, so null, false and true are three different stored states.
                /// </summary>
                public bool? IsSoftDelete { get; set; }
                public string Description { get; set; }
            }
        }

        public class FloreyWriteToRecordData
        {
            public string Text { get; set; }
            public SnomedCode Code { get; set; }
            public NumericDoubleItem NumericDoubleItem { get; set; }
            public FloreyResponseCodeWriteToRecordType WriteToRecordType { get; set; }

            public static FloreyWriteToRecordData Create(string text,
                SnomedCode code,
                NumericDoubleItem numericDoubleItem,
                FloreyResponseCodeWriteToRecordType writeToRecordType)
            {
                return new FloreyWriteToRecordData
                {
                    Text = text,
                    Code = code,
                    NumericDoubleItem = numericDoubleItem,
                    WriteToRecordType = writeToRecordType
                };
            }
        }

        /// <summary>
        /// Adds WriteToRecordType to SnomedCode; each factory sets ConceptId and one type, and none
        /// of them gives None.
        /// </summary>
        public class PatientThreadFloreyCode : SnomedCode
        {
            public static PatientThreadFloreyCode CreateComment(string conceptId)
            {
                return new PatientThreadFloreyCode
                {
                    ConceptId = conceptId,
                    WriteToRecordType = FloreyResponseCodeWriteToRecordType.Comment
                };
            }

            public static PatientThreadFloreyCode CreateExam(string conceptId)
            {
                return new PatientThreadFloreyCode
                {
                    ConceptId = conceptId,
                    WriteToRecordType = FloreyResponseCodeWriteToRecordType.Examination
                };
            }

            public static PatientThreadFloreyCode CreateHistory(string conceptId)
            {
                return new PatientThreadFloreyCode
                {
                    ConceptId = conceptId,
                    WriteToRecordType = FloreyResponseCodeWriteToRecordType.History
                };
            }

            public FloreyResponseCodeWriteToRecordType WriteToRecordType { get; set; }
        }

        /// <summary>
        /// The values skip 1, and when enums are written as numbers these numbers are what is
        /// stored, so renumbering would change the meaning of saved data.
        /// </summary>
        public enum FloreyResponseCodeWriteToRecordType
        {
            None = 0,
            History = 2,
            Examination = 3,
            Comment = 4
        }

        public class NumericDoubleItem
        {
            /// <summary>
            /// With two public constructors, System.Text.Json uses this parameterless one and then
            /// sets the properties.
            /// </summary>
            public NumericDoubleItem() { }

            public NumericDoubleItem(double value, string unit)
            {
                Value = value;
                Unit = unit;
            }

            /// <summary>
            /// Gives the same result as the two-argument constructor.
            /// </summary>
            public static NumericDoubleItem Create(double value, string unit)
            {
                return new NumericDoubleItem { Value = value, Unit = unit };
            }

            public double Value { get; set; }
            public string Unit { get; set; }
        }

        public class FloreyReference
        {
            public string Text { get; set; }
            public string Link { get; set; }

            /// <summary>
            /// Sets both fields as given, with no checks.
            /// </summary>
            public static FloreyReference Create(string text, string link)
            {
                return new FloreyReference { Text = text, Link = link };
            }
        }
    }
}
