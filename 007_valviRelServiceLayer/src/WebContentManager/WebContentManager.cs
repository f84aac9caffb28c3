/*
 * Keeps one kind of organisation web content in step with the server and caches it on disk. At
 * construction it loads the newest cached file on the thread pool, but only if the server has not
 * already filled the state. StartServerPoll builds, once, a subscription that merges change
 * pushes, hub reconnects and forced refreshes into version checks. Each valid server version is
 * published. The full data is fetched, published and written to a new file only if that version
 * differs from the stored one or nothing is loaded. After a successful push, a forced refresh
 * pulls the resulting version.
 */
using System;
using System.Net;
using valviRel.Shared.Extensions;
using valviRel.ServiceLayer.Services;
using Serilog.Events;
using System.Text.Json;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.WebContentManager
{
    /// <summary>
    /// Type parameters run data, version, push here, while the abstract class below takes version,
    /// data, push and maps them across.
    /// </summary>
    public interface IWebContentManager<TData, TVersion, in TPushData>
        : IDisposable where TVersion : class
        where TData : class
        where TPushData : class
    {
        /// <summary>
        /// push the state to the server
        /// </summary>
        Task<Result> PushDataToServer(TPushData pushData);

        TData GetLatestState();

        IObservable<TData> ObservableServerData();
        IObservable<TVersion> ObservableServerVersion();

        void StartServerPoll();
    }

    public abstract class WebContentManager<TVersion, TServerData, TPushData>
        : IWebContentManager<TServerData, TVersion, TPushData> where TVersion : class
        where TServerData : class
        where TPushData : class
    {
        private readonly ISystemCalls _systemCalls;
        protected readonly IApiClient _apiClient;
        private readonly IWebContentDefinition<TVersion, TServerData, TPushData> _webContentDefinition;

        private readonly IFileContentManager _contentManager;


        /// <summary>
        /// Built only on the first StartServerPoll call, and disposed only if it was ever built.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyServerPollInitialise;
        private readonly IDisposable _subInitialCacheLoad;



        #region Class helper methods

        protected abstract void _DerivedDispose();

        #endregion Class helper methods


        #region Properties
        /// <summary>
        /// Ticked after a successful push so the version is fetched again straight away, without
        /// the random delay.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _forceServerRefresh = DisposeSafe.CreateSubject<Unit>();

        /// <summary>
        /// Upper bound on the jitter applied to repeated version requests for the same
        /// organisation.
        /// </summary>
        private static readonly TimeSpan _versionFetchRandomDelayUpper = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Both start as null. _OnNextVersion reads a null state as "nothing loaded yet" and
        /// fetches data even when the versions match.
        /// </summary>
        private readonly LatestValueObservable<TServerData> _webContentState = LatestValueObservable.Create<TServerData>(default);
        protected readonly LatestValueObservable<TVersion> _observableVersion = LatestValueObservable.Create<TVersion>(default);

        #endregion Properties



        #region Constructors
        protected WebContentManager(
            ISchedulerProvider schedulerProvider,
            IOrganisationWebChangeService organisationWebChangeService,
            ISystemCalls systemCalls,
            IApiClient apiClient,
            IFileContentManagerFactory fileContentManagerFactory,
            IWebContentDefinition<TVersion, TServerData, TPushData> webContentDefinition)
        {
            _systemCalls = systemCalls;
            _apiClient = apiClient;
            _webContentDefinition = webContentDefinition;
            _contentManager = fileContentManagerFactory
                .Create(
                    webContentDefinition.FolderName,
                    webContentDefinition.FilePrefix,
                    webContentDefinition.FileExtension);


            _subInitialCacheLoad =
                ObservableHelpers.CreateSingle(
                        schedulerProvider.ThreadPool,
                        () =>
                        {
                            var content = _contentManager.GetLatestContentFromDownloadDirectory();
                            // If content or Info is null, the whole expression is null and null !=
                            // false is true, so no file is read; the file is deserialised only
                            // when a non-empty path exists.
                            return content?.Info?.FilePath.IsNullOrEmpty() != false
                                ? default
                                : _TryDeserializeFile(content.Info.FilePath);
                        })
                    .Subscribe(loaded => _webContentState
                        .UpdateFromExisting(existing => existing ?? loaded));


            _lazyServerPollInitialise = LazyHelper.Create(() =>
            {
                // Captured by the callback below to remember which organisation the previous
                // version request was for.
                int? lastRequestOrgId = default;

                var observableServerChanged = organisationWebChangeService.CombinePushesAndReconnect(
                    _webContentDefinition.WebChangeType,
                    true,
                    orgId =>
                    {
                        // The first request for an organisation runs at once, and a repeat for the
                        // same organisation is jittered; a random value of 0.3 gives a 3-second
                        // wait.
                        var withRandomDelay = lastRequestOrgId == orgId;
                        lastRequestOrgId = orgId;

                        return _GetVersionFromWeb(withRandomDelay);
                    },
                    x => x.GetObservableHubReconnectDataContentVersion(),
                    _webContentDefinition.GetVersionFromReconnect);

                // Forced refreshes fetch the version at once on the thread pool.
                var observableFormRefreshCalled =
                    _forceServerRefresh
                        .SafeObservable()
                        .SelectAsync(_ => _GetVersionFromWeb(false), schedulerProvider.ThreadPool);

                // Both sources feed _OnNextVersion, so each version from either path goes through
                // the same compare-and-fetch steps.
                return Observable
                    .Merge(observableServerChanged, observableFormRefreshCalled)
                    .SubscribeAsync(schedulerProvider.ThreadPool, _OnNextVersion);
            }, isThreadSafe: true);
        }
        #endregion Constructors

        /// <summary>
        /// Lazy evaluation means only the first call subscribes; later calls do nothing more.
        /// </summary>
        public void StartServerPoll() =>
            _lazyServerPollInitialise.Evaluate();

        public IObservable<TServerData> ObservableServerData()
        {
            return _webContentState.GetObservable();
        }

        public IObservable<TVersion> ObservableServerVersion()
        {
            return _observableVersion.GetObservable();
        }

        public TServerData GetLatestState()
        {
            return _webContentState.LatestValue;
        }

        public async Task<Result> PushDataToServer(TPushData pushData)
        {
            var pushResult = await _webContentDefinition.SendData(_apiClient, pushData);
            if (!pushResult.Success)
            {
                return Result.Fail(pushResult.Error);
            }

            // Reached only on success, so a failed push never triggers a refetch.
            _forceServerRefresh.TickUnit();

            return Result.Succeed();
        }

        #region IDispose implementation

        /// <summary>
        /// Subscriptions and subjects are released first, the poll subscription only if it was
        /// created, then derived cleanup.
        /// </summary>
        public void Dispose()
        {
            _forceServerRefresh.Dispose();
            _webContentState.Dispose();
            _observableVersion.Dispose();
            _subInitialCacheLoad.Dispose();
            _lazyServerPollInitialise.IfCreatedDo(x => x.Dispose());
            _DerivedDispose();
        }
        #endregion IDispose implementation

        #region Class helper methods

        private async Task<TVersion> _GetVersionFromWeb(bool withRandomDelay)
        {
            if (withRandomDelay)
            {
                var randomDelay = _systemCalls.RandomDouble() * _versionFetchRandomDelayUpper.TotalSeconds;
                await _systemCalls.TaskDelay(TimeSpan.FromSeconds(randomDelay));
            }

            var wrappedResponse = await _webContentDefinition.GetVersion(_apiClient);
            // A failed call and a 204 No Content both give null, which _OnNextVersion ignores.
            switch (wrappedResponse.Success)
            {
                case false:
                    return default;
                case true when wrappedResponse.Result.StatusCode == HttpStatusCode.NoContent:
                    return default;
                default:
                    var bodyString = await HttpResponseHelper.GetBodyStringSafe(wrappedResponse.Result);
                    return _webContentDefinition.GetVersionFromServer(bodyString);
            }
        }

        private async Task _OnNextVersion(TVersion serverVersion)
        {
            if (serverVersion == null || !_webContentDefinition.VersionValid(serverVersion))
            {
                return;
            }

            // The server version is published even when no data fetch follows.
            _observableVersion.Update(serverVersion);

            var localVersion = _webContentDefinition.GetLatestLocalVersion();
            // A fetch is skipped only when data is already loaded and the stored version matches:
            // local "v5", server "v5" and loaded state means no request, but with a null state it
            // still fetches.
            var versionsNotDifferentAndLoaded =
                _webContentState.LatestValue != null
                && _webContentDefinition.VersionValid(localVersion)
                && serverVersion.Equals(localVersion);

            if (versionsNotDifferentAndLoaded)
            {
                return;
            }

            var wrappedResponse = await _webContentDefinition.GetData(_apiClient);
            if (!wrappedResponse.Success)
            {
                return;
            }

            var httpResponseMessage = wrappedResponse.Result;

            await _UpdateLocalStateFromServer(httpResponseMessage);
        }

        /// <summary>
        /// Returns null for a missing file, empty text, failed parsing or data without a valid
        /// version. In the last two cases it also clears the download directory without naming a
        /// file to keep.
        /// </summary>
        private TServerData _TryDeserializeFile(string filePath)
        {
            if (filePath.IsNullOrEmpty() || !_systemCalls.FileExists(filePath))
                return default;

            var deserializedPayload = PerformSafe.Perform(
                () =>
                {
                    var jsonPayload = _systemCalls.FileReadAllText(filePath);
                    return jsonPayload.IsNullOrEmpty()
                        ? default
                        : JSONHelpers.DeserializeSafe<TServerData>(
                            jsonPayload,
                            _webContentDefinition.DeserialiseErrorMessage);
                },
                $"{_webContentDefinition.DeserialiseErrorMessage}: Could not deserialize file",
                LogEventLevel.Error);

            if (deserializedPayload == null || !_webContentDefinition.ServerDataValid(deserializedPayload))
            {
                _contentManager.ClearDownloadDirectoryContentExceptFile(null);
                return default;
            }

            return deserializedPayload;
        }

        private async Task _UpdateLocalStateFromServer(
            HttpResponseMessage httpResponseMessage)
        {
            // An unreadable or empty body leaves state, version and files untouched.
            var content = await httpResponseMessage.GetBodySafe<TServerData>();
            if (content == null)
                return;

            var version = _webContentDefinition.GetVersionFromServerData(content);
            // The stored version is updated only when valid, but the state below is published
            // either way.
            if (_webContentDefinition.VersionValid(version))
            {
                _webContentDefinition.UpdateLocalVersion(version);
            }

            // Published before the file is written, so subscribers get the new data even if the
            // disk steps later fail.
            _webContentState.Update(content);

            var dataAsJsonString = JSONHelpers.SerializeSimple(content);
            var newFilePath = _contentManager.WriteTextToFile(dataAsJsonString);

            // Reads back the file just written, and keeps it as the one survivor only if it parses
            // and validates; otherwise no file is named to keep.
            var fileContentWasSuccessfullyDeserialized = _TryDeserializeFile(newFilePath) != null;
            var toRecord = fileContentWasSuccessfullyDeserialized
                ? newFilePath
                : null;
            _contentManager.ClearDownloadDirectoryContentExceptFile(toRecord);
        }

        #endregion Class helper methods
    }
}
