/*
 * Says who a conversation goes to: a workspace, a contact, or a patient together with the channel
 * used to reach them.
 */
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Valvirel.Ticket.PublicDto.Conversations;

[JsonDerivedType(typeof(WorkspaceRecipient), nameof(WorkspaceRecipient))]
[JsonDerivedType(typeof(PatientRecipient), nameof(PatientRecipient))]
[JsonDerivedType(typeof(ContactRecipient), nameof(ContactRecipient))]
[PublicAPI]
public abstract record Recipient
{
    /// <summary>
    /// Either workspaceId or patientId or contactId
    /// </summary>
    public required string Id { get; init; }
}

[PublicAPI]
public record WorkspaceRecipient : Recipient;

[PublicAPI]
public record ContactRecipient : Recipient;

[PublicAPI]
public record PatientRecipient : Recipient
{
    /// <summary>
    /// This property is required, so a patient recipient cannot be built or deserialized without
    /// it. The channel is written as a nested object with its own discriminator.
    /// </summary>
    public required PatientNotificationChannel PatientNotificationChannel { get; set; }
}
