using valviRel.Shared.MedicalRecord;
using static Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Where a questionnaire code or answer goes in the consultation. Members match
    /// FloreyResponseCodeWriteToRecordType by name.
    /// </summary>
    public enum FloreyCodeWriteToRecordType
    {
        None = 0,
        History = 2,
        Examination = 3,
        Comment = 4,
        FileAttachment = 5
    }

    /// <summary>
    /// A questionnaire-wide code written to the record.
    /// </summary>
    public class FloreyCode
    {
        public FloreyCode(MedicalCodeIdentity code, FloreyCodeWriteToRecordType writeType)
        {
            Code = code;
            WriteType = writeType;
        }

        public MedicalCodeIdentity Code { get; }
        public FloreyCodeWriteToRecordType WriteType { get; }
    }

    /// <summary>
    /// One question's answer, code or value to write to the record.
    /// </summary>
    public class FloreyWriteToRecordItem
    {
        public FloreyWriteToRecordItem(MedicalCodeIdentity code, string question, string answer, NumericDoubleItem numericDoubleItem,
            FloreyCodeWriteToRecordType writeToRecordType, int attachmentCount = 0)
        {
            Code = code;
            Question = question;
            Answer = answer;
            NumericDoubleItem = numericDoubleItem;
            WriteToRecordType = writeToRecordType;
            AttachmentCount = attachmentCount;
        }

        public MedicalCodeIdentity Code { get; }
        public string Question { get; }
        public string Answer { get; }
        public NumericDoubleItem NumericDoubleItem { get; }
        public FloreyCodeWriteToRecordType WriteToRecordType { get; }
        public int AttachmentCount { get; }
    }
}
