/*
 * Writes text into timestamp-named files in a folder under the system temp path, and later finds,
 * reads, deletes or prunes those files. A file belongs to this manager when its name starts with
 * the configured prefix and its path ends with the configured extension. The "latest" file is the
 * one with the newest last write time. Each public method wraps its body in PerformSafe, passing
 * an error message and the Error log level.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public class FileContentManager : IFileContentManager
    {
        private readonly ISystemCalls _systemCalls;
        private readonly string _downloadDirectory;
        private readonly string _downloadFilePrefix;
        private readonly string _downloadFileExtension;

        public FileContentManager(
            ISystemCalls systemCalls,
            string tempDirectoryName,
            string downloadFilePrefix,
            string downloadFileExtension
            )
        {
            _systemCalls = systemCalls;
            // The folder path is worked out once, here. It is only created in WriteTextToFile, so
            // the read, delete and clear methods first check that it exists.
            _downloadDirectory = _systemCalls.PathCombine(_systemCalls.PathGetTempPath(), tempDirectoryName);
            _downloadFilePrefix = downloadFilePrefix;
            // Leading and trailing dots are removed so that ".txt" and "txt" both become "txt",
            // because the file name built in WriteTextToFile adds its own dot. A null extension
            // stays null.
            _downloadFileExtension = downloadFileExtension?.Trim('.');
        }

        public string WriteTextToFile(string text)
        {
            return PerformSafe.Perform(() =>
                {
                    _systemCalls.DirectoryCreateDirectorySafe(_downloadDirectory);
                    // The name is the prefix, then the current time as two-digit
                    // year-month-day_hour-minute_seconds_milliseconds, then a dot and the
                    // extension. Two writes within the same millisecond get the same name.
                    var fileName = $"{_downloadFilePrefix}{_systemCalls.DateTimeNow:yy-MM-dd_HH-mm_ss_fff}.{_downloadFileExtension}";
                    var filePath = _systemCalls.PathCombine(_downloadDirectory, fileName);
                    _systemCalls.FileWriteAllText(filePath, text);
                    return filePath;
                },
                "Error writing content to download directory",
                LogEventLevel.Error
            );
        }

        public ContentFile GetLatestContentFromDownloadDirectory()
        {
            return PerformSafe.Perform(() =>
                {
                    if (!_systemCalls.DirectoryExists(_downloadDirectory))
                    {
                        // A missing folder means nothing has been written yet, so the method
                        // returns null without listing any files.
                        return null;
                    }

                    // Returns null when no file in the folder matches the prefix and extension.
                    var file = _GetLatestDownloadedContentFile();
                    if (file == null)
                    {
                        return null;
                    }

                    var contentData = _systemCalls.FileReadAllText(file.FilePath);
                    return new ContentFile(file, contentData);
                },
                "Error reading content from download directory",
                LogEventLevel.Error
            );
        }

        public bool DeleteLatestContentFromDownloadDirectory()
        {
            return PerformSafe.Perform(() =>
                {
                    if (!_systemCalls.DirectoryExists(_downloadDirectory))
                    {
                        // As with reading, a missing folder or no matching file gives false, and
                        // nothing is deleted.
                        return false;
                    }

                    var file = _GetLatestDownloadedContentFile();
                    if (file == null)
                    {
                        return false;
                    }

                    _systemCalls.FileDelete(file.FilePath);
                    return true;
                },
                "Error deleting latest file from download directory",
                LogEventLevel.Error
            );
        }

        public void ClearDownloadDirectoryContentExceptFile(string exceptFilePath)
        {
            PerformSafe.Action(() =>
                {
                    if (!_systemCalls.DirectoryExists(_downloadDirectory))
                    {
                        return;
                    }

                    // Paths are compared as exact strings, so a null or differently formatted
                    // exceptFilePath keeps no file. ToImmutableArray collects the lazy, filtered
                    // listing before any deletion starts.
                    _GetAllDownloadedContentFiles().Where(x => x != exceptFilePath)
                        .ToImmutableArray()
                        .ForEach(x => _systemCalls.FileDeleteSafe(x));
                },
                "Error deleting old content",
                LogEventLevel.Error
            );
        }

        private ContentFileInfo _GetLatestDownloadedContentFile()
        {
            // A file whose last write time comes back null sorts as DateTime.MinValue, so it is
            // picked only if no other file has a time. FirstOrDefault gives null when there are no
            // matching files.
            return _GetAllDownloadedContentFiles()
                .Select(x => new ContentFileInfo(x, _systemCalls.GetFileLastWriteTimeSafe(x)))
                .OrderByDescendingSafe(x => x.LastWriteTime ?? DateTime.MinValue)
                .FirstOrDefault();
        }

        private IEnumerable<string> _GetAllDownloadedContentFiles()
        {
            return _systemCalls
                .DirectoryGetFilesShallow(_downloadDirectory)
                .Where(_FileMatchesContentName);
        }

        private bool _FileMatchesContentName(string filePath)
        {
            var fileName = _systemCalls.FileGetNameFromPathSafe(filePath, "File Content Manager");
            // The prefix is checked against the bare file name, but the extension is checked
            // against the whole path without its dot. So any path whose last characters equal the
            // extension text counts as a match.
            return fileName != null &&
                   fileName.StartsWith(_downloadFilePrefix) &&
                   filePath.EndsWith(_downloadFileExtension);
        }
    }
}
