/*
 * Holds a file name together with a version string, both kept exactly as given.
 */
namespace Valvirel.Library.Extensions
{
    public class MsiFileVersion
    {
        public MsiFileVersion(string fileName, string version)
        {
            FileName = fileName;
            Version = version;
        }

        public string FileName { get; }
        public string Version { get; }
    }
}
