/*
 * Version responses for desktop updates. A shared base holds the version string, an optional
 * release time and a ramp period in hours. The chain response adds a URL, and the updater response
 * adds local and machine URLs plus a machine-install flag. A separate response reports version
 * validity.
 */
using System;

namespace Valvirel.Desktop.PublicDto
{
    public class BaseVersionResponse
    {
        public string Version { get; set; }

        public DateTimeOffset? ReleasedAt { get; set; }

        public double? UpgradeRampPeriodHours { get; set; }
    }

    public class ChainVersionResponse : BaseVersionResponse
    {
        public string Url { get; set; }
    }

    public class UpdaterVersionResponse : BaseVersionResponse
    {
        public string LocalUrl { get; set; }

        public string MachineUrl { get; set; }

        public bool? InstallMachine { get; set; }
    }

    public class VersionValidityResponse
    {
        public VersionValidity? Validity { get; set; }

        public enum VersionValidity
        {
            Valid,
            FailedTooOld,
            FailedBadRelease,
        }
    }
}
