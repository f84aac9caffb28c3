/*
 * Locates the installed chain. Its folder is valviRel under the user's local application data
 * folder, and its executable there is valviRel.Host.exe. That executable path is read as a
 * VersionPath, with a message passed for when it has no version.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Services;

namespace valviRel.Updater.Services
{
    public static class UpdaterHelpers
    {
        public const string AppFolderName = "valviRel";
        private const string _chainExeName = "valviRel.Host.exe";

        public static VersionPath GetInstalledChainPath(this ISystemCalls systemCalls)
        {
            // A null argument yields null instead of a path.
            if (systemCalls == null)
            {
                return null;
            }

            var applicationDirectory = GetApplicationLoadDirectory(systemCalls);
            // This gives <local app data>\valviRel\valviRel.Host.exe.
            var filePath = $@"{applicationDirectory}\{_chainExeName}";

            return VersionPath.FromFilePath(systemCalls, filePath, "valviRel Desktop FilePath does not have version");
        }

        /// <summary>
        /// Callers must pass a non-null systemCalls; the null check lives only in
        /// GetInstalledChainPath.
        /// </summary>
        public static string GetApplicationLoadDirectory(ISystemCalls systemCalls)
        {
            var appDataPath = systemCalls.GetUserAppDataLocalFolder();

            return $@"{appDataPath}\{AppFolderName}";
        }
    }
}
