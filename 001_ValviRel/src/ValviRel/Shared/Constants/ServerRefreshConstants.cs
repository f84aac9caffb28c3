/*
 * Sets the static data refresh interval to twelve hours.
 */
using System;

namespace valviRel.Shared.Constants
{
    public static class ServerRefreshConstants
    {
        public static readonly TimeSpan StaticData = TimeSpan.FromHours(12);
    }
}
