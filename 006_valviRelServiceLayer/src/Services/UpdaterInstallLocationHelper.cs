using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services
{
    public static class UpdaterInstallLocationHelper
    {
        /// <summary>
        /// Each location is checked in search order and the first existing exe wins. SearchedPaths
        /// holds every candidate path, machine paths first, whether or not the file exists.
        /// </summary>
        public static UpdaterClientData GetValviRelUpdaterFilePathData(ISystemCalls systemCalls)
        {
            var machinePaths = _SearchPathsForUpdater(systemCalls, _GetProgramFileLocations());
            var locallPaths = _SearchPathsForUpdater(systemCalls, _GetLocalApplicationLocation());

            // Program Files (x86) is listed first, so when both folders hold an exe the x86 one is
            // used.
            var filePathMachine = machinePaths.FirstOrDefault(systemCalls.FileExists);
            var filePathLocal = locallPaths.FirstOrDefault(systemCalls.FileExists);
            
            var versionMachine = VersionPath.FromFilePath(systemCalls, filePathMachine, "Get Updater Versions: Machine");
            var versionLocal = VersionPath.FromFilePath(systemCalls, filePathLocal, "Get Updater Versions: Local");

            return new UpdaterClientData(versionMachine, versionLocal, machinePaths.AddRange(locallPaths));
        }
        
        /// <summary>
        /// Distinct matters on 32-bit Windows, where both Program Files folders resolve to the same
        /// path. Paths that fail to combine come back null and are dropped.
        /// </summary>
        private static ImmutableList<string> _SearchPathsForUpdater(ISystemCalls systemCalls, params Environment.SpecialFolder[] programFileDirs)
            => programFileDirs
                .Select(specFold =>  systemCalls.PathCombineSafe(Environment.GetFolderPath(specFold), "valviRel Updater", "valviRel.Updater.exe"))
                .Distinct()
                .FilterNotNullImmutableList();
        
        /// <summary>
        /// Typically this can return null, for example the RAPP Updater does have registration in the Machine-level installed directory.
        /// All error handling ought for be considered where this is used! beware!
        /// </summary>
        public static string GetMachineUpdaterDirectory(ISystemCalls systemCalls)
        {
            var paths = _GetProgramFileLocations()
                .Select(specFold =>  systemCalls.PathCombineSafe(Environment.GetFolderPath(specFold), "valviRel Updater"))
                .Distinct()
                .FilterNotNullImmutableList();
            
            // Prefers a directory that already exists; otherwise falls back to the first candidate
            // as the place to create one. This is null only when no path could be combined.
            return paths.FirstOrDefault(systemCalls.DirectoryExists) ?? paths.FirstOrDefault();
        }
        
        /// <summary>
        /// This should behaviourally be the default location for anyone without system wide pemissions, so it should always return useful path.
        /// It is still technically possible that this path is not managed by our Windows installers, so this could return a "manual" installation.
        /// </summary>
        public static string GetLocalUpdaterDirectory(ISystemCalls systemCalls) =>
            systemCalls.PathCombineSafe(
                Environment.GetFolderPath(_GetLocalApplicationLocation()),
                "valviRel Updater");
        
        /// <summary>
        /// When adding a location to look in, put it on top to favour finding the newest version first.
        /// </summary>
        private static Environment.SpecialFolder[] _GetProgramFileLocations()
        {
            return new[]
            {
                Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.ProgramFiles
            };
        }
        
        /// <summary>
        /// The well-known folder where local installs can happen.
        /// </summary>
        private static Environment.SpecialFolder _GetLocalApplicationLocation()
        {
            return Environment.SpecialFolder.LocalApplicationData;
        }
    }
}
