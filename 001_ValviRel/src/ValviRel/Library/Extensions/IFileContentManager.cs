/*
 * Contract for writing text to timestamped download files and for reading, deleting or pruning the
 * newest of them.
 */
namespace Valvirel.Library.Extensions
{
    public interface IFileContentManager
    {
        string WriteTextToFile(string text);
        ContentFile GetLatestContentFromDownloadDirectory();
        bool DeleteLatestContentFromDownloadDirectory();
        void ClearDownloadDirectoryContentExceptFile( string exceptFilePath);
    }
}
