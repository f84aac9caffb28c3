/*
 * The attachment kind of LinkedItem; it adds no members and only gives JSON serialisation a
 * distinct discriminator.
 */
namespace Valvirel.Ticket.PublicDto.Conversations.Contents;

public record AttachmentLinkedItem : LinkedItem
{
}
