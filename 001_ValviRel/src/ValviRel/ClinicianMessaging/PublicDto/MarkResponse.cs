using System;
using System.Collections.Generic;
using valviRel.Shared.DTO.ExternalEmail;

namespace Valvirel.ClinicianMessaging.PublicDto;

/// <summary>
/// Summary holds the state after the event; NotificationUpdates defaults to empty, and an empty
/// list means no clients need notifying.
/// </summary>
public class MarkResponse
{
    /// <summary>
    /// The resulting conversation details after the associated ConversationEvent is applied
    /// </summary>
    public ConversationSummary Summary { get; set; }

    /// <summary>
    /// The updates to be notified to all relevant clients
    /// </summary>
    /// <remarks>
    /// Notifications may not be required if the Org only has this client installed
    /// </remarks>
    public IReadOnlyCollection<ConversationUpdate> NotificationUpdates { get; set; } =
        Array.Empty<ConversationUpdate>();
}
