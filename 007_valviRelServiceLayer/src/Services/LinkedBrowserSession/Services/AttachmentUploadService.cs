/*
 * Checks an attachment against a size limit and a content type, then uploads it through the API
 * client to one of two endpoints chosen by recipient type. Both checks run before any network
 * call, so a rejected file never reaches the server. The two upload paths have the same shape.
 * Each calls the client, and on failure it logs and returns RequestFailed. Otherwise it wraps the
 * server's ids, the local attachment id and the measured size in an AttachmentUploadResponse.
 */
using System.Threading.Tasks;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Attachments;
using Serilog;
using Valvirel.Library.Extensions;
using Serilog.Events;
using valviRel.Shared.DTO.ConversationMessage;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class AttachmentUploadService : IAttachmentUploadService
    {
        /// <summary>
        /// 3 × 1024 × 1024 = 3145728 bytes. FileSizeLimitMb only feeds the error text, so the two
        /// constants must be changed together.
        /// </summary>
        private const long FileSizeLimitBytes = 3145728L;
        private const int FileSizeLimitMb = 3;

        private readonly IApiClient _apiClient;

        public AttachmentUploadService(IApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public async Task<AttachmentUploadResult> Upload(
            int workspaceId,
            Attachment attachment,
            UploadPatientRecordAttachmentRequest.MessageRecipientType messageRecipientType)
        {
            // Missing contents count as zero bytes and pass the check. The comparison is strict,
            // so a file of exactly 3145728 bytes is accepted and one of 3145729 bytes is rejected
            // with FileTooBig.
            var fileSizeBytes = attachment.Contents?.Length ?? 0;
            if (fileSizeBytes > FileSizeLimitBytes)
                return AttachmentUploadResult.Fail(
                    ErrorType.FileTooBig,
                    $"File size exceeded maximum of {FileSizeLimitMb}mb");

            // The content type is looked up from the file name through System.Web.MimeMapping. The
            // lookup is wrapped in PerformSafe.Perform with an error-level log message for when no
            // type is found.
            var contentType = PerformSafe.Perform(() => System.Web.MimeMapping.GetMimeMapping(attachment.FileName), "Could not find ContentType", LogEventLevel.Error);
            // An empty or whitespace content type stops the upload with FileTypeInvalid and no
            // message text.
            if (contentType.IsNullEmptyOrWhiteSpace()) 
                return AttachmentUploadResult.Fail(ErrorType.FileTypeInvalid);

            // Only Clinician goes to the conversation-message attachment endpoint. Every other
            // recipient value falls through to the patient upload.
            switch (messageRecipientType)
            {
                case UploadPatientRecordAttachmentRequest.MessageRecipientType.Clinician:
                    return await _UploadAttachmentForClinician(workspaceId, attachment, fileSizeBytes, contentType);
                default:
                    return await _UploadAttachmentForPatient(workspaceId, attachment, fileSizeBytes, contentType);
            }
        }
        
        private async Task<AttachmentUploadResult> _UploadAttachmentForPatient(int workspaceId, Attachment attachment, long fileSizeBytes, string contentType)
        {
            var result = await _apiClient.PatientAdviceUploadDocumentWithResponse(attachment.Contents, attachment.FileName, contentType, workspaceId);
            if (!result.Success)
            {
                // The server error is only logged; the caller gets a bare RequestFailed.
                Log.Error("AttachmentUploadService: Could not upload for patient message {documentId}: {serverError}", attachment.Id, result.Error);
                return AttachmentUploadResult.Fail(ErrorType.RequestFailed);
            }

            // documentId echoes the local attachment Id so the caller can match the server ids to
            // its own document. sizeBytes is the locally measured size, not a value from the
            // server.
            return AttachmentUploadResult.Create(new AttachmentUploadResponse
            (
                documentId: attachment.Id,
                serverId: result.Result.Id,
                serverUrlId: result.Result.UrlId,
                sizeBytes: fileSizeBytes
            ));
        }
        
        private async Task<AttachmentUploadResult> _UploadAttachmentForClinician(int workspaceId, Attachment attachment, long fileSizeBytes, string contentType)
        {
            var result = await _apiClient.UploadConversationMessageAttachmentWithResponse(attachment.Contents, attachment.FileName, contentType, workspaceId);
            if (!result.Success)
            {
                Log.Error("AttachmentUploadService: Could not upload for clinician message {documentId}: {serverError}", attachment.Id, result.Error);
                return AttachmentUploadResult.Fail(ErrorType.RequestFailed);
            }

            // On this path the server id is taken from the nested Attachment, and serverUrlId is
            // always null.
            return AttachmentUploadResult.Create(new AttachmentUploadResponse
            (
                documentId: attachment.Id,
                serverId: result.Result.Attachment.Id,
                serverUrlId: null,
                sizeBytes: fileSizeBytes
            ));
        }
    }
}
