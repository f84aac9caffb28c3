/*
 * Says who created a conversation: a user within a workspace, the system, a patient or a contact.
 * Each is serialized polymorphically with its subclass name as the discriminator.
 */
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Valvirel.Ticket.PublicDto.Conversations;

[JsonDerivedType(typeof(UserCreator), nameof(UserCreator))]
[JsonDerivedType(typeof(SystemCreator), nameof(SystemCreator))]
[JsonDerivedType(typeof(PatientCreator), nameof(PatientCreator))]
[JsonDerivedType(typeof(ContactCreator), nameof(ContactCreator))]
[PublicAPI]
public abstract record Creator;

[PublicAPI]
public record UserCreator : Creator
{
    public required string Id { get; init; }
    public required string WorkspaceId { get; init; }
}

/// <summary>
/// This type has no fields, so in JSON only the discriminator identifies it.
/// </summary>
[PublicAPI]
public record SystemCreator : Creator;

[PublicAPI]
public record PatientCreator : Creator
{
    public required string Id { get; init; }
}

[PublicAPI]
public record ContactCreator : Creator
{
    public required string Id { get; init; }
}
