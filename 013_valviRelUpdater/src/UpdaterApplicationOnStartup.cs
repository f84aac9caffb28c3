/*
 * Decides at startup what the updater process does. The static HandleStartArgsAndOtherProcesses
 * settles whether this process keeps running, hands over to a running or newer updater, or closes
 * other updater instances. BeginUpdateProcess then registers the URI protocol, the desktop
 * shortcut, login start and the shared download folder. When admin rights are missing it restarts
 * itself elevated with a marker argument, and a process started with such a marker exits after its
 * one task. Finally it picks the background routine or the installer UI through the single
 * callback passed to the constructor.
 */
using System;
using System.Linq;
using System.Windows;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Updater.Services;
using Serilog;
using Serilog.Events;

namespace valviRel.Updater
{
    public class UpdaterApplicationOnStartup
    {
        /// <summary>
        /// ExitApp means the current process was started only to do one elevated task and should
        /// shut down after it.
        /// </summary>
        enum EarlyExit
        {
            Continue,
            ExitApp
        }

        private readonly ISystemCalls _systemCalls;
        private readonly ILocalPersistenceShared _localPersistence;
        private readonly IUpdaterService _updaterService;
        private readonly IShortcutService _shortcutService;
        private readonly string[] _startupArgs;
        private readonly Action _fnShutdownApp;
        private readonly Action _fnBeginUpdateRoutineWithInstallerUi;
        private readonly Action _fnBeginBackgroundRoutine;

        public UpdaterApplicationOnStartup(ISystemCalls systemCalls,
            ILocalPersistenceShared localPersistence,
            IUpdaterService updaterService,
            IShortcutService shortcutService,
            string[] startupArgs,
            Action fnShutdownApp,
            Action<bool> fnBeginUpdateRoutine)
        {
            _systemCalls = systemCalls;
            _localPersistence = localPersistence;
            _updaterService = updaterService;
            _shortcutService = shortcutService;
            _fnShutdownApp = fnShutdownApp;
            // Both actions wrap the same callback; true asks for the installer UI and false for
            // the background routine.
            _fnBeginUpdateRoutineWithInstallerUi = () => fnBeginUpdateRoutine(true);
            _fnBeginBackgroundRoutine = () => fnBeginUpdateRoutine(false);
            _startupArgs = startupArgs;
        }

        public static UpdaterStartResult HandleStartArgsAndOtherProcesses(ICloseProcessService closeProcessService,
            ISystemCalls systemCalls,
            string[] startupArgs)
        {
            // An elevated restart carries one of the admin marker arguments and skips every check
            // below, so it is neither shut down nor made to close other updaters.
            if (_HasAdminRestartArgs(startupArgs))
                return UpdaterStartResult.Continue;

            // UserLaunched counts wherever it appears in the arguments; it is passed on unchanged,
            // or as null when absent.
            var logUserLaunchedArg = startupArgs.Contains("UserLaunched") ? "UserLaunched" : null;
            if (RelatedProcessHelper.IsOtherRunningProcessPreferable(systemCalls, true, logUserLaunchedArg))
                return UpdaterStartResult.Shutdown;

            if (_HandleIsRunningUpdaterLatestVersionAvailable(systemCalls, startupArgs) == UpdaterStartResult.Shutdown)
                return UpdaterStartResult.Shutdown;

            RelatedProcesses relatedProcesses = RelatedProcessHelper.GetRelatedProcessesSafe(systemCalls, true)!;
            if (relatedProcesses?.OtherInstances.Any() == true)
            {
                PerformSafe.ActionNoLog(() =>
                {
                    closeProcessService.CloseUpdaterProcesses(relatedProcesses.OtherInstances.ToImmutableArray(
                        x =>
                        {
                            return x.ProcessInfo;
                        }));
                });
            }
            return UpdaterStartResult.Continue;
        }

        /// <summary>
        /// Hands over to a newer installed updater. Any missing data, such as an unknown running
        /// path or version, or no latest version, keeps this process running. Example: with 2.1
        /// running and 2.3 installed at another path, that file is started with the same arguments
        /// and Shutdown is returned; if starting it fails, this process continues.
        /// </summary>
        private static UpdaterStartResult _HandleIsRunningUpdaterLatestVersionAvailable(ISystemCalls systemCalls,
            string[] args)
        {
            string? currentProcessFilePath = systemCalls.GetCurrentProcessFilePath();
            if (currentProcessFilePath.IsNullOrEmpty())
                return UpdaterStartResult.Continue;

            Version? version = systemCalls.GetFileVersionSafe(currentProcessFilePath, "Is Updater Latest Running");
            if (version == null)
                return UpdaterStartResult.Continue;

            UpdaterClientData updaterClientData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(systemCalls);
            string? latestUpdaterFilePath = updaterClientData.GetLatestUpdaterFilePath();
            Version? latestUpdaterVersion = updaterClientData.GetLatestUpdaterVersion();
            if (latestUpdaterVersion == null || version >= latestUpdaterVersion)
                return UpdaterStartResult.Continue;

            // Starting the same file would only relaunch this process, so it continues instead.
            if (latestUpdaterFilePath == currentProcessFilePath)
                return UpdaterStartResult.Continue;

            // An empty argument list becomes null rather than an empty string; otherwise the
            // arguments are joined with single spaces.
            var process = systemCalls.StartProcessSafe("Start Other Updater (newer version) with same args", latestUpdaterFilePath, args.Length == 0 ? null : args.ToSeperatedString(" "));
            return process == null
                ? UpdaterStartResult.Continue
                : UpdaterStartResult.Shutdown;
        }

        private static bool _HasAdminRestartArgs(string[] startupArgs)
        {
            // Only the first argument is checked; an empty array gives null, which matches no
            // marker.
            string firstArg = startupArgs.FirstOrDefault()!;
            return firstArg == "SetRegStartOnLaunchArgs"
                   || firstArg == "CreateSharedDownloadFolderLaunchArgs"
                   || firstArg == "AuthAdminLaunchArgs";
        }

        private bool _CanRestartAsAdmin()
        {
            // A process that already carries an admin marker never restarts elevated again, which
            // keeps restarts from chaining.
            return !_HasAdminRestartArgs(_startupArgs)
                   && _systemCalls.CanRunAsAdmin();
        }

        public static bool ShouldForceRunInitial(StartupEventArgs args)
        {
            return args.Args.FirstOrDefault() == "ForceRunInitial";
        }

        public static bool ShouldLaunchUserInterface(StartupEventArgs args)
        {
            return args.Args.FirstOrDefault() == "UserLaunched";
        }

        public void BeginUpdateProcess()
        {
            MagicLinkHelper.WriteUriProtocolToRegistry(_systemCalls, "valviRelUpdater", "protocolLauncher");
            _WriteDesktopShortcut();
            _shortcutService.DeleteLegacyDesktopAndStartupIcons();


            // Login-start registration runs before the folder check. If this process is the
            // elevated restart for that registration, it shuts down without doing the folder step
            // or starting any routine.
            if (_TrySetStartUpdaterToStartOnLogin() == EarlyExit.ExitApp)
            {
                _fnShutdownApp();
                return;
            }

            if (_TryCreateSharedDownloadFolder() == EarlyExit.ExitApp)
            {
                _fnShutdownApp();
                return;
            }


            bool isUserInterfaceRequested = _startupArgs.Contains("UserLaunched");

            // With a chain installed, the background routine always follows; a user launch also
            // starts the chain first.
            if (UpdaterHelpers.GetInstalledChainPath(_systemCalls) != null)
            {
                if (isUserInterfaceRequested)
                    _updaterService.LaunchChain();

                _fnBeginBackgroundRoutine();
                return;
            }
            // With no chain installed, a user launch always gets the installer UI, before any of
            // the checks below.
            if (isUserInterfaceRequested)
            {
                _fnBeginUpdateRoutineWithInstallerUi();
                return;
            }

            VersionCount latestAttemptedChainInstall = _localPersistence.GetLatestAttemptedChainInstall();
            // A recorded attempt with a version and a positive count sends the process to the
            // background routine instead of showing the installer UI.
            if (latestAttemptedChainInstall?.Version != null && latestAttemptedChainInstall.Count > 0)
            {
                _fnBeginBackgroundRoutine();
                return;
            }


            if (_localPersistence.HasAnyUserInstalledChain())
            {
                _fnBeginBackgroundRoutine();
                return;
            }


            // If the existence check throws, the file counts as absent and the installer UI is
            // shown.
            if (PerformSafe.PerformWithDefault(() => _systemCalls.FileExists("ForcebackgroundUI.txt"), false, "Failed to check existence of ForcebackgroundUI.txt", LogEventLevel.Information))
            {
                _fnBeginBackgroundRoutine();
            }
            else
            {
                _fnBeginUpdateRoutineWithInstallerUi();
            }
        }

        /// <summary>
        /// With no chain installed, the icon points at this updater with UserLaunched, so clicking
        /// it takes the installer UI path of BeginUpdateProcess. With a chain installed, it points
        /// at the chain with no arguments. If the assembly location can't be read, no icon is made.
        /// </summary>
        private void _WriteDesktopShortcut()
        {
            string? chainFilePath = UpdaterHelpers.GetInstalledChainPath(_systemCalls)?.FilePath;

            if (chainFilePath == null)
            {
                var currentUpdaterFilePath = PerformSafe.PerformNoLog(() => System.Reflection.Assembly.GetExecutingAssembly().Location);
                if (currentUpdaterFilePath != null)
                {
                    _shortcutService.CreateChainDesktopIcon(currentUpdaterFilePath, "valviRel.Updater", "UserLaunched");
                }
            }
            else
            {
                _shortcutService.CreateChainDesktopIcon(chainFilePath, "valviRel.Host", null);
            }
        }

        private EarlyExit _TrySetStartUpdaterToStartOnLogin()
        {
            // The callback runs only when the helper needs admin rights it lacks; it restarts
            // elevated with the marker unless this process already carries one.
            UpdaterStartupRegistryHelper.WriteUpdaterToStartupRegistryAndCommonStartupFolder(_systemCalls, _updaterService, () =>
            {
                if (_CanRestartAsAdmin())
                    _StartProcessAsAdminWithArgs("SetRegStartOnLaunchArgs");
            });
            return _HasStartupArgs("SetRegStartOnLaunchArgs");
        }

        private EarlyExit _TryCreateSharedDownloadFolder()
        {
            var updaterDirectory = UpdaterInstallLocationHelper.GetMachineUpdaterDirectory(_systemCalls);
            string? downloadDir = _systemCalls.PathCombineSafe(updaterDirectory, "valviRel Updater Download");
            // A null path is only logged, and the method still returns the result of the marker
            // check.
            if (downloadDir == null)
            {
                Log.Error("Could not create shared download folder with null path");
            }
            else if (!_systemCalls.DirectoryExists(downloadDir))
            {
                if (_systemCalls.IsRunningAsAdmin())
                {
                    // Each step is wrapped separately, with Error as the level for creation and
                    // Information for the access-control step.
                    PerformSafe.Action(() => _systemCalls.DirectoryCreateDirectory(downloadDir), "Could not create Download Directory: " + downloadDir, LogEventLevel.Error);
                    PerformSafe.Action(() => _systemCalls.DirectorySetFullAccessControlForAll(downloadDir), "Could not set access control to all: " + downloadDir, LogEventLevel.Information);
                }
                else if (_CanRestartAsAdmin())
                    _StartProcessAsAdminWithArgs("CreateSharedDownloadFolderLaunchArgs");
            }

            return _HasStartupArgs("CreateSharedDownloadFolderLaunchArgs");
        }

        private void _StartProcessAsAdminWithArgs(string args)
        {
            try
            {
                // A cancelled elevation prompt, recognised by its message text, is logged at
                // Information and any other failure at Error; neither one stops startup.
                _systemCalls.RestartCurrentProcessAsAdminSafe(args);
            }
            catch (Exception e)
            {
                if (e.Message.Contains("The operation was canceled by the user"))
                    Log.Information(e, "Error starting updater as admin");
                else
                    Log.Error(e, "Error starting updater as admin");
            }
        }

        private EarlyExit _HasStartupArgs(string adminArgs)
        {
            // The marker may appear anywhere in the arguments, unlike in _HasAdminRestartArgs,
            // which checks only the first.
            return _startupArgs.Contains(adminArgs)
                ? EarlyExit.ExitApp
                : EarlyExit.Continue;
        }
    }
}
