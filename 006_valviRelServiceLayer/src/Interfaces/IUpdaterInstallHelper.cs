/*
 * Downloads the updater for an install location, then installs it from an installer file path; the
 * install step reports a StartProcessType.
 */
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;
using System;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IUpdaterInstallHelper
    {
        Task<WrappedResult<string>> PerformUpdaterDownload(string versionUrl, InstallLocation installLocation, Action<FileProgress> onDownloadProgressChanged);

        Task<StartProcessType> PerformUpdaterInstall(InstallLocation installLocation, string installerFilePath);
    }
}
