/*
 * Builds FileContentManager instances that all share the one ISystemCalls given to the factory,
 * with the temp directory name, download prefix and extension supplied on each Create call.
 */
namespace Valvirel.Library.Extensions
{
    public class FileContentManagerFactory : IFileContentManagerFactory
    {
        private readonly ISystemCalls _systemCalls;

        public FileContentManagerFactory(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }
        
        public IFileContentManager Create(string tempDirectoryName, string downloadFilePrefix, string downloadFileExtension)
        {
            return new FileContentManager(_systemCalls, tempDirectoryName, downloadFilePrefix, downloadFileExtension);
        }
    }
}
