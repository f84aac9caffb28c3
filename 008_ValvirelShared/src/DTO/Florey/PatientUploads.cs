/*
 * Defines immutable, constructor-set types for patient uploads. An attachment list holds entries
 * with a URL id, file name and content type. A blob reference holds a name, storage URL and
 * content type. A request lists the attachment URL ids whose file names are wanted.
 */
using System.Collections.Immutable;
using System.ComponentModel.DataAnnotations;

namespace valviRel.Shared.DTO.Florey;

public class PatientUploads
{
    public PatientUploads(ImmutableArray<PatientUploadData> attachments)
    {
        // Stores the array as given; a default array is kept and is not replaced by an empty one.
        Attachments = attachments;
    }

    public ImmutableArray<PatientUploadData> Attachments { get; }
}

public class PatientUploadData
{
    public PatientUploadData(string attachmentUrlId, string fileName, string contentType)
    {
        AttachmentUrlId = attachmentUrlId;
        FileName = fileName;
        ContentType = contentType;
    }

    public string AttachmentUrlId { get; }
    public string FileName { get; }
    public string ContentType { get; }
}

public class PatientUploadBlobReference
{
    public PatientUploadBlobReference(string name, string storageUrl, string contentType)
    {
        Name = name;
        StorageUrl = storageUrl;
        ContentType = contentType;
    }

    public string ContentType { get; }
    public string Name { get; }
    public string StorageUrl { get; }
}

public class GetPatientUploadFileNamesRequest
{
    public GetPatientUploadFileNamesRequest(ImmutableArray<string>? attachmentUrlIds)
    {
        AttachmentUrlIds = attachmentUrlIds;
    }

    /// <summary>
    /// Nullable, so Required rejects a missing list, while an empty array still passes validation.
    /// </summary>
    [Required]
    public ImmutableArray<string>? AttachmentUrlIds { get; }
}
