/*
 * Says who a conversation is assigned to, either a user or a team. System.Text.Json writes the
 * subclass name as the type discriminator beside the shared Id.
 */
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Valvirel.Ticket.PublicDto.Conversations;

[JsonDerivedType(typeof(UserAssignee), nameof(UserAssignee))]
[JsonDerivedType(typeof(TeamAssignee), nameof(TeamAssignee))]
[PublicAPI]
public abstract record Assignee
{
    public required string Id { get; init; }
}

[PublicAPI]
public record UserAssignee : Assignee;

[PublicAPI]
public record TeamAssignee : Assignee;
