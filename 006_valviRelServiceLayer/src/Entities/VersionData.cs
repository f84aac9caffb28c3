/*
 * Immutable release descriptors. VersionData pairs a version with a download URL, and
 * ChainVersionData adds the optional release time and ramp period that IRampedUpgradeVersion
 * exposes. UpdaterVersionData implements the same interface separately, with a machine URL, a
 * per-user URL and an optional machine-install flag. Every ramp field is nullable, so consumers
 * must handle releases that carry no release time or ramp period.
 */
using System;

namespace valviRel.ServiceLayer.Entities
{
    public class VersionData
    {
        public VersionData(Version version, string url)
        {
            Version = version;
            Url = url;
        }

        public Version Version { get; }
        public string Url { get; }
    }

    public class ChainVersionData : VersionData, IRampedUpgradeVersion
    {
        public ChainVersionData(Version version, string url, DateTimeOffset? releasedAt, double? upgradeRampPeriodHours)
            : base(version, url)
        {
            ReleasedAt = releasedAt;
            UpgradeRampPeriodHours = upgradeRampPeriodHours;
        }

        public DateTimeOffset? ReleasedAt { get; }
        public double? UpgradeRampPeriodHours { get; }
    }

    /// <summary>
    /// Does not derive from VersionData, so it has no single Url and cannot be passed where a
    /// VersionData is expected.
    /// </summary>
    public class UpdaterVersionData : IRampedUpgradeVersion
    {
        public UpdaterVersionData(Version version, string machineUrl, string userLocalUrl, bool? canInstallMachine, DateTimeOffset? releasedAt, double? upgradeRampPeriodHours)
        {
            Version = version;
            MachineUrl = machineUrl;
            UserLocalUrl = userLocalUrl;
            CanInstallMachine = canInstallMachine;
            ReleasedAt = releasedAt;
            UpgradeRampPeriodHours = upgradeRampPeriodHours;
        }

        public Version Version { get; }
        public string MachineUrl { get; }
        public string UserLocalUrl { get; }
        /// <summary>
        /// Null is a separate third state, distinct from both true and false.
        /// </summary>
        public bool? CanInstallMachine { get; }
        public DateTimeOffset? ReleasedAt { get; }
        public double? UpgradeRampPeriodHours { get; }
    }
}
