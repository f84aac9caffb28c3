/*
 * Sets the size and count limits, allowed extensions and content type prefixes for a document
 * attached to a patient message, with the combined lists built by Union.
 */
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.Shared.Constants
{
    public static class MessagePatientDocumentAttachConstants
    {
        /// <summary>
        /// 3145728 is 3 × 1024 × 1024, matching MaximumAttachmentFileSizeMBs; change both together.
        /// </summary>
        public const int MaximumAttachmentFileSizeBytes = 3145728;
        public const int MaximumAttachmentFileSizeMBs = 3;
        public const int MaximumAttachmentCount = 1;
        public static readonly ImmutableArray<string> SupportedDocumentFileExtensions = ImmutableArray.Create(".pdf", ".docx", ".doc", ".rtf");
        public static readonly ImmutableArray<string> SupportedImageFileExtensions = ImmutableArray.Create(".jpeg", ".jpg", ".png", ".tiff", ".tiff2", ".tif");
        /// <summary>
        /// Union keeps the document entries first and drops duplicates. Static fields initialise in
        /// textual order, so the two source lists must stay above this line.
        /// </summary>
        public static readonly ImmutableArray<string> SupportedFileExtensions = SupportedDocumentFileExtensions.Union(SupportedImageFileExtensions).ToImmutableArray();
        public static readonly ImmutableArray<string> ValidDocumentContentTypePrefixes = ImmutableArray.Create("application/pdf", "application/rtf", "application/msword", "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/vnd.oasis.opendocument.text");
        /// <summary>
        /// Used as a prefix, "image/" covers every image subtype.
        /// </summary>
        public static readonly ImmutableArray<string> ValidImageContentTypePrefixes = ImmutableArray.Create("image/");
        public static readonly ImmutableArray<string> ValidContentTypePrefixes = ValidDocumentContentTypePrefixes.Union(ValidImageContentTypePrefixes).ToImmutableArray();
    }
}
