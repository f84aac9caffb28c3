/*
 * Creates the desktop shortcut and removes legacy Chain shortcuts. File system access goes through
 * ISystemCalls, and each step is wrapped in PerformSafe so failures are logged or skipped rather
 * than thrown. Removal collects the desktop folders and the common startup folder and lists each
 * one shallowly. It then deletes the matching .lnk files one by one.
 */
using System;
using System.IO;
using System.Linq;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Serilog.Events;

namespace valviRel.ServiceLayer.Services
{
    public class ShortcutService : IShortcutService
    {
        /// <summary>
        /// Listing, existence checks and deletion all go through this dependency rather than the
        /// file system directly.
        /// </summary>
        private readonly ISystemCalls _systemCalls;

        public ShortcutService(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        public void CreateChainDesktopIcon(string targetPath, string description, string? arguments = null)
        {
            const string applicationName = "valviRel Desktop";

            // The shortcut is always named "valviRel Desktop"; a failure is logged at Error level
            // and not rethrown.
            PerformSafe.Action(
                () => ShortcutHelper.CreateDesktopIcon(targetPath, applicationName, description, arguments),
                $"Could not create desktop shortcut for {description}",
                LogEventLevel.Error);
        }

        /// <summary>
        /// Removes legacy "valviRel Chain*.lnk" shortcuts from every desktop folder and the common
        /// startup folder. Folders that cannot be listed are skipped.
        /// </summary>
        public void DeleteLegacyDesktopAndStartupIcons()
        {
            var desktopPaths = _GetDesktopsFilePaths();

            // Folders that fail to list yield null and are dropped, and Distinct removes a file
            // reached through two folder entries. The name prefix is compared case-insensitively
            // by lowercasing both sides, but ".lnk" must match case exactly.
            var shortcutFilePaths = desktopPaths.Concat(_GetCommonStartupPaths())
                .Select(x => PerformSafe.PerformNoLog(() => _systemCalls.DirectoryGetFilesShallow(x)))
                .Where(x => x != null)
                .SelectMany(x => x)
                .Distinct()
                .Select(x => PerformSafe.PerformNoLog(() => new FileInfo(x)))
                .Where(x => x != null)
                .Where(x => x.Name.ToLower().StartsWith("valviRel Chain".ToLower()) && x.Name.EndsWith(".lnk"))
                .ToArray();
            
            // Each deletion is attempted separately, so one failure is logged at Information level
            // and the remaining files are still deleted.
            shortcutFilePaths
                .ForEach(shortcut => 
                    PerformSafe.Action(
                        () => _systemCalls.FileDelete(shortcut.FullName),
                        $"Failed to delete legacy desktop shortcut: {shortcut.FullName}",
                        LogEventLevel.Information));
        }

        private string[] _GetCommonStartupPaths()
        {
            // Null here means the folder lookup threw; the failure is logged at Error level.
            var commonStartup = PerformSafe.Perform(
                () => Environment.GetFolderPath(Environment.SpecialFolder.CommonStartup),
                "Failed to get Common startup paths",
                LogEventLevel.Error);
            
            // weird situations arise where e.g. the syswow64 folder doesn't exist, so this is a precaution
            if (commonStartup == null || !_systemCalls.DirectoryExists(commonStartup))
            {
                return new string[] { };
            }

            return new[] { commonStartup };
        }
        
        private static string[] _GetDesktopsFilePaths()
        {
            // Desktop and DesktopDirectory usually resolve to the same folder, which Distinct
            // collapses to one entry.
            return PerformSafe.Perform(
                () => new[]
                    {
                    Environment.SpecialFolder.Desktop,
                    Environment.SpecialFolder.DesktopDirectory,
                    Environment.SpecialFolder.CommonDesktopDirectory
                }
                    .Select(Environment.GetFolderPath)
                    .Where(x => x != null)
                    .Distinct()
                    .ToArray(),
                "Failed to get Desktop folder paths",
                LogEventLevel.Information);
        }
    }
}
