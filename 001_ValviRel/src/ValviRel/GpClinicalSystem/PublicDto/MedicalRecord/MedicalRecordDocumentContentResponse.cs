/*
 * Response carrying one record document's content as Base64, with its size and an optional MIME
 * type.
 */
namespace valviRel.GpClinicalSystem.PublicDto.MedicalRecord;

public class MedicalRecordDocumentContentResponse
{
    public required string DocumentId { get; set; }
    public required string ContentBase64 { get; set; }
    public string? MimeType { get; set; }
    /// <summary>
    /// long allows sizes beyond the int range.
    /// </summary>
    public required long SizeBytes { get; set; }
}
