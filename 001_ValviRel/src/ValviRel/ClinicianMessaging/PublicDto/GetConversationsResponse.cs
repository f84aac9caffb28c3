using System;
using System.Collections.Generic;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// NextCursor feeds the next request's UpdatedBeforeDate; Conversations starts as an empty array.
/// </summary>
public class GetConversationsResponse
{
    /// <summary>
    /// List of conversation summaries.  Results are paged based on a
    /// cursor/last updated date.  Additional fetches should use the next cursor date.
    /// </summary>
    public IReadOnlyCollection<ConversationSummary> Conversations { get; set; } = Array.Empty<ConversationSummary>();

    /// <summary>
    /// The updated date time to use as the filter for next cursor fetch.
    /// </summary>
    public DateTimeOffset? NextCursor { get; set; }
}
