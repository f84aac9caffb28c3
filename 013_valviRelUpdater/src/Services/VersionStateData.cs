/*
 * Holds a snapshot of version facts: the installed chain, the latest web release, the downloaded
 * installer and the directories to delete. GetVersionAction picks the next VersionStateAction from
 * it, and CanSuggestForceUpgrade decides whether a forced upgrade may be offered. Both read a
 * PreviousActionTracker, so repeated download and install attempts per version are capped.
 */
using System;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;

namespace valviRel.Updater.Services
{
    public class VersionStateData
    {
        /// <summary>
        /// Downloading a given web version stops being chosen once the tracker counts three
        /// attempts.
        /// </summary>
        public const int DownloadAttemptLimit = 3;

        public VersionStateData(VersionPath installedChainPath, ChainVersionData latestWebVersionData, VersionPath latestDownloadInstallerPath, string[] deleteDirectories)
        {
            InstalledChainPath = installedChainPath;
            LatestWebVersionData = latestWebVersionData;
            LatestDownloadInstallerPath = latestDownloadInstallerPath;
            DeleteDirectories = deleteDirectories;
        }

        /// <summary>
        /// Nothing is known and nothing is to be deleted, so GetVersionAction on it yields
        /// NonePossible.
        /// </summary>
        public static VersionStateData Empty { get; } = new VersionStateData(null, null, null, Array.Empty<string>());

        public VersionPath InstalledChainPath { get; }
        
        public ChainVersionData LatestWebVersionData { get; }
        public Version LatestWebVersion => LatestWebVersionData?.Version;
        
        public VersionPath LatestDownloadInstallerPath { get; }
        
        public string[] DeleteDirectories { get; }

        /// <summary>
        /// The rules are checked in order and the first match wins. First comes up to date, or
        /// deleting leftovers, then installing a downloaded installer. Next is downloading the
        /// latest web version within the limits. Otherwise the result is deleting leftovers or
        /// doing nothing.
        /// </summary>
        public VersionStateAction GetVersionAction(PreviousActionTracker tracker, int installLimit, ISystemCalls systemCalls)
        {
            var installedChainVersion = InstalledChainPath?.Version;
            var anyInstalled = installedChainVersion != null;
            
            var latestWebVersionData = LatestWebVersionData;
            var webChainVersion = latestWebVersionData?.Version;
            
            // Up to date means installed and not older than either the web version or the
            // downloaded installer; a missing web version or installer counts as no newer one.
            if (anyInstalled && (webChainVersion == null || installedChainVersion >= webChainVersion) &&
                (LatestDownloadInstallerPath == null || installedChainVersion >= LatestDownloadInstallerPath.Version))
            {
                return DeleteDirectories.Any() ? VersionStateAction.DeleteDirectories : VersionStateAction.UpToDate;
            }

            if (anyInstalled == false && LatestDownloadInstallerPath != null)
            {
                return VersionStateAction.RunInstallerFirstTime;
            }

            // Example: installed 2.0, web 2.1, downloaded installer 2.1. The first check fails,
            // something is installed, and 2.1 >= 2.1 here gives RunInstallerUpdate. An installer
            // older than the web version falls through to downloading.
            if (LatestDownloadInstallerPath != null && 
                (webChainVersion == null || LatestDownloadInstallerPath.Version >= webChainVersion))
            {
                if (anyInstalled == false)
                {
                    return VersionStateAction.RunInstallerFirstTime;
                }
                
                return VersionStateAction.RunInstallerUpdate;
            }

            var machineIdentifier = systemCalls.GetMachineIdentifierSafe();

            // A download needs a known web version, fewer than DownloadAttemptLimit downloads of
            // it, and fewer than installLimit installs of it on this machine. It also needs one of
            // these: nothing installed, RunChainInitial set, or the release's ramp time for
            // installs has passed.
            if (webChainVersion != null && tracker.DownloadAttemptCountFor(webChainVersion) < DownloadAttemptLimit &&
                tracker.InstallAttempt.CountFor(webChainVersion, machineIdentifier) < installLimit &&
                (anyInstalled == false || tracker.RunChainInitial || latestWebVersionData.IsAfterRampTimeForInstall(systemCalls)))
            {
                return VersionStateAction.DownloadLatestInstaller;
            }

            return DeleteDirectories.Any() ? VersionStateAction.DeleteDirectories : VersionStateAction.NonePossible;
        }

        /// <summary>
        /// Returns true only when a web version exists that is newer than the installed one, or
        /// nothing is installed. Install attempts for that version on machineId must also have
        /// reached installLimit. For example, with a limit of 2, two recorded attempts return true
        /// and one returns false.
        /// </summary>
        public bool CanSuggestForceUpgrade(PreviousActionTracker tracker, string machineId, int installLimit)
        {
            var latestVersion = LatestWebVersion;
            if (latestVersion == null)
            {
                return false;
            }

            var installedChainVersion = InstalledChainPath?.Version;
            if (installedChainVersion != null && installedChainVersion >= latestVersion)
            {
                return false;
            }

            if (tracker.InstallAttempt.CountFor(latestVersion, machineId) < installLimit)
            {
                return false;
            }

            return true;
        }
    }
}
