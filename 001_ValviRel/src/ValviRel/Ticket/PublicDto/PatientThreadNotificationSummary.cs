/*
 * Read-only list of notification summaries, set once through the constructor.
 */
using System.Collections.Immutable;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientThreadNotificationSummary
    {
        public PatientThreadNotificationSummary(
            ImmutableArray<NotificationSummary> notifications)
        {
            Notifications = notifications;
        }

        public ImmutableArray<NotificationSummary> Notifications { get; }
    }
}
