using System;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The running program's version, build time and last update time; any of them can be unknown.
    /// </summary>
    public class ApplicationInfo
    {
        public static ApplicationInfo Empty { get; } = new ApplicationInfo(null, null, null);

        public ApplicationInfo(Version version, DateTime? buildTime, DateTime? lastUpdatedTime)
        {
            Version = version;
            BuildTime = buildTime;
            LastUpdatedTime = lastUpdatedTime;
        }

        public Version Version { get; }
        public DateTime? BuildTime { get; }
        public DateTime? LastUpdatedTime { get; }
    }
}
