/*
 * Carries the identifier of an uploaded attachment; it is set once in the constructor and is
 * read-only afterwards.
 */
namespace Valvirel.PatientMessaging.PublicDto;

public class AttachmentUploadResponse
{
    public AttachmentUploadResponse(string id)
    {
        Id = id;
    }

    public string Id { get; }
}
