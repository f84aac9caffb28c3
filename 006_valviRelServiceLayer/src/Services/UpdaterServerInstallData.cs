/*
 * Extends the client install data with a version and target location offered by the server, and
 * decides whether installing that version would be an upgrade at that location. Instances come
 * from UpdaterClientData.CreateServerDataFor, which passes on its own levels and searched paths.
 */
using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    public class UpdaterServerInstallData : UpdaterClientData
    {
        private readonly Version _serverVersion;

        public UpdaterServerInstallData(Version serverVersion, InstallLocation serverInstallLocation, VersionPath machineLevel, VersionPath localLevel, ImmutableList<string> searchedPaths) : base(machineLevel, localLevel, searchedPaths)
        {
            _serverVersion = serverVersion;
            ServerInstallLocation = serverInstallLocation;
        }

        public InstallLocation ServerInstallLocation { get; }
        public Version ServerVersion => _serverVersion;

        /// <summary>
        /// Compares the server version only against the install at ServerInstallLocation. For
        /// example, server 2.1 against local 2.0 gives true, against local 2.1 gives false, and
        /// against no local install gives true. A null server version or the None location gives
        /// false, and values outside the enum throw.
        /// </summary>
        public bool IsServerVersionNewer
        {
            get
            {
                if (_serverVersion == null)
                    return false;
                
                switch (ServerInstallLocation)
                {
                    case InstallLocation.None:
                        Log.Warning($"{nameof(IsServerVersionNewer)}: Unexpected Updater Location: {ServerInstallLocation}");
                        return false;
                    
                    case InstallLocation.UserLocal:
                        var localVersion = _localLevel?.Version;
                        return localVersion == null || localVersion < _serverVersion;
                    
                    case InstallLocation.Machine:
                        var machineVersion = _machineLevel?.Version;
                        return machineVersion == null || machineVersion < _serverVersion;
                    
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}
