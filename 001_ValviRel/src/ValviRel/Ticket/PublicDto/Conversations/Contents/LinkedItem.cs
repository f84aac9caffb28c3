/*
 * Base for items linked from a message. System.Text.Json writes a type discriminator, and
 * AttachmentLinkedItem is registered under its own class name.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations.Contents;

[JsonPolymorphic]
[JsonDerivedType(typeof(AttachmentLinkedItem), nameof(AttachmentLinkedItem))]
public abstract record LinkedItem
{
    public required string Id { get; init; }

    public required string Description { get; init; }
}
