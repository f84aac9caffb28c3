/*
 * API client contract whose calls all return a WrappedResult: a string for the two downloads, or a
 * raw HttpResponseMessage that the caller must inspect for the version, validity and diagnostic
 * calls.
 */
using valviRel.ServiceLayer.Entities;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using System.Net.Http;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IApiClientShared
    {
        /// <summary>
        /// Takes both a file name and a separate success-file name, and reports progress through
        /// the callback as the download runs.
        /// </summary>
        Task<WrappedResult<string>> DownloadChainWithProgress(string versionUrl, string directoryForDownload, string fileName, string downloadSuccessFileName, System.Action<FileProgress> onProgressChanged);

        Task<WrappedResult<string>> DownloadUpdater(string versionUrl, string directoryForDownload, InstallLocation installLocation, System.Action<FileProgress> onProgressChanged);

        Task<WrappedResult<HttpResponseMessage>> GetChainVersion();

        Task<WrappedResult<HttpResponseMessage>> GetUpdaterVersionData();

        Task<WrappedResult<HttpResponseMessage>> GetIsChainVersionValidUnauthed(System.Version chainVersion);

        /// <summary>
        /// Takes the same chain version as the unauthenticated check, plus an organisation id.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetIsChainVersionValidForOrganisation(int organisationId, System.Version chainVersion);

        Task<WrappedResult<HttpResponseMessage>> SendDiagnosticData(DiagnosticData diagnosticData);
        void BlockNewRequestsAndCookies();
        void FlushCurrent();
    }
}
