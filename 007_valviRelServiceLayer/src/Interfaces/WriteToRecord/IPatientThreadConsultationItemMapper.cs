/*
 * Defines how patient-thread content is mapped into medical-record consultation items, and the
 * errors that mapping can report. SMS, email and NhsApp message mapping are synchronous and return
 * items directly. Patient-initiated and Florey notes are mapped asynchronously, take a
 * createAttachments flag and may fail with a MapConsultationError. A conversation label maps to a
 * single item.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Library;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto.Conversations.Contents;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.WriteToRecord;

namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    /// <summary>
    /// Failure reasons for the Try-prefixed mappers; NoteMightBeStale has a counterpart of the same
    /// name in WriteToRecordError.
    /// </summary>
    public enum MapConsultationError
    {
        NoteInvalid,
        NoteMightBeStale,
        AttachmentError,
        FetchMediaFailed,
        Unknown
    }
    
    public interface IPatientThreadConsultationItemMapper
    {
        ImmutableArray<Shared.MedicalRecord.ConsultationItem> MapFromSms(IReadOnlyCollection<PatientThreadContentSMS> smsContent, string mobileNumber,
            DateTimeOffset createdAt, bool isFromScribeConsultation);
        ImmutableArray<Shared.MedicalRecord.ConsultationItem> MapFromEmail(IReadOnlyCollection<PatientThreadContentEmail> emailContent, string emailAddress,
            DateTimeOffset createdAt, bool isFromScribeConsultation);
        ImmutableArray<Shared.MedicalRecord.ConsultationItem> MapFromNhsAppMessage(IReadOnlyCollection<PatientThreadContentNhsAppMessage> nhsAppContent,
            DateTimeOffset createdAt, bool isFromScribeConsultation);
        /// <summary>
        /// Returns a WrappedResult rather than bare items, so callers must handle a
        /// MapConsultationError before using the items.
        /// </summary>
        Task<WrappedResult<ImmutableArray<Shared.MedicalRecord.ConsultationItem>, MapConsultationError>> TryMapFromPatientInitiated(PatientThreadPatientInitiated patientInitiatedNote,
            OrgId orgId, PatientKey patientKey, bool createAttachments);
        Task<WrappedResult<ImmutableArray<Shared.MedicalRecord.ConsultationItem>, MapConsultationError>> TryMapFromFloreyResponses(PatientThreadFlorey floreyNote,
            OrgId orgId, PatientKey patientKey,  bool createAttachments);
        Task<Shared.MedicalRecord.ConsultationItem> MapFromConversationLabel(string conversationLabel, DateTimeOffset createdAt);
    }
}
