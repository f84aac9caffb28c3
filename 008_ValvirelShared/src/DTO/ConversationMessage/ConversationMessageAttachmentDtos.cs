/*
 * Upload response returning the stored attachment's id; required init-only members must be set
 * when constructed.
 */
namespace valviRel.Shared.DTO.ConversationMessage;

public class UploadConversationMessageAttachmentResponse
{
    public required ConversationMessageAttachment Attachment { get; init; }
}

public class ConversationMessageAttachment
{
    public required string Id { get; init; }
}
