using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// Mutable summary of one conversation. Patient and Assignee are client-only details held beside
/// PatientId and AssignedUserId. Items starts empty rather than default, since a default
/// ImmutableArray throws when enumerated. RowVersion must be sent back unchanged with the mutations
/// listed on it. It is null from stores without ROWVERSION, so callers must accept a null value.
/// </summary>
public class ConversationSummary
{
    /// <summary>
    /// The Id of the Conversation.
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// The generated case reference for the conversation. This can be used by a GP to reference the conversation or
    /// the patient in external bookings/related work.
    /// </summary>
    public string CaseReference { get; set; }

    /// <summary>
    /// The Id of the Patient in valviRel systems.
    /// </summary>
    /// <remarks>
    /// API public, needed for/by Mobile but nothing else.
    /// </remarks>
    public string PatientId { get; set; }

    /// <summary>
    /// The external identifier for the Patient that has been provided by the sending system.
    /// </summary>
    public PatientExternalIdentityDto PatientExternalId { get; set; }

    /// <summary>
    /// The Display Name of the Patient.
    /// </summary>
    public string PatientDisplayName { get; set; }

    /// <summary>
    /// Basic details of the Patient that can be used for display.
    /// </summary>
    /// <remarks>
    /// Only used on client. Do not include this in public api. (and therefore SQL queries, too)
    /// </remarks>
    public PatientThreadPatientDetails Patient { get; set; }

    /// <summary>
    /// The Id of the User this Message has been assigned to.
    /// A <c>null</c> value indicates the Message has not been assigned.
    /// </summary>
    public string AssignedUserId { get; set; }

    /// <summary>
    /// Details of the User that this Message has been assigned to.
    /// </summary>
    /// <remarks>
    /// Only used on client. Do not include this in public api. (and therefore SQL queries, too)
    /// </remarks>
    public PatientThreadUser Assignee { get; set; }

    /// <summary>
    /// The Id of the Shared Inbox Group this Message has been assigned to.
    /// A <c>null</c> value indicates the Message has either not been assigned to a specific User or has not been
    /// assigned to the a Group.
    /// </summary>
    public string AssignedGroupId { get; set; }

    /// <summary>
    /// The email address of the external sender.
    /// An external sender is a person who sends a message via email rather than through ClinicianMessaging.
    /// A <c>null</c> value indicates the message has not been sent by an external sender (i.e. it was sent via ClinicianMessaging).
    /// </summary>
    public string From { get; set; }

    /// <summary>
    /// The email address(es) to whom the external email was sent.
    /// A <c>null</c> value indicates the message has not been sent via email.
    /// </summary>
    public string To { get; set; }

    /// <summary>
    /// Preview, MessageCount, UnreadCount, LastUpdated and the Has flags are stored values, not
    /// computed from Items. They keep whatever the sender set, even when Items is empty, so whoever
    /// fills a summary keeps them consistent.
    /// </summary>
    public string Preview { get; set; }

    /// <summary>
    /// The number of messages within the conversation
    /// </summary>
    public int MessageCount { get; set; }

    /// <summary>
    /// The number of unread messages within the conversation.
    /// </summary>
    public int UnreadCount { get; set; }

    /// <summary>
    /// The DateTime that the Conversation has had the latest Message or Event.
    /// This can be used to show the most recent message on a <see cref="Conversation"/>.
    /// </summary>
    public DateTimeOffset LastUpdated { get; set; }

    /// <summary>
    /// Whether the <see cref="Conversation"/> contains at lease one Incoming message from the GP
    /// </summary>
    public bool HasIncoming { get; set; }

    /// <summary>
    /// Whether the <see cref="Conversation"/> contains at least one Outgoing message from someone in the valviRel Org
    /// </summary>
    public bool HasOutgoing { get; set; }

    /// <summary>
    /// Whether the <see cref="Conversation"/> has been archived
    /// </summary>
    public bool IsArchived { get; set; }

    /// <summary>
    /// The list of items included in the Conversation, this can be all <see cref="ConversationItem"/> types.
    /// </summary>
    public ImmutableArray<ConversationItem> Items { get; set; } = ImmutableArray<ConversationItem>.Empty;

    /// <summary>
    /// Row version for optimistic concurrency checking (Base64-encoded SQL ROWVERSION).
    /// Null when using SQLite (ROWVERSION not supported). Clients should preserve this value
    /// and send it back with mutation requests (AssignToUser, AssignToGroup, Archive, Unarchive).
    /// </summary>
    public string RowVersion { get; set; }
}
