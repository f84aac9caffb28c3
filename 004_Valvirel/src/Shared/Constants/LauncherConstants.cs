using System;

namespace valviRel.Shared.Constants
{
    public static class LauncherConstants
    {
        // also in chain desktop which has added this
        public static readonly Version MinimumDoNetVersion = new Version(4, 6, 1056, 0); // nullable release bit set
        
        // also in chain desktop which has added this
        public const string DotNetInstallerExe = "DotNet4.6.2.exe";

        // also in ForceUpdater
        public const string LauncherExe = "valviRel.Launcher.exe"; // THIS is the name we ship outside the MSI.

        // also in ForceUpdater
        // Set by ourselves
        public const string UpdaterLaunchUiArg = "UserLaunched"; // THIS is the arg as seen by the updater (User Initiated Call)
        public const string PostInstallArg = "PostInstall"; // THIS is the arg as seen by the updater (The previous MSI has finished, time to start the next)
        public const string CommandExeArg = "CommandExe"; // THIS is the arg as seen by the updater
        public const string CommandExeAdminArg = "CommandExeAdmin"; // THIS is the arg as seen by the updater
        
        // also in ForceUpdater
        // Set by the MSI
        public const string BrokenInstalledProduct = "BrokenInstalledProduct"; // THIS is the arg as seen by the updater (the main app is opened through this)
        public const string LaunchRepair = "LaunchRepair"; // THIS is the arg as seen by the updater (the main app is opened through this)
        /// <summary>
        /// Adds the product enum name as a suffix, for example "FailedInstall_" followed by that
        /// name; renaming an enum member changes the argument.
        /// </summary>
        public static string FailedInstallArg(ValvirelProduct product) => $"FailedInstall_{product}"; // THIS is the arg as seen by the updater (the legacy installer launches EXE)
        public static string LegacyInstallRegistryTidyArg(ValvirelProduct product) => $"RegistryTidy_{product}"; // THIS is the arg as seen by the updater (the legacy installer launches EXE)
        public const string ExtractMsiArg = "ExtractMsi"; // THIS is the arg as seen by the updater (with full args)
        public const string ExtractMsiAdminArg = "ExtractMsiAdmin"; // THIS is the arg as seen by the updater (with full args)
        public const string UninstallArg = "Uninstall"; // THIS is the arg as seen by the updater
        public const string UninstallAdminArg = "UninstallAdmin"; // THIS is the arg as seen by the updater
        
        // also in ForceUpdater
        // Set by internal Application Desktop - requires authentication
        public const string LegacyExeInstallArg0 = "/install"; // THIS is the arg as seen by the updater (the legacy installer launches EXE)
    }
}
