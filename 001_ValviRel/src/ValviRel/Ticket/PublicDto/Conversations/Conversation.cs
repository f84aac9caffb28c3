/*
 * Read-only records describing a conversation, its members and its items, meant for JSON
 * serialization. A Conversation holds its items as the abstract ConversationItem. System.Text.Json
 * can therefore write and read a MessageConversationItem through the base type by using the
 * registered discriminator.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto.Conversations;

public record Conversation
{
    public required string Id { get; init; }

    public required ConversationStatus Status { get; init; }

    public required Assignee Assignee { get; init; }

    public required bool IsUrgent { get; init; }

    /// <summary>
    /// Required only means the initializer must set it; null is still allowed. This is the one
    /// Conversation property with a public setter, so it can change after construction.
    /// </summary>
    public required string? PatientId { get; set; }

    public required IReadOnlyCollection<Member> Members { get; init; }

    public required IReadOnlyCollection<ConversationItem> ConversationItems { get; init; }
}

/// <summary>
/// The discriminator value is the class name via nameof. Renaming MessageConversationItem therefore
/// changes the type tag written to and expected in JSON.
/// </summary>
[JsonDerivedType(typeof(MessageConversationItem), typeDiscriminator: nameof(MessageConversationItem))]
public abstract record ConversationItem
{
    public required string Id { get; init; }
    public required System.DateTimeOffset CreatedAt { get; init; }
    public required Creator CreatedBy { get; init; }
}

public record MessageConversationItem : ConversationItem
{
    public required IReadOnlyCollection<Notification> Notifications { get; init; }
    public required Contents.MessageItemContent Content { get; init; }
    public required IReadOnlyCollection<ReadingUser> ReadBy { get; init; }
    public required IReadOnlyCollection<IntegrationAction> IntegrationActions { get; init; }
    /// <summary>
    /// Not required, so it stays null unless a send time is supplied.
    /// </summary>
    public System.DateTimeOffset? ScheduledSendTime { get; init; }
}

public record Notification
{
    public required Recipient Recipient { get; init; }

    public required NotificationStatus Status { get; init; }
}
