using System.Collections.Generic;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

public class ArchiveRequest
{
    public string? RowVersionBase64 { get; set; }
}

public class ArchiveResponse
{
    public ConversationSummary? Summary { get; set; }

    /// <summary>
    /// Starts as an empty collection, not null, when nothing assigns it.
    /// </summary>
    public IReadOnlyCollection<ConversationUpdate> NotificationUpdates { get; set; } = [];
}

/// <summary>
/// Unarchiving posts and answers the same shapes as archiving, to the conversation's unarchive route.
/// </summary>
public class UnarchiveRequest : ArchiveRequest
{
}

public class UnarchiveResponse : ArchiveResponse
{
}

public class AssignResponse
{
    public ConversationSummary? Summary { get; set; }

    public IReadOnlyCollection<ConversationUpdate> NotificationUpdates { get; set; } = [];
}
