/*
 * Declares the attachment operations of the service layer. It covers checking and fetching patient
 * documents from the provider by PatientIdentity, loading a file from disk under a byte-size cap,
 * building a record summary from chosen PatientRecordSection values, and writing or clearing temp
 * files for summaries and document previews. The provider and file calls are asynchronous and
 * return WrappedResult values. The temp-file calls are synchronous and return
 * WrappedResult<string>.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IAttachmentService
    {
        Task<PrincipalSystemFeatureState> CanGetAttachmentsFromProvider(PatientIdentity identity);
        Task<WrappedResult<Attachment>> GetAttachmentFromFileSystem(string filePath, long maximumAttachmentFileSizeBytes);
        Task<WrappedResult<Attachment>> GetAttachmentFromProvider(PatientIdentity identity, string documentId);
        Task<WrappedResult<ImmutableArray<ProviderAttachmentMetadata>>> GetAttachmentsFromProvider(PatientIdentity identity);
        Task<WrappedResult<Attachment>> GeneratePatientRecordSummary(PatientIdentity identity, ImmutableArray<PatientRecordSection> includedSections, PatientThreadPatient patient);
        WrappedResult<string> GeneratePatientRecordSummaryTempFile(byte[] contents, string fileName);
        /// <summary>
        /// Each temp-file generator has its own Clear method that returns a bool, so summary temp
        /// files and preview temp files are cleared separately.
        /// </summary>
        bool ClearPatientRecordSummaryTempFiles();
        WrappedResult<string> GenerateDocumentPreviewTempFile(byte[] contents, string fileName);
        bool ClearDocumentPreviewTempFiles();
        bool ShouldPreLoadAttachments();
        void RegisterUserViewedAttachments();
    }
}
