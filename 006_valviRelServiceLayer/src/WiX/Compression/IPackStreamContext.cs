using System;
using System.IO;
using Microsoft.Deployment.Compression;

namespace valviRel.ServiceLayer.WiX.Compression
{
    /// <summary>
    /// Interface for a packing context that can provide access to streams.
    /// </summary>
    public interface IPackStreamContext
    {
        /// <summary>
        /// Method that is called to get the name to use for an archive.
        /// </summary>
        /// <param name="archiveNumber">Zero-based archive number for which to get name.</param>
        /// <returns>Full or relative path to archive or null for default path.</returns>
        string GetArchiveName(int archiveNumber);

        /// <summary>
        /// Method that is called to open an archive file for writing.
        /// </summary>
        /// <param name="archiveNumber">Zero-based archive number.</param>
        /// <param name="archiveName">User-provided or automatically generated relative or full path to archive.</param>
        /// <param name="truncate">Truncate existing archive.</param>
        /// <param name="compressionEngine">Compression engine for this archive.  If the archive is not supported it should be flagged as an outer archive.</param>
        /// <returns>Stream to which the archive will be written.</returns>
        Stream OpenArchiveWriteStream(int archiveNumber, string archiveName, bool truncate, CompressionEngine compressionEngine);

        /// <summary>
        /// Method that is called to close an archive file for writing.
        /// </summary>
        /// <param name="archiveNumber">Zero-based archive number.</param>
        /// <param name="archiveName">User-provided or automatically generated path to archive.</param>
        /// <param name="stream">Stream object originally returned from OpenArchiveWriteStream().</param>
        void CloseArchiveWriteStream(int archiveNumber, string archiveName, Stream stream);

        /// <summary>
        /// Method that is called to open a file for reading.
        /// </summary>
        /// <param name="path">Source path of file of original file.</param>
        /// <param name="attributes">Output parameter to receive attributes to store in archive.</param>
        /// <param name="lastWriteTime">Output parameter to receive timestamp to store in archive.</param>
        /// <returns>Open read stream for file.</returns>
        Stream OpenFileReadStream(string path, out FileAttributes attributes, out DateTime lastWriteTime);

        /// <summary>
        /// Method that is called to close a file opened for reading.
        /// </summary>
        /// <param name="path">Source path of file provided to OpenFileReadStream().</param>
        /// <param name="stream">Read stream originally returned from OpenFileReadStream().</param>
        void CloseFileReadStream(string path, Stream stream);

        /// <summary>
        /// Gets an requested option on the context.
        /// </summary>
        /// <param name="optionName">The name of the option to get.</param>
        /// <param name="parameters">Parameters that vary by option.</param>
        /// <returns>The option value.</returns>
        object GetOption(string optionName, object[] parameters);
    }
}
