/*
 * Command kinds for consultation state edits, each given an explicit number, with blank lines
 * splitting them into patient message, Florey, video consult, upload and delivery, and self-book
 * groups.
 */
namespace valviRel.Domain
{
    public enum ConsultationStateCommandType
    {
        /// <summary>
        /// The numbers are written out, so inserting a member does not shift the others, and each
        /// later group continues the count of the one before it.
        /// </summary>
        None = 0,
        UpdatePatientAdviceDetails  = 1,
        UpdateIsMessageDelayed      = 2,
        UpdatePatientMessageBody    = 3,
        UpdatePatientMessageSignoff = 4,
        UpdatePatientMessageSendTime = 5,
        UpdatePatientMessageSelectedSchedule = 6,
        UpdatePatientMessageAttachDocument = 7,
        UpdatePatientMessageRemoveDocument = 8,
        UpdatePatientMessageShouldAllowPatientResponse = 9,
        UpdatePatientMessageSelectPatientAdviceCondition = 10,
        UpdatePatientMessagesAssignee = 11,
        ApplyPatientMessageTemplate = 12,
        AddPatientAdviceMessage = 13,
        RemovePatientAdviceMessage = 14,
        
        /// <summary>
        /// Florey template, text and schedule edits.
        /// </summary>
        SelectFloreyTemplate = 15,
        UpdatePatientFloreyTextBody = 16,
        UpdatePatientFloreyTextSignoff = 17,
        AddFloreyScheduleDate = 18,
        SetFloreyScheduleDates = 19,
        
        /// <summary>
        /// Video consult text, clinician contact and code edits.
        /// </summary>
        UpdatePatientVideoConsultTextBody = 20,
        UpdatePatientVideoConsultTextSignoff = 21,
        UpdateClinicianMobileNumber = 22,
        UpdateIsDesktopConsultation = 23,
        ApplyVideoConsultCode = 24,
        
        /// <summary>
        /// Document upload progress and message delivery changes.
        /// </summary>
        DocumentUploadInProgress = 25,
        DocumentUploadFinished = 26,
        UpdateMessageDelivery = 27,
        
        UpdateSelfBookLinkTextHeader = 28,
        UpdateSelfBookLinkTextBody = 29,
        UpdateAdviceType = 30,
        UpdateIsSendInProgress = 31,
        
        /// <summary>
        /// This group mixes self-book, send behaviour and Florey members, so the numbering does not
        /// follow the feature groups.
        /// </summary>
        UpdateSelfBookLinkTextSignOff = 32,
        UpdateMessageSendBehaviour = 33,
        UpdateFloreyScheduleTime = 34,
        UpdateFloreyAssignee = 35,
        
        /// <summary>
        /// Edits that copy text between the self-book link and the patient message.
        /// </summary>
        UpdateSelfBookTextFromPatientMessage = 36,
        UpdatePatientMessageFromSelfBook = 37,
        UpdateSelfBookSchedule = 38
    }
}
