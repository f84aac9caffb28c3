/*
 * Settable description of one record attachment, listed by PatientAttachmentsResponse; AddedAt may
 * be null.
 */
using System;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public class AttachmentMetadata
    {
        public string DocumentId { get; set; }
        public string FileName { get; set; }
        public string DescriptiveText { get; set; }
        public DateTime? AddedAt { get; set; }
    }
}
