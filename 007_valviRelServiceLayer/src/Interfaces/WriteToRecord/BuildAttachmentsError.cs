/*
 * Lists four ways that building attachments for writing to the record can fail.
 */
namespace valviRel.ServiceLayer.Interfaces.WriteToRecord
{
    public enum BuildAttachmentsError
    {
        FetchFailed,
        InvalidType,
        CreateFailed,
        InvalidOwner
    }
}
