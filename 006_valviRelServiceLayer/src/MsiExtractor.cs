using System;
using System.Linq;
using System.Threading;

namespace valviRel.ServiceLayer
{
    /// <summary>
    /// Fallback extractor for when running the installer package fails. Every outcome is reported
    /// as a bool plus log lines, and the extract folder is always cleaned up.
    /// </summary>
    public static class MsiExtractor
    {
        /// <summary>
        /// Returns true if there is a <paramref name="manualCopyTargetDirectory"/> and the MSI was extracted to that directory successfully.
        ///
        /// Attempt to extract files from an MSI directly to a target directory that does not need admin access to write to.
        ///
        /// Sometimes when an MSI exceute fails with an Error 1623 (https://www.advancedinstaller.com/kb/kb-msi-error-1623.html), we want to fall back on
        /// a manual extract of the MSI files and manually run the exe from there.
        ///
        /// This method fails fast (without attempting any operation), unless the calling context determines that it should be tried.
        /// </summary>
        public static bool ExtractMsiToDirectory(
            IMsiExtractorSystemCalls systemCalls,
            string installerFilePath,
            string manualCopyTargetDirectory,
            string manualExtractSubFolderName,
            Action<string> logError,
            Action<string> logInfo)
        {
            // An empty target means no fallback is wanted, so return before touching the file
            // system.
            if (string.IsNullOrEmpty(manualCopyTargetDirectory))
            {
                logInfo("MSI Extract: No TargetDirectory");
                return false;
            }

            // The extract folder is placed beside the installer. The file-time stamp keeps each
            // attempt in its own new folder.
            string installerDirectory = systemCalls.DirectoryFromFilePath(installerFilePath);

            // Extract MSI to a unique unused temp directory
            string extractParentDirectory = systemCalls.PathCombine(installerDirectory, $"Extract_{systemCalls.DateTimeNow.ToFileTime()}");

            // The package's file list is the allow list for the completeness check. With no list,
            // nothing can be verified, so the extract is not attempted.
            string[] actual = systemCalls.GetFilePathsFromMsi(installerFilePath);
            if (actual == null || actual.Length == 0)
            {
                logInfo("MSI Extract: Could not find expected files");
                return false;
            }

            if (!systemCalls.ExtractFromMsi(installerFilePath, extractParentDirectory))
            {
                logInfo("MSI Extract: Could not extract files from " + installerFilePath + " into " + extractParentDirectory);
                return false;
            }

            if (!systemCalls.DirectoryExists(extractParentDirectory))
            {
                logInfo("MSI Extract: Directory missing: " + extractParentDirectory);
                return false;
            }

            try
            {
                string[] allFiles = systemCalls.DirectoryGetFilesDeep(extractParentDirectory);

                // Listed paths are relative to the extract root, so they are joined to it before
                // comparing with the absolute paths found on disk.
                string[] allExpected = actual.Select(x => systemCalls.PathCombine(extractParentDirectory, x)).ToArray();

                var hashActual = new System.Collections.Generic.HashSet<string>(allFiles);
                string[] missing = allExpected.Where(x => !hashActual.Contains(x)).ToArray();

                if (missing.Any())
                {
                    logInfo($"MSI Extract: Extract missing {missing.Length} files.\n{string.Join(", ", missing)}");
                    return false;
                }

                string[] directories = systemCalls.DirectoryGetDirectoriesDeep(extractParentDirectory);
                // Only the first folder whose path ends in the sub folder name is moved. Anything
                // else extracted is dropped with the extract folder.
                string extractSubDirectoryToMove = directories.FirstOrDefault(x => x.EndsWith("\\" + manualExtractSubFolderName));
                if (extractSubDirectoryToMove == null)
                {
                    logInfo($"MSI Extract: Child Directory missing: {extractParentDirectory} {manualExtractSubFolderName}");
                    return false;
                }

                // With no existing copy, the move is the only step and there is nothing to
                // restore.
                if (!systemCalls.DirectoryExists(manualCopyTargetDirectory))
                {
                    bool successMove = _MoveDirectoryWithValidate(systemCalls, extractSubDirectoryToMove, manualCopyTargetDirectory);
                    if (!successMove)
                    {
                        logInfo($"MSI Extract: Empty target. Could not move {extractSubDirectoryToMove} to {manualCopyTargetDirectory}");
                    }
                    return successMove;
                }

                // Move manual extract destination to an empty directory, then move extract into it. If that fails, then move the existing destination back if possible
                string destinationTemporaryDestination = $"{manualCopyTargetDirectory}_{systemCalls.DateTimeNow.ToFileTime()}";
                bool keepTemporary = false;
                try
                {
                    // The file list is taken before the rename so the restore can later be checked
                    // against it.
                    var sourceFiles = systemCalls.DirectoryGetFilesDeep(manualCopyTargetDirectory) ?? new string[0];
                    if (!_MoveDirectoryWithValidate(systemCalls, manualCopyTargetDirectory, destinationTemporaryDestination))
                    {
                        logInfo($"MSI Extract: Existing target. Could not rename {manualCopyTargetDirectory} to {destinationTemporaryDestination}");
                        // The failed rename may have left some files under the temporary name.
                        // This moves them back one by one.
                        _MoveFileByFile(systemCalls, destinationTemporaryDestination, manualCopyTargetDirectory);
                        var newSourceFiles = systemCalls.DirectoryGetFilesDeep(manualCopyTargetDirectory) ?? new string[0];

                        // Check that the recovery worked as expected
                        if (!sourceFiles.OrderBy(x => x).SequenceEqual(newSourceFiles.OrderBy(x => x)))
                        {
                            // This means the fallback didn't work, and will require manual intervention at the users end. This is the worst
                            // outcome we could have, and ideally what this method is there to avoid.
                            logError("MSI Extract: Existing target broken. Could not restore all files to " + manualCopyTargetDirectory);
                        }
                        return false;
                    }

                    // The old copy now sits under the temporary name while the new files move into
                    // the target path.
                    bool success = _MoveDirectoryWithValidate(systemCalls, extractSubDirectoryToMove, manualCopyTargetDirectory);
                    if (!success)
                    {
                        // This means the target directory still exists as destinationTemporaryDestination, and will require manual intervention at the users end.
                        keepTemporary = true;
                        logError($"MSI Extract: Existing target broken. Could not move {extractSubDirectoryToMove} to {manualCopyTargetDirectory}");
                    }
                    return success;
                }
                finally
                {
                    // This runs on success too, so once the swap completes the old copy is gone.
                    if (!keepTemporary)
                    {
                        systemCalls.DirectoryDeleteSafe(destinationTemporaryDestination);
                    }
                }
            }
            finally
            {
                // This deletes what we don't want, since we moved the allow list out
                systemCalls.DirectoryDeleteSafe(extractParentDirectory);
            }

        }

        /// <summary>
        /// The target path is built by replacing the source path text in each file path. A null
        /// listing moves nothing.
        /// </summary>
        private static void _MoveFileByFile(IMsiExtractorSystemCalls systemCalls, string source, string target)
        {
            var files = systemCalls.DirectoryGetFilesDeep(source) ?? new string[0];
            foreach (string file in files)
            {
                systemCalls.FileMoveSafe(file, file.Replace(source, target));
            }
        }

        // Windows is async in moving files, so files can be locked by explorer or security for an unknown time after the move has completed
        private static bool _MoveDirectoryWithValidate(IMsiExtractorSystemCalls systemCalls, string source, string target)
        {
            // The source file list is read before the move, so a missing or unreadable source
            // fails at once.
            var sourceFilesPrior = systemCalls.DirectoryGetFilesDeep(source);
            if(sourceFilesPrior == null)
            {
                return false;
            }
            // This maps each source path to where it should appear under the target.
            string[] expectedPaths = sourceFilesPrior.Select(x => x.Replace(source, target)).ToArray();

            if (!systemCalls.DirectoryMoveSafe(source, target))
            {
                return false;
            }

            // This passes 200 and 10000, so the loop below runs 50 checks. After the first check,
            // it sleeps 200 ms before each further check.
            int waitMsTotal = 10000;
            int loopCount = Math.Max(waitMsTotal / 50, 1);
            return _PerformWorkOnLoop(loopCount, waitMsTotal,
                hasSucceeded: () =>
                {
                    var filesPostMove = systemCalls.DirectoryGetFilesDeep(target);
                    if(filesPostMove == null)
                    {
                        return false;
                    }
                    var hash = new System.Collections.Generic.HashSet<string>(filesPostMove);
                    // Success only needs every expected file present; extra files in the target do
                    // not matter.
                    return expectedPaths.All(x => hash.Contains(x));
                },
                performLoopWork: () => { }
            );

        }

        /// <summary>
        /// The condition is tested once before any sleep, then after each wait. A final test after
        /// the loop lets a late success still count.
        /// </summary>
        private static bool _PerformWorkOnLoop(int loopWaitMs, int totalWaitLimitMs, Func<bool> hasSucceeded, Action performLoopWork)
        {
            // Math.Max keeps at least one iteration when the limit is smaller than the wait.
            int loopCount = Math.Max(totalWaitLimitMs / loopWaitMs, 1);
            for (int i = 0; i < loopCount; i++)
            {
                if (hasSucceeded())
                {
                    return true;
                }
                if (i > 0)
                {
                    Thread.Sleep(loopWaitMs);
                }
                performLoopWork();
            }
            return hasSucceeded();
        }
    }
}
