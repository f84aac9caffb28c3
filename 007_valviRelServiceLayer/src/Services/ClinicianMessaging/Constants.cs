/*
 * Holds the one-second throttle interval used for pushed updates.
 */
using System;

namespace valviRel.ServiceLayer.Services.ClinicianMessaging {
    public static class Constants {
        public static readonly TimeSpan PushedUpdatesThrottle = TimeSpan.FromSeconds(1);
    }
}
