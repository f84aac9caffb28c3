using System.Net.Http;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO;
using Serilog;

namespace valviRel.ServiceLayer.WebContentManager
{
    /// <typeparam name="TVersion">The structured class used to reprenset the content version of each poll pair</typeparam>
    /// <typeparam name="TServerData">The generic class used to model the server response</typeparam>
    /// <typeparam name="TPushData">The generic class used to push 'write back' data</typeparam>
    public interface IWebContentDefinition<TVersion, in TServerData, in TPushData>
        where TServerData : class
        where TPushData : class
    {
        /// <summary>
        /// Organisation change type that triggers a refresh of this content.
        /// </summary>
        OrganisationChangeType WebChangeType { get; }
        /// <summary>
        /// Folder, prefix and extension make up the file name of the local copy.
        /// </summary>
        string FolderName { get; }
        string FilePrefix { get; }
        string FileExtension { get; }
        string DeserialiseErrorMessage { get; }

        /// <summary>
        /// These three make the HTTP calls and wrap the response.
        /// </summary>
        Task<WrappedResult<HttpResponseMessage>> GetVersion(IApiClient apiClient);
        Task<WrappedResult<HttpResponseMessage>> GetData(IApiClient apiClient);
        Task<WrappedResult<HttpResponseMessage>> SendData(IApiClient apiClient, TPushData pushData);

        /// <summary>
        /// The version can come from a server string, from server data or from reconnect data, so
        /// each path must give comparable values.
        /// </summary>
        TVersion GetVersionFromServer(string serverVersion);
        TVersion GetVersionFromServerData(TServerData serverData);
        TVersion GetVersionFromReconnect(HubReconnectDataContentVersion reconnectData);

        /// <summary>
        /// Local version used to decide whether newer data must be fetched.
        /// </summary>
        TVersion GetLatestLocalVersion();
        void UpdateLocalVersion(TVersion version);
        /// <summary>
        /// Invalid versions and invalid server data should not be stored.
        /// </summary>
        bool VersionValid(TVersion version);
        bool ServerDataValid(TServerData serverData);
    }
}
