/*
 * Collects launcher file names and fixed command-line argument strings, two builders that append a
 * product name to a prefix, and a minimum .NET Framework version.
 */
namespace valviRel.Shared.Constants
{
    using System;

    public static class LauncherConstants
    {
        public const string DotNetInstallerExe = "DotNet4.6.2.exe";

        public const string LauncherExe = "valviRel.Launcher.exe";

        public const string UpdaterLaunchUiArg = "UserLaunched";

        public const string PostInstallArg = "PostInstall";

        public const string CommandExeArg = "CommandExe";

        public const string CommandExeAdminArg = "CommandExeAdmin";

        public const string BrokenInstalledProduct = "BrokenInstalledProduct";

        public const string LaunchRepair = "LaunchRepair";

        public const string ExtractMsiArg = "ExtractMsi";

        public const string ExtractMsiAdminArg = "ExtractMsiAdmin";

        public const string UninstallArg = "Uninstall";

        public const string UninstallAdminArg = "UninstallAdmin";

        /// <summary>
        /// Unlike the other arguments, this one starts with a slash.
        /// </summary>
        public const string LegacyExeInstallArg0 = "/install";

        /// <summary>
        /// The enum member name is interpolated, so renaming a ValvirelProduct member changes this
        /// argument text. A value with no named member gives its number instead.
        /// </summary>
        public static string FailedInstallArg(ValvirelProduct product)
        {
            return $"FailedInstall_{product}";
        }

        /// <summary>
        /// Builds RegistryTidy_ followed by the product's member name, in the same way as
        /// FailedInstallArg.
        /// </summary>
        public static string LegacyInstallRegistryTidyArg(ValvirelProduct product)
        {
            return $"RegistryTidy_{product}";
        }

        /// <summary>
        /// Held as a Version so it can be compared with Version's comparison operators.
        /// </summary>
        public static readonly Version MinimumDoNetVersion = new Version(4, 6, 1056, 0);
    }
}
