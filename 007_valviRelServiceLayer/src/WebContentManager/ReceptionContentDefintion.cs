/*
 * Supplies the reception-content settings and callbacks that the generic web content manager runs
 * on: where cached files go, how to fetch the version and data for the current organisation, how
 * to push edits, and how to read and check version strings. Each network call first reads the
 * organisation id from the identity provider. When there is no id, it returns a shared failed
 * result and makes no API call. Versions are plain strings, and a version counts as valid only
 * when it is not null, empty or whitespace.
 */
using valviRel.Shared.DTO;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using Serilog.Events;
using Valvirel.Desktop.PublicDto;
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.WebContentManager
{
    /// <summary>
    /// Fixes the generic definition to string versions, ContentGetObject server data and
    /// ContentPostStateStructured push data for reception content.
    /// </summary>
    public interface IReceptionContentDefintion
        : IWebContentDefinition<string, ContentGetObject, ContentPostStateStructured>
    { }

    public class ReceptionContentDefintion : IReceptionContentDefintion
    {
        private readonly ILocalPersistence _localPersistence;
        private readonly IIdentityProvider _identityProvider;

        /// <summary>
        /// Builds the body for pushing content edits for one organisation; each command is recast
        /// to object so the commands fit the post object's array.
        /// </summary>
        public static ContentPostObject CreateContentPostObject(ContentPostStateStructured pushData, int organisationId) =>
            new ContentPostObject
            {
                CommitDetails = pushData.CommitDetails,
                Commands = pushData.Commands.ToImmutableArray(x => (object)x),
                OrganisationId = organisationId
            };

        /// <summary>
        /// Same commit details and commands as the organisation post, but aimed at a set of
        /// national codes instead of an organisation id.
        /// </summary>
        public static ContentTemplatePostObject CreateContentTemplatePostObject(ContentPostStateStructured pushData, ImmutableArray<string> nationalCodes) =>
            new ContentTemplatePostObject
            {
                CommitDetails = pushData.CommitDetails,
                Commands = pushData.Commands.ToImmutableArray(x => (object)x),
                NationalCodes = nationalCodes
            };

        public ReceptionContentDefintion(
            ILocalPersistence localPersistence,
            IIdentityProvider identityProvider)
        {
            _localPersistence = localPersistence;
            _identityProvider = identityProvider;
        }

        public OrganisationChangeType WebChangeType { get; } = OrganisationChangeType.Content;
        /// <summary>
        /// Folder name, prefix and extension are handed to the file content manager factory when
        /// the generic manager is built.
        /// </summary>
        public string FolderName { get; } = "Content";
        public string FilePrefix { get; } = "Content_";
        public string FileExtension { get; } = "json";
        public string DeserialiseErrorMessage { get; } = "Error deserialising reception content";


        /// <summary>
        /// Built once and shared, so every call made without an organisation id returns this same
        /// already-completed failed task.
        /// </summary>
        private static readonly Task<WrappedResult<HttpResponseMessage>> _missingOrgIdResponse =
            Task.FromResult(WrappedResult.Fail<HttpResponseMessage>("Missing Org Id", null));

        public Task<WrappedResult<HttpResponseMessage>> GetVersion(IApiClient apiClient)
        {
            var orgId = _GetOrganisationId();
            return !orgId.HasValue
                ? _missingOrgIdResponse
                : apiClient.GetContentVersion(orgId.Value);
        }

        public Task<WrappedResult<HttpResponseMessage>> GetData(IApiClient apiClient)
        {
            var orgId = _GetOrganisationId();
            return !orgId.HasValue
                ? _missingOrgIdResponse
                : apiClient.GetContentData(orgId.Value);
        }

        public Task<WrappedResult<HttpResponseMessage>> SendData(IApiClient apiClient, ContentPostStateStructured pushData)
        {
            var orgId = _GetOrganisationId();
            return !orgId.HasValue
                ? _missingOrgIdResponse
                : apiClient.PushUpdateOfContentData(CreateContentPostObject(pushData, orgId.Value));
        }

        /// <summary>
        /// The version endpoint's body is JSON, so it must be deserialised as a string, for example
        /// a quoted JSON string rather than bare text.
        /// </summary>
        public string GetVersionFromServer(string serverVersion) =>
            JSONHelpers.DeserializeSafe<string>(
                serverVersion,
                $"Could not get reception version from: {serverVersion}");

        public string GetVersionFromServerData(ContentGetObject serverData) =>
            serverData.Version;

        public string GetVersionFromReconnect(HubReconnectDataContentVersion reconnectData) =>
            reconnectData.ContentVersion;

        public string GetLatestLocalVersion() =>
            _localPersistence.LastReceptionContentVersion();

        /// <summary>
        /// Blank versions are skipped so they never replace the last stored version.
        /// </summary>
        public void UpdateLocalVersion(string version)
        {
            if (!version.IsNullEmptyOrWhiteSpace())
            {
                _localPersistence.UpdateReceptionContentVersion(version);
            }
        }

        public bool VersionValid(string version) =>
            !version.IsNullEmptyOrWhiteSpace();

        /// <summary>
        /// Data is kept only when it carries a valid version to compare later polls against.
        /// </summary>
        public bool ServerDataValid(ContentGetObject serverData) =>
            serverData != null && VersionValid(serverData.Version);

        /// <summary>
        /// May be null; GetVersion, GetData and SendData check for that before touching the API.
        /// </summary>
        private int? _GetOrganisationId() =>
            _identityProvider.GetOrganisation().ValviRelId;
    }
}
