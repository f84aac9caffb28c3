/*
 * Decides whether a Florey template's availability state allows the template to be used.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public static class TemplateExtensions
    {
        public static bool IsAvailable(this FloreyTemplate.FloreyAvailabilityState availability)
        {
            switch (availability)
            {
                case FloreyTemplate.FloreyAvailabilityState.FreeAvailable:
                case FloreyTemplate.FloreyAvailabilityState.PaywallAvailable:
                case FloreyTemplate.FloreyAvailabilityState.ValviRelPlusAvailable:
                    // The three states whose names end in Available return true.
                    return true;
                case FloreyTemplate.FloreyAvailabilityState.PaywallBlocked:
                case FloreyTemplate.FloreyAvailabilityState.FreeComingSoon:
                case FloreyTemplate.FloreyAvailabilityState.PaywallComingSoon:
                case FloreyTemplate.FloreyAvailabilityState.ValviRelPlusBlocked:
                case FloreyTemplate.FloreyAvailabilityState.ValviRelPlusComingSoon:
                    // The five blocked or coming-soon states return false.
                    return false;
                case FloreyTemplate.FloreyAvailabilityState.None:
                default:
                    // None and any value without a case throw ArgumentOutOfRangeException instead
                    // of returning false, so a new availability state needs its own case here.
                    throw new ArgumentOutOfRangeException(nameof(availability), availability, null);
            }
        }
    }
}
