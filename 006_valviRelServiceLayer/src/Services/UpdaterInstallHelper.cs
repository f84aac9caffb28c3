using System;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Downloads and quietly installs the updater for one install location; one cancellation source
    /// covers every install started by this instance.
    /// </summary>
    public class UpdaterInstallHelper : IUpdaterInstallHelper
    {
        // By default we won't forceInstall over the top, this is an additional safety net determined by expiramentation/unforseen edge cases which might
        // arise with different types of installers, even if we've not seen them yet.
        private static readonly bool _enableMsiForceExtractOverExisting = false;
        
        private readonly ISystemCalls _systemCalls;
        private readonly IApiClientShared _apiClient;
        private readonly Func<bool> _killUpdaterProcesses;
        private readonly Func<bool> _fnCanInstallFromAppSettings;
        private readonly CancellationTokenSource _installerCancellation = new CancellationTokenSource();
        
        public UpdaterInstallHelper(
            ISystemCalls systemCalls,
            IApiClientShared apiClient,
            Func<bool> killUpdaterProcesses,
            Func<bool> fnCanInstallFromAppSettings)
        {
            _systemCalls = systemCalls;
            _apiClient = apiClient;
            _killUpdaterProcesses = killUpdaterProcesses;
            _fnCanInstallFromAppSettings = fnCanInstallFromAppSettings;
        }
        
        public void Dispose()
        {
            // Cancels any running install before disposing the source, so an install in progress
            // sees cancellation rather than a disposed token.
            _installerCancellation.CancelAndDispose();
        }

        public async Task<WrappedResult<string>> PerformUpdaterDownload(string versionUrl, InstallLocation installLocation, Action<FileProgress> onDownloadProgressChanged)
        {
            // The download folder sits next to the executing assembly and is cleared first, so a
            // leftover installer from an earlier run is never picked up.
            var updaterDownloadDirectory = _systemCalls.GetFullPathRelativeToExecuting("UpdaterDownload");
            _systemCalls.CreateClearDirectorySafe(updaterDownloadDirectory);
            return await _apiClient.DownloadUpdater(versionUrl, updaterDownloadDirectory, installLocation, onDownloadProgressChanged);
        }
        
        public async Task<StartProcessType> PerformUpdaterInstall(InstallLocation installLocation, string installerFilePath)
        {
            // The app settings check comes first, so a disabled install returns without killing
            // any running updater.
            if (!_fnCanInstallFromAppSettings())
                return StartProcessType.Failure_DisabledByAppConfig;
            
            // A failed kill only logs and the install still goes ahead; the installer has to cope
            // with an updater that is still running.
            if(!_killUpdaterProcesses())
                Log.Warning("Install Updater: Could not kill all running Updaters");
            
            // The apparent Windows install location of the UpdaterClient constrains the delivered installer
            //   as being a new user, and installing at the Local level would lead to a duplication of Updater instances.
            var fileLocation = _GetUpdaterVersionFromLocation(installLocation)?.FilePath;
        	// Null when no updater is registered at this location; that null is what lets the
        	// extract arguments below be built.
        	var registeredProgramFilePath = !fileLocation.IsNullOrEmpty() ? _systemCalls.DirectoryFromFilePathSafe(fileLocation) : null;
            // With the force flag off, extract arguments exist only when nothing is installed
            // here, so an existing install is never extracted over. The target falls back to the
            // default directory, which can itself be null for an unknown location.
            var msiExtractArgs = _enableMsiForceExtractOverExisting || registeredProgramFilePath == null
                ? new MsiExtractArgs(registeredProgramFilePath ?? _GetDefaultInstallDirectory(installLocation), "valviRel Updater")
                : null;
            
            // The version callback reads the location again after the install, so the result
            // reflects what is on disk at that point.
            return await InstallHelper.InstallQuiet(
                _systemCalls,
                _ToUpdaterProduct(installLocation),
                registeredProgramFilePath,
                installerFilePath,
                () => _GetUpdaterVersionFromLocation(installLocation),
                msiExtractArgs,
                // For Machine level install we should ALWAYS ask for user consent (can't assume this process has admin priv imo)
                //    this means we should also disable all the "silent" refusals of other install sizes
                installLocation == InstallLocation.Machine,
                _installerCancellation.Token
            );
        }
        
        /// <summary>
        /// Returns null for None or any other unexpected value, after logging a warning.
        /// </summary>
        private string _GetDefaultInstallDirectory(InstallLocation installLocation)
        {
            switch (installLocation)
            {
                case InstallLocation.UserLocal:
        	        return UpdaterInstallLocationHelper.GetLocalUpdaterDirectory(_systemCalls);
                case InstallLocation.Machine:
                    return UpdaterInstallLocationHelper.GetMachineUpdaterDirectory(_systemCalls);
                default:
                    Log.Warning($"Get Default Install Directory: Unexpected Updater Location: {installLocation}");
		            return null;
            }
        }
        
        private VersionPath _GetUpdaterVersionFromLocation(InstallLocation location)
        {
            return UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(_systemCalls)
                .GetVersionForLocation(location);
        }

        /// <summary>
        /// None maps to None rather than throwing; only values outside the enum throw.
        /// </summary>
        private ValvirelProduct _ToUpdaterProduct(InstallLocation installLocation)
        {
            switch (installLocation)
            {
                case InstallLocation.None:
                    return ValvirelProduct.None;
                case InstallLocation.UserLocal:
                    return ValvirelProduct.CurrentUserUpdater;
                case InstallLocation.Machine:
                    return ValvirelProduct.MachineUpdater;
                default:
                    throw new ArgumentOutOfRangeException(nameof(installLocation), installLocation, null);
            }
        }
    }
}
