namespace valviRel.ServiceLayer.WiX.WindowsInstaller.Package
{
    /// <summary>
    /// An installer package opened with this folder's <see cref="DatabaseOpenMode"/>; reading its
    /// file table and extracting its files is WiX's InstallPackage (its values are the same
    /// Windows Installer open modes).
    /// </summary>
    public class InstallPackage : Microsoft.Deployment.WindowsInstaller.Package.InstallPackage
    {
        public InstallPackage(string packagePath, DatabaseOpenMode openMode)
            : base(packagePath, (Microsoft.Deployment.WindowsInstaller.DatabaseOpenMode)openMode)
        {
        }
    }
}
