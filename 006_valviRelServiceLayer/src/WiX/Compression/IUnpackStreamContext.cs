using System.IO;
using Microsoft.Deployment.Compression;

namespace valviRel.ServiceLayer.WiX.Compression
{
    /// <summary>
    /// Interface for an unpacking context that can provide access to streams.
    /// </summary>
    public interface IUnpackStreamContext
    {
        /// <summary>
        /// Method that is called to open an archive file for reading.
        /// </summary>
        /// <param name="archiveNumber">Zero-based archive number.</param>
        /// <param name="archiveName">Name of the archive.</param>
        /// <param name="compressionEngine">Compression engine used to compress the archive.</param>
        /// <returns>Stream from which archive will be read.</returns>
        Stream OpenArchiveReadStream(int archiveNumber, string archiveName, CompressionEngine compressionEngine);

        /// <summary>
        /// Method that is called to close an archive file opened for reading.
        /// </summary>
        /// <param name="archiveNumber">Zero-based archive number.</param>
        /// <param name="archiveName">Name of the archive.</param>
        /// <param name="stream">Stream as originally returned from OpenArchiveReadStream().</param>
        void CloseArchiveReadStream(int archiveNumber, string archiveName, Stream stream);

        /// <summary>
        /// Method that is called to open a file for writing.
        /// </summary>
        /// <param name="path">Destination file path.</param>
        /// <param name="fileSize">Count of uncompressed bytes in file.</param>
        /// <param name="lastWriteTime">Last modified time to put on resulting file.</param>
        /// <returns>Write stream for file.</returns>
        Stream OpenFileWriteStream(string path, long fileSize, System.DateTime lastWriteTime);

        /// <summary>
        /// Method that is called to close a file opened for writing.
        /// </summary>
        /// <param name="path">Destination file path as opened in OpenFileWriteStream().</param>
        /// <param name="stream">Stream as originally provided to OpenFileWriteStream().</param>
        /// <param name="attributes">Attributes to put on file.</param>
        /// <param name="lastWriteTime">Last modified time.</param>
        void CloseFileWriteStream(string path, Stream stream, FileAttributes attributes, System.DateTime lastWriteTime);
    }
}
