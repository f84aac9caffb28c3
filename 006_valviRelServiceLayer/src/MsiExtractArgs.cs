/*
 * Holds an immutable pair of strings, a target directory and a subfolder name, both set in the
 * constructor.
 */
namespace valviRel.ServiceLayer
{
    public class MsiExtractArgs
    {
        /// <summary>
        /// Stores both values as given, including null or empty.
        /// </summary>
        public MsiExtractArgs(string targetDirectory, string extractSubFolderName)
        {
            TargetDirectory = targetDirectory;
            ExtractSubFolderName = extractSubFolderName;
        }

        public string TargetDirectory { get; }
        public string ExtractSubFolderName { get; }
    }
}
