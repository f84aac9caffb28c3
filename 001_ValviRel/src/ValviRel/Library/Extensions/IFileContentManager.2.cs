namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Manages the content for one download/copy path 
    /// </summary>
    public interface IFileContentManager
    {
        string WriteTextToFile(string text);

        ContentFile GetLatestContentFromDownloadDirectory();

        /// <summary>
        /// exceptFilePath names the one file kept while the rest of the download directory content
        /// is cleared.
        /// </summary>
        void ClearDownloadDirectoryContentExceptFile(string exceptFilePath);

        bool DeleteLatestContentFromDownloadDirectory();
    }
}
