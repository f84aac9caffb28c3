using System.Collections.Immutable;

namespace valviRel.Shared.DTO.ClinicianMessaging;

public class NotificationState
{
    /// <summary>
    /// All three lists start as Empty, so a state with nothing unread serialises empty lists rather
    /// than default arrays.
    /// </summary>
    public ImmutableArray<string> UnreadMessageIds { get; set; } = ImmutableArray<string>.Empty;
    public ImmutableArray<string> UnreadEventIds { get; set; } = ImmutableArray<string>.Empty;

    /// <remarks>
    /// Added when we introduced the "G.P. notifications" that imitate Native.Iris notifications. Not present on browser web notifications.
    /// </remarks>
    public ImmutableArray<string> UnreadOutgoingMessageIds { get; set; } = ImmutableArray<string>.Empty;
}
