/*
 * Holds fixed metadata for one provider document: its id, file name, descriptive text and an
 * optional time it was added. The constructor stores the values without checks, so any of them may
 * be null.
 */
namespace valviRel.Shared.Attachments
{
    using System;

    public class ProviderAttachmentMetadata
    {
        public ProviderAttachmentMetadata(string documentId, string fileName, string descriptiveText, DateTime? addedAt)
        {
            DocumentId = documentId;
            FileName = fileName;
            DescriptiveText = descriptiveText;
            AddedAt = addedAt;
        }

        public string DocumentId { get; }

        public string FileName { get; }

        public string DescriptiveText { get; }

        public DateTime? AddedAt { get; }
    }
}
