/*
 * Wraps the outcome of an attachment upload in the library's WrappedResult. Create marks success
 * with a null error and no helper text, and Fail marks failure with the given error type, optional
 * helper text and a null result, so the two factories keep success and error consistent.
 */
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public class AttachmentUploadResult : WrappedResult<AttachmentUploadResponse, ErrorType>
    {
        public static AttachmentUploadResult Create(AttachmentUploadResponse result)
            => new AttachmentUploadResult(success: true, error: default, helperText: null, result);
        
        public static AttachmentUploadResult Fail(ErrorType errorType, string helperText = null)
            => new AttachmentUploadResult(success: false, error: errorType, helperText, result: null);

        public AttachmentUploadResult(bool success, ErrorType? error, string helperText, AttachmentUploadResponse result)
            : base(success, error, helperText, result)
        {
        }
    }
}
