/*
 * Immutable description of the running application, built only through two factory methods that
 * pick the application name and ApplicationVersion together. The chain context reports the chain
 * version as its own version, and the updater context reports the updater version. Both contexts
 * also carry the chain and updater versions and the machine identifier.
 */
using System;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Entities
{
    public class ApplicationContext : IApplicationContext
    {
        /// <summary>
        /// Created once per process and shared by every instance, unlike the per-instance values
        /// set by the constructor.
        /// </summary>
        public static Guid ProcessKey { get; } = Guid.NewGuid();
        public string ApplicationName { get; }
        public Version ApplicationVersion { get; }
        public Version ChainVersion { get; }
        public Version UpdaterVersion { get; }
        public string MachineId { get; }

        private ApplicationContext(string applicationName, Version applicationVersion, Version chainVersion, Version updaterVersion, string machineId)
        {
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
            ChainVersion = chainVersion;
            UpdaterVersion = updaterVersion;
            MachineId = machineId;
        }

        /// <summary>
        /// ApplicationVersion and ChainVersion are the same value here; the updater version is
        /// still kept for reference.
        /// </summary>
        public static ApplicationContext CreateChain(Version chainVersion, Version updaterVersion, string machineIdentifier)
        {
            return new ApplicationContext("valviRel Chain", chainVersion, chainVersion, updaterVersion, machineIdentifier);
        }
        
        public static ApplicationContext CreateUpdater(Version chainVersion, Version updaterVersion, string machineIdentifier)
        {
            return new ApplicationContext("valviRel Updater", updaterVersion, chainVersion, updaterVersion, machineIdentifier);
        }
    }
}
