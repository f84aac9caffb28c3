/*
 * Holds the Updater installs found at machine level and at user-local level, each as a version
 * plus file path, along with the paths that were searched. Either level may be null when nothing
 * was found there. Queries take the higher of the two versions or look up a single location.
 * CreateServerDataFor copies both levels and the searched paths into an UpdaterServerInstallData
 * alongside a server version. VersionPath.FromFilePath builds the entries and yields null rather
 * than an entry without a version.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Constants;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public class UpdaterClientData
    {
        protected readonly VersionPath _machineLevel;
        protected readonly VersionPath _localLevel;
        
        public UpdaterClientData(VersionPath machineLevel, VersionPath localLevel, ImmutableList<string> searchedPaths)
        {
            _machineLevel = machineLevel;
            _localLevel = localLevel;
            SearchedPaths = searchedPaths;
            // The machine path is listed before the local one, and levels that are null are
            // filtered out.
            InstalledPaths = new[] {_machineLevel?.FilePath, _localLevel?.FilePath}.FilterNotNullImmutableArray();
        }

        public ImmutableList<string> SearchedPaths { get; }
        
        /// <summary>
        /// If only one Updater is found then this collection will have only one element.
        /// </summary>
        public ImmutableArray<string> InstalledPaths { get; }
        
        public bool IsInstalledAtLocalLevel => _localLevel != null;
        public bool IsInstalledAtMachineLevel => _machineLevel != null;
        
        public VersionPath GetVersionForLocation(InstallLocation location)
        {
            switch (location)
            {
                case InstallLocation.UserLocal:
                    return _localLevel;
                
                case InstallLocation.Machine:
                    return _machineLevel;

                default:
                    // Any other location, such as None, is logged and gives null rather than
                    // throwing.
                    Log.Warning($"{nameof(GetVersionForLocation)}: Unexpected Updater Location: {location}");
                    return null;
            }
        }

        public Version GetLatestUpdaterVersion() => _GetLatestVersionPath()?.Version;
        
        /// <summary>
        /// True only when a found version is strictly above
        /// ClientVersions.UpdaterHandlesChainUpgradeItself. An equal version, or no install at
        /// either level, gives false.
        /// </summary>
        public bool CanHandleChainUpgradeItself() => _IsLatestVersionGreaterThan(ClientVersions.UpdaterHandlesChainUpgradeItself);
        
        public string GetLatestUpdaterFilePath() => _GetLatestVersionPath()?.FilePath;
        public string GetMachineUpdaterFilePath() => _machineLevel?.FilePath;

        public UpdaterServerInstallData CreateServerDataFor(
            Version serverVersion,
            InstallLocation serverInstallLocation)
        {
            return new UpdaterServerInstallData(serverVersion, serverInstallLocation, _machineLevel, _localLevel, SearchedPaths);
        }

        private bool _IsLatestVersionGreaterThan(Version compareMinimum)
        {
            var updaterVersion = _GetLatestVersionPath()?.Version;
            return updaterVersion != null && updaterVersion > compareMinimum;
        }

        /// <summary>
        /// Orders the non-null levels by version, highest first. With neither level present this is
        /// null, so the callers' ?. give null for the version or path.
        /// </summary>
        private VersionPath _GetLatestVersionPath()
            => new[] {_localLevel, _machineLevel}
                .WhereNotNull()
                .OrderByDescendingSafe(x => x.Version)
                .FirstOrDefault();
    }

    public class VersionPath
    {
        /// <summary>
        /// Returns null for a null or empty path, a file that does not exist, or a file whose
        /// version cannot be read. Since the constructor is private and only this method calls it,
        /// a VersionPath always carries both a path and a version.
        /// </summary>
        public static VersionPath FromFilePath(ISystemCalls systemCalls, string filePath, string logContext)
        {
            if (filePath.IsNullOrEmpty() || !systemCalls.FileExists(filePath))
                return null;
         
            var version = systemCalls.GetFileVersionSafe(filePath, logContext);
            if (version == null)
                return null;
            
            return new VersionPath(version, filePath);
        }

        private VersionPath(Version version, string filePath)
        {
            FilePath = filePath;
            Version = version;
        }

        public string FilePath { get; }
        public Version Version { get; }
    }
}
