using System;

namespace valviRel.Shared.MedicalRecord
{
    /// <summary>
    /// Makes consultation items of each type, each with a new id. A question becomes the item's
    /// text label and the answer its text value.
    /// </summary>
    public static class ConsultationItemHelper
    {
        public static ConsultationItem CreateComment(string answer, string question = null, CodedTerm codedTerm = null,
            NumericItem numericItem = null, DateTime? consultationDateTime = null) =>
            new ConsultationItem(Guid.NewGuid(), ConsultationItemType.Comment, answer, codedTerm, numericItem, consultationDateTime, question);

        public static ConsultationItem CreateExam(CodedTerm codedTerm, string answer = null, string question = null, NumericItem numericItem = null) =>
            new ConsultationItem(Guid.NewGuid(), ConsultationItemType.Examination, answer, codedTerm, numericItem, textLabel: question);

        public static ConsultationItem CreateHistory(CodedTerm codedTerm, string answer = null, string question = null, NumericItem numericItem = null) =>
            new ConsultationItem(Guid.NewGuid(), ConsultationItemType.History, answer, codedTerm, numericItem, textLabel: question);

        public static ConsultationItem CreateNone(string freeText, CodedTerm codedTerm, NumericItem numericItem, DateTime? date) =>
            new ConsultationItem(Guid.NewGuid(), ConsultationItemType.None, freeText, codedTerm, numericItem, date);

        /// <summary>
        /// An attachment stored as a link only.
        /// </summary>
        public static AttachmentItem CreateAttachment(string valvirelId, string title, string textValue, Uri url) =>
            new AttachmentItem(Guid.NewGuid(), valvirelId, title, textValue, url, null, null);

        /// <summary>
        /// An attachment carrying its file.
        /// </summary>
        public static AttachmentItem CreateAttachment(string valvirelId, string title, string textValue, string fileName, byte[] content) =>
            new AttachmentItem(Guid.NewGuid(), valvirelId, title, textValue, null, fileName, content);
    }
}
