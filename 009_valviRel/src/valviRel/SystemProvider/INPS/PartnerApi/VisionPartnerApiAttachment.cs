/*
 * Holds a record document's id together with its decoded bytes, as returned by the partner API
 * wrapper.
 */
namespace valviRel.SystemProvider.INPS.PartnerApi
{
    public class VisionPartnerApiAttachment
    {
        public VisionPartnerApiAttachment(string documentId, byte[] contents)
        {
            DocumentId = documentId;
            Contents = contents;
        }

        public string DocumentId { get; }
        public byte[] Contents { get; }
    }
}
