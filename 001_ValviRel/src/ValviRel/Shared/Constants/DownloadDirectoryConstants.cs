namespace valviRel.Shared.Constants
{
    public static class DownloadDirectoryConstants
    {
        /// <summary>
        /// Differs from ValvirelSystemConstants.UpdaterDownloadDirectoryName, and the two strings
        /// are not interchangeable.
        /// </summary>
        public const string UpdaterDownloadDirectoryName = "UpdaterDownload";

        public const string ChainDownloadDirectoryName = "ChainDownload";
    }
}
