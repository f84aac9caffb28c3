/*
 * Base for message content. Both derived types are registered with discriminators equal to their
 * class names, so serialising through the base records which one was used.
 */
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations.Contents;

[JsonDerivedType(typeof(SimpleMessageContent), nameof(SimpleMessageContent))]
[JsonDerivedType(typeof(LinkedMessageContent), nameof(LinkedMessageContent))]
public abstract record MessageItemContent
{
}
