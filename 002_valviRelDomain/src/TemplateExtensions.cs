/*
 * Maps each Florey availability state to whether it can be used. The three available states give
 * true, and the blocked and coming-soon states give false. None, or any value not listed, throws
 * ArgumentOutOfRangeException, so a newly added state needs its own case here before it can be
 * checked.
 */
using System;

namespace valviRel.Domain
{
    public static class TemplateExtensions
    {
        public static bool IsAvailable(this FloreyMessageTemplate.FloreyAvailabilityState availability) {
            switch (availability) {
                case FloreyMessageTemplate.FloreyAvailabilityState.FreeAvailable:
                case FloreyMessageTemplate.FloreyAvailabilityState.PaywallAvailable:
                case FloreyMessageTemplate.FloreyAvailabilityState.ValviRelPlusAvailable:
                    return true;
                case FloreyMessageTemplate.FloreyAvailabilityState.PaywallBlocked:
                case FloreyMessageTemplate.FloreyAvailabilityState.FreeComingSoon:
                case FloreyMessageTemplate.FloreyAvailabilityState.PaywallComingSoon:
                case FloreyMessageTemplate.FloreyAvailabilityState.ValviRelPlusBlocked:
                case FloreyMessageTemplate.FloreyAvailabilityState.ValviRelPlusComingSoon:
                    return false;
                case FloreyMessageTemplate.FloreyAvailabilityState.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(availability), availability, null);
            }
        }
    }
}
