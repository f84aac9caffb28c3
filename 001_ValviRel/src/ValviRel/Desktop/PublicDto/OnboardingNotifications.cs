/*
 * Holds a nullable list of named onboarding notifications, each with an optional flag saying
 * whether to notify.
 */
using System.Collections.Immutable;

namespace Valvirel.Desktop.PublicDto
{
    public class OnboardingNotifications
    {
        public ImmutableArray<OnboardingNotification>? Notifications { get; set; }
    }

    public class OnboardingNotification
    {
        public string Name { get; set; }
		public bool? ShouldNotify { get; set; }

    }
}
