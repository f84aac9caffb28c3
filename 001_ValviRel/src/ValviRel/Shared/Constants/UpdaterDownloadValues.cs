/*
 * Names the downloaded installer file and the file whose name marks a successful download.
 */
namespace valviRel.Shared.Constants
{
    public static class UpdaterDownloadValues
    {
        public const string DownloadFileName = "valvirel.installer.local.msi";

        public const string DownloadSuccessFileName = "DownloadComplete.txt";
    }
}
