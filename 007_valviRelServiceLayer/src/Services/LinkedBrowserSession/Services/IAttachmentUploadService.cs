/*
 * Uploads one attachment for a workspace asynchronously and returns an AttachmentUploadResult. It
 * takes the message recipient type nested in UploadPatientRecordAttachmentRequest.
 */
using System.Threading.Tasks;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Attachments;
using valviRel.Shared.Tooltips;
using static valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound.UploadPatientRecordAttachmentRequest;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public interface IAttachmentUploadService
    {
        Task<AttachmentUploadResult> Upload(int workspaceId, Attachment attachment, MessageRecipientType messageRecipientType);
    }
}
