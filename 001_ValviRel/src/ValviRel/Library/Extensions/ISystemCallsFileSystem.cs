/*
 * Declares file, directory, path, permission and drive operations behind one interface. The
 * listing methods that take searchDeep search one level unless it is true. Several queries return
 * nullable values, so callers must handle null as well as a result.
 */
namespace Valvirel.Library.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;

    public interface ISystemCallsFileSystem
    {
        string FileGetNameFromPath(string filePath);

        string GetFullPathRelativeToExecuting(string relativePath);

        string[] FileReadAllLines(string filePath);

        string FileReadAllText(string filePath);

        byte[] FileReadAllBytes(string filePath);

        void FileWriteAllBytes(string path, byte[] content);

        void FileWriteAllText(string path, string content);

        void FileAppendAllText(string path, string content);

        void ZipFiles(string zipFileName, string[] fileNames);

        void FileCopy(string source, string target, bool overwrite);

        void FileDelete(string filePath);

        /// <summary>
        /// Shallow listing with no pattern: it returns only the directory's direct files.
        /// </summary>
        string[] DirectoryGetFilesShallow(string directory);

        /// <summary>
        /// searchPattern filters names, and searchDeep defaults to false, so subdirectories are
        /// skipped unless the caller asks for them.
        /// </summary>
        string[] DirectoryGetFiles(
            string path,
            string searchPattern,
            bool searchDeep = false);

        /// <summary>
        /// Unlike the other listings, this one returns IEnumerable rather than an array and takes
        /// no search pattern.
        /// </summary>
        IEnumerable<string> DirectoryEnumerateDirectories(
            string path,
            bool searchDeep = false);

        string[] DirectoryGetDirectoriesShallow(string directory);

        string[] DirectoryGetDirectories(
            string path,
            string searchPattern,
            bool searchDeep = false);

        bool FileExists(string filePath);

        bool DirectoryExists(string directoryPath);

        void DirectoryDelete(string directoryPath, bool recursive);

        string DirectoryFromFilePath(string filePath);

        void DirectoryCreateDirectory(string directoryPath);

        void DirectoryMove(string existingPath, string updatedPath);

        void FileMove(string source, string target);

        /// <summary>
        /// Sets the access control of the directory and all child files and folders to
        /// full control for all.
        /// </summary>
        /// <param name="directoryPath">The directory to set all permissions on.</param>
        void DirectorySetFullAccessControlForAll(string directoryPath);

        /// <summary>
        /// Scoped to a user, in contrast with DirectorySetFullAccessControlForAll.
        /// </summary>
        void DirectorySetFullAccessControlForUser(string directoryPath);

        void FileSetFullAccessControlForUser(string directoryPath);

        string PathGetExtension(string path);

        /// <summary>
        /// Takes any number of path parts through params.
        /// </summary>
        string PathCombine(params string[] paths);

        string PathGetTempPath();

        /// <summary>
        /// Returns long?, so callers must handle null besides a byte count.
        /// </summary>
        long? GetFileSizeBytes(string filePath);

        string AddGuidToFilename(string fileName);

        /// <summary>
        /// Creation time is a DateTimeOffset, while the last write time below is a plain DateTime;
        /// both may be null.
        /// </summary>
        DateTimeOffset? GetFileCreatedAt(string filePath);

        DateTime? GetFileLastWriteTime(string filePath);

        ImmutableArray<string> GetDriveNames();

        /// <summary>
        /// replaceInvalidCharsWith defaults to an underscore, and another replacement string can be
        /// passed.
        /// </summary>
        string ReplaceInvalidFileNameCharacters(
            string fileName,
            string replaceInvalidCharsWith = "_");
    }
}
