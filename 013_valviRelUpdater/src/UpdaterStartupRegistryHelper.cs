/*
 * Registers the updater to start at login. All the work runs inside one PerformSafe.Action, so an
 * exception in any step ends the rest of them. The latest updater path is always registered first.
 * For a machine-level install, the code then ensures a common startup folder shortcut and a
 * machine registry key. It does both only when elevated and otherwise calls the supplied callback,
 * which the startup code uses to restart as admin.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Constants;
using valviRel.Updater.Services;
using Serilog;
using Serilog.Events;

namespace valviRel.Updater
{
    public static class UpdaterStartupRegistryHelper
    {
        public static void WriteUpdaterToStartupRegistryAndCommonStartupFolder(ISystemCalls systemCalls, IUpdaterService updaterService, Action fnPerformNotAdmin)
        {
            PerformSafe.Action(() =>
            {
                UpdaterClientData updaterClientData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(systemCalls);
                string? latestUpdaterFilePath = updaterClientData.GetLatestUpdaterFilePath();
                Version? latestUpdaterVersion = updaterClientData.GetLatestUpdaterVersion();
                var currentRunningFilePath = systemCalls.GetCurrentProcessFilePath();
                var currentRunningVersion = systemCalls.GetFileVersionSafe(currentRunningFilePath, "Updater Current Version");

                void LogWarningUnlessLocalBuild(string template, params object[] propertyValues)
                {
                    // When the running version equals the default local build version, these
                    // mismatches are logged at Information instead of Warning.
                    Log.Write(currentRunningVersion != null && currentRunningVersion == ClientVersions.DefaultLocalBuildVersion
                            ? LogEventLevel.Information
                            : LogEventLevel.Warning,
                        template,
                        propertyValues);
                }

                // A missing path is only logged; it is still passed to TryAddStartOnLaunchRegKey
                // below.
                if (latestUpdaterFilePath.IsNullEmptyOrWhiteSpace())
                {
                    LogWarningUnlessLocalBuild("Add Updater to registry startup apps: Could not find installed updater location.\nRunning Path: {currentRunningFilePath}", currentRunningFilePath);
                }

                // Logs when either version is unknown or the running one is older, for example 1.2
                // running with 1.4 installed; nothing is changed here.
                if (currentRunningVersion == null || latestUpdaterVersion == null || currentRunningVersion < latestUpdaterVersion)
                {
                    LogWarningUnlessLocalBuild("Latest Updater Data: {latestUpdaterVersion} {latestUpdaterFilePath}\nRunning Updater Data: {currentRunningVersion} {currentRunningFilePath}",
                        latestUpdaterVersion,
                        latestUpdaterFilePath,
                        currentRunningVersion,
                        currentRunningFilePath);
                }

                // Runs on every call, elevated or not; the machine path below is registered with
                // false instead.
                updaterService.TryAddStartOnLaunchRegKey(latestUpdaterFilePath, true);

                if (updaterClientData.IsInstalledAtMachineLevel)
                {
                    // Assumes a machine path is returned whenever IsInstalledAtMachineLevel is
                    // true.
                    string machineUpdaterFilePath = updaterClientData.GetMachineUpdaterFilePath()!;
                    // Only checks for the shortcut here; the copy itself is deferred in the
                    // returned action, so it runs only when elevated.
                    var (copiedWithoutAdmin, fnCopyToCommonStartupFolderAsAdmin) = _AddMachineUpdaterToCommonStartupFolder(systemCalls, machineUpdaterFilePath);
                    
                    // The machine-level key (HKLM), as this is the machine updater.
                    bool registryKeyExists = updaterService.StartOnLaunchRegKeyExists(machineUpdaterFilePath, isLocal: false);
                    // copiedWithoutAdmin is true only when the shortcut is missing. Either that or
                    // a missing machine key triggers work, and without admin the callback runs
                    // once whichever of them was missing.
                    if (copiedWithoutAdmin || !registryKeyExists)
                    {
                        if (systemCalls.IsRunningAsAdmin())
                        {
                            fnCopyToCommonStartupFolderAsAdmin();
                            updaterService.TryAddStartOnLaunchRegKey(machineUpdaterFilePath, false);
                        }
                        else
                        {
                            fnPerformNotAdmin();
                        }
                    }
                }
            }, "Writing Updater Startup Registry & Common Startup Folder", LogEventLevel.Error);
        }
        
        /// <summary>
        /// Returns false with a no-op when the common startup folder is missing or already holds a
        /// file whose name ends in the shortcut's icon file name. Otherwise it returns true with an
        /// action that creates the shortcut.
        /// </summary>
        private static (bool CopiedWithoutAdmin, Action FnCopyToCommonStartupFolderAsAdmin) _AddMachineUpdaterToCommonStartupFolder(ISystemCalls systemCalls, string machineUpdaterFilePath)
        {
            string? startupFolderPath = PerformSafe.PerformNoLog(() => Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup));

            if (startupFolderPath == null
                || !systemCalls.DirectoryExists(startupFolderPath))
            {
                Log.Error("Could not find CommonStartup directory: {startupFolderPath}", startupFolderPath);
                return (false, Actions.Empty);
            }

            string iconDisplayName = "valviRel Updater";

            bool hasIcon = systemCalls.DirectoryGetFilesShallow(startupFolderPath)
                .Any(x => x.EndsWith(ShortcutHelper.GetIconFileName(iconDisplayName)));

            if (hasIcon)
            {
                return (false, Actions.Empty);
            }

            // The returned action logs its own failure at Error, with the folder and updater paths
            // in the message.
            return (true, () => PerformSafe.Action(()
                    => ShortcutHelper.CreateShortcutAt(startupFolderPath, machineUpdaterFilePath, iconDisplayName, "valviRel.Updater"),
                "Could not add MachineUpdater file path to CommonStartup folder.\nFilePath: " + machineUpdaterFilePath
                                                                                               + "\nCommonStartup: " + startupFolderPath,
                LogEventLevel.Error));
        }
    }
}
