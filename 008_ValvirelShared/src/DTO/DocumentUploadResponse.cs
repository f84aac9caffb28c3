/*
 * Holds a link plus two string identifiers for an uploaded document.
 */
namespace valviRel.Shared.DTO
{
    public class DocumentUploadResponse
    {
        public string Link { get; set; }
        public string Id { get; set; }
        public string UrlId { get; set; }
    }
}
