namespace Valvirel.Library.Extensions
{
    /// <summary>
    /// Creates an IFileContentManager, a download/copy friendly interface a 'per content' basis to make most future use cases easy.
    /// </summary>
    public interface IFileContentManagerFactory
    {
        /// <summary>
        /// Each call gives a manager bound to one directory name, file prefix and extension.
        /// </summary>
        IFileContentManager Create(
            string tempDirectoryName,
            string downloadFilePrefix,
            string downloadFileExtension);
    }
}
