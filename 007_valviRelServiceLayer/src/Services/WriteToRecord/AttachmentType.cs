/*
 * Attachment kinds for writing to the record, with Unknown as the default.
 */
namespace valviRel.ServiceLayer.Services.WriteToRecord
{
    public enum AttachmentType
    {
        Unknown,
        Photo,
        Document
    }
}
