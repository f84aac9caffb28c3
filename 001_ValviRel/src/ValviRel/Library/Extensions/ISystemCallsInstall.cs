namespace Valvirel.Library.Extensions
{
    using System;
    using System.Collections.Immutable;

    /// <summary>
    /// Install queries returning plain strings and Versions. The two MSI calls report failure by
    /// their return value.
    /// </summary>
    public interface ISystemCallsInstall
    {
        string GetUserAppDataLocalFolder();

        string CommonApplicationDataFolder { get; }

        string[] GetProgramFilesInstallFoldersOrdered();

        Version GetFileVersion(string path);

        Version ParseVersionSafe(string versionText);

        string[] GetFilePathsFromMsi(string msiPath);

        /// <returns>Null if the query failed, or no version found in query</returns>
        ImmutableArray<MsiFileVersion>? QueryExpectedInstallerFileVersions(string msiFilePath);

        /// <returns>True if successful</returns>
        bool ExtractFromMsi(string sourceMsiPath, string targetDirectory);
    }
}
