using System;
using System.Linq;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// Every filter is optional. To page, copy the previous response's NextCursor into
/// UpdatedBeforeDate and keep Limit and the other filters as they were. For example, with Limit 50
/// and a cursor of 10:00, the next request asks for conversations updated before 10:00.
/// NOT_ASSIGNED is a literal value, distinct from null. Sort is init-only, so it can be set only
/// when the request is created.
/// </summary>
public class GetConversationsRequest
{
    /// <summary>
    /// Filter <see cref="ConversationSummary"/>s for one or more patients in valviRel systems.
    /// </summary>
    public PatientFilter Patient { get; set; }

    /// <summary>
    /// Filter conversations to exclude those that contain all read messages.
    /// </summary>
    /// <remarks>
    /// This is applied to all conversations for the given Organisation, so may mix and match
    /// restricted results for a particular Patient filter.
    /// </remarks>
    public bool? ExcludeRead { get; set; }

    /// <summary>
    /// Filter the conversation to include only those with at least one incoming message from the GP.
    /// </summary>
    /// <remarks>
    /// This is applied to all conversations for the given Organisation, so may mix and match
    /// restricted results for a particular Patient filter.
    /// </remarks>
    public bool? HasIncoming { get; set; }

    /// <summary>
    /// Filter the conversation to include only those with at least one outgoing message from someone in the valviRel Org
    /// </summary>
    /// <remarks>
    /// This is applied to all conversations for the given Organisation, so may mix and match
    /// restricted results for a particular Patient filter.
    /// </remarks>
    public bool? HasOutgoing { get; set; }

    /// <summary>
    /// Filter the conversation to include only those with at archived or not.
    /// </summary>
    /// <remarks>
    /// This is applied to all conversations for the given Organisation, so may mix and match
    /// restricted results for a particular Patient filter.
    /// </remarks>
    public bool? IsArchived { get; set; }

    /// <summary>
    /// Filter conversations to those assigned to this user.
    /// Pass explicit <c>NOT_ASSIGNED</c> to return only conversations not assigned to any user.
    /// </summary>
    public string AssigneeUserId { get; set; }

    /// <summary>
    /// Filter conversations to those assigned to this shared inbox group.
    /// Pass explicit <c>NOT_ASSIGNED</c> to return only conversations not assigned to any group.
    /// </summary>
    public string AssigneeGroupId { get; set; }

    /// <summary>
    /// Filter conversations whose <see cref="ConversationSummary.LastUpdated"/> is before this date.
    /// </summary>
    public DateTimeOffset? UpdatedBeforeDate { get; set; }

    /// <summary>
    /// Filter conversations on the maximum length of the list.
    /// </summary>
    public int? Limit { get; set; }

    /// <summary>
    /// The sort field and direction.
    /// </summary>
    public ConversationSort Sort { get; init; }
}
