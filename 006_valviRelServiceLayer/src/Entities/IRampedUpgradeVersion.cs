using System;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// A released version whose install is spread over a ramp period after its release time.
    /// </summary>
    public interface IRampedUpgradeVersion
    {
        Version Version { get; }
        DateTimeOffset? ReleasedAt { get; }
        double? UpgradeRampPeriodHours { get; }
    }
}
