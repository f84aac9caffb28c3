/*
 * Chooses which principal-system connections serve each request and tries them in order, returning
 * the first success and counting how each attempt went. Most public methods get their candidate
 * list from the nested ConnectedSystemManager, which returns one of three things: the single API
 * the user selected, the list for a mock system set in app settings, or the list for the detected
 * system type. Each list comes with a summary string. Registering a user-selected organisation
 * stores an API in the manager, or clears the stored one. While an API is stored, detector-based
 * calls return their defaults. Outcomes collected by ApiTypeCallTracker are written to the log
 * once, on Dispose.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.SystemProvider.ALTATEC;
using valviRel.SystemProvider.INPS;
using valviRel.SystemProvider.INPS.ApiWrapper;
using valviRel.SystemProvider.INPS.PartnerApi;
using valviRel.SystemProvider.SystmOne;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;

namespace valviRel.SystemProvider
{
    public partial class PrincipalSystemApiProvider : IPrincipalSystemApiProvider, IDisposable
    {
        /// <summary>
        /// Filled only by _PerformOnPossibleProviders and written to the log only when this
        /// provider is disposed.
        /// </summary>
        private readonly ApiTypeCallTracker _apiTypeCallTracker = new ApiTypeCallTracker();

        /// <summary>
        /// Only the server-only factory, settings and demographics client are kept here. The five
        /// system APIs and system calls are handed to the manager, which builds the detectors from
        /// them.
        /// </summary>
        public PrincipalSystemApiProvider(IPartnerApiPrincipleSystem partnerApi,
            IAltatecGPSoCPrincipleSystem altatecGpsoCApi,
            IAltatecGPSoCPrincipleSystemFixedServerOnlyFactory altatecGpSoCServerOnlyFactory,
            IVisionApiPrincipalSystem visionApi,
            ISystmOneApiPrincipalSystem systmOneApiPrincipalSystem,
            IReadAppSettings appSettings,
            ISystemCalls systemCalls,
            IPdsDemographicsClient demographicsClient,
            IVisionPartnerApiPrincipalSystem visionPartnerApiPrincipalSystem)
        {
            _altatecGpSoCServerOnlyFactory = altatecGpSoCServerOnlyFactory;
            _appSettings = appSettings;
            _demographicsClient = demographicsClient;
            _manager = new ConnectedSystemManager(partnerApi, altatecGpsoCApi, visionApi, visionPartnerApiPrincipalSystem, systmOneApiPrincipalSystem, appSettings, systemCalls);
        }

        public PrincipalSystemType DetectPrincipalSystemType()
        {
            return _manager.DetectPrincipalSystemInfo().Type;
        }

        public PrincipalSystemInfo DetectPrincipalSystemInfoForAnalytics()
        {
            return _manager.DetectPrincipalSystemInfo();
        }

        public DateTime? GetPrincipalSystemInstanceOpenTime()
        {
            // Yields null when a user-selected organisation is stored or no detector exists for
            // the detected type.
            return _manager.PerformOnDetectedSystem(x => x.GetProcessInstanceOpenTime(), null);
        }

        public bool IsPrincipalSystemOpenAndLoaded()
        {
            // Yields false in the same cases where the manager falls back to its default.
            return _manager.PerformOnDetectedSystem(x => x.IsSystemOpenAndLoggedInCurrentUser(), false);
        }

        public bool IsAnyPrincipalSystemAvailable()
        {
            // Checks only that the candidate list is non-empty, without registering anything.
            // While a user selection is stored this is always true; an Unknown detected type gives
            // false.
            var apis = _GetPossiblePrincipalSystemApis();
            return !apis.apis.IsEmpty;
        }

        public IPrincipalSystemInstances GetPrincipalSystemInstances()
        {
            return _manager.PerformOnDetectedSystem(x => x.GetProcessInstances(), PrincipalSystemInstances.NoneRunning);
        }
        
        public PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity)
        {
            // An unmatched patient is rejected before any API is asked.
            if (patientIdentity.IsUnmatched())
                return PrincipalSystemFeatureState.UnSupported;

            var apis = _GetPossiblePrincipalSystemApis();
            // Every candidate is asked, with no early stop, and then the states are ranked. For
            // [supported-but-disabled, enabled], the second wins; when none is enabled, the first
            // one supported by the integration wins.
            var featureStates = apis.apis.ToImmutableList(x => x.IsOptionalFeatureSupported(feature, patientIdentity));
            return featureStates.FirstOrDefault(x => x.IsEnabled)
                ?? featureStates.FirstOrDefault(x => x.IsSupportedByIntegration)
                ?? PrincipalSystemFeatureState.UnSupported;
        }

        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature)
        {
            var apis = _GetPossiblePrincipalSystemApis();
            var featureStates = apis.apis.ToImmutableList(x => x.IsOptionalFeatureSupported(feature));

            // Same ranking as the overload above, on the enum. The ?? chain relies on
            // FirstOrDefaultStruct giving null when nothing matches.
            return featureStates.FirstOrDefaultStruct(x => x == PrincipalSystemFeatureSupportType.Enabled)
                ?? featureStates.FirstOrDefaultStruct(x => x == PrincipalSystemFeatureSupportType.Supported)
                ?? PrincipalSystemFeatureSupportType.NotSupported;
        }


        public T GetFirstOrDefaultResult<T>(Func<IPrincipalSystemApi, T> fnSelect, Func<T, bool> fnIsSuccess)
        {
            var apis = _GetPossiblePrincipalSystemApis();
            // Select is lazy, so fnSelect stops being called after the first success. When nothing
            // succeeds this returns default(T), with no failure result and nothing recorded by the
            // tracker.
            return apis.apis.Select(fnSelect).FirstOrDefault(fnIsSuccess);
        }

        public T PerformOnProvider<T>(Func<IPrincipalSystemApi, T> fnPerform) where T : Result
        {
            // Success is judged by Result.Success, and the outcome is counted by the tracker.
            return _PerformOnPossibleProviders(fnPerform, x => x.Success);
        }

        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine()
        {
            // Success here means the registration succeeded, not Result.Success. When no candidate
            // registers, the first failure comes back.
            return _PerformOnPossibleProviders(x => x.PerformFirstTimeRegisterRoutine(),
                x => x.InitialRegistrationResult.RegisterSuccess);
        }

        public WrappedResult<IPrincipalSystemApi> GetRegisteredProvider()
        {
            var apis = _GetPossiblePrincipalSystemApis();
            // _CanUseApi calls RegisterAndGetResult, so each candidate up to the first usable one
            // gets registered as a side effect.
            var best = apis.apis.FirstOrDefault(_CanUseApi);
            if (best == null)
                return WrappedResult.Fail<IPrincipalSystemApi>("Could not register");

            return WrappedResult.Create(best);
        }

        public void ResetOnSettingsChange()
        {
            // The APIs are reset before the stored selection is registered again. The choice is
            // then redone with local systems tried and the current app-setting features, so the
            // stored API may be replaced or cleared.
            _manager.ResetOnSettingsChange();

            var reset = _manager.TryGetOverridenPrincipleSystem();
            if (reset != null)
                _RegisterUserSelectedOrganisation(reset.Value.org, reset.Value.user, _appSettings.Features, true);
        }

        public Task<Result> RestartSystemProvider()
        {
            // Falls back to a completed failed task when a user selection is stored or no detector
            // matches.
            return _manager.PerformOnDetectedSystem(x => x.RestartProcess(), Task.FromResult(Result.Fail("Cannot detect Principal System")));
        }

        public void RegisterUserSelectedOrganisation(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user, ImmutableArray<Feature> features, bool tryConnectToLocalSystems)
        {
            _RegisterUserSelectedOrganisation(organisation, user, features, tryConnectToLocalSystems);
        }

        public ImmutableArray<(PrincipalSystemType systemType, IPrincipalSystemInstances systemInstances)> GetAllSystemInstances()
        {
            // Asks every detector, whatever the user selection, in the manager's detector order.
            return _manager.GetAllRunningSystemInstances();
        }

        /// <summary>
        /// Ends in one of three ways: a fixed-organisation API is stored, the server-only ALTATEC
        /// API is stored, or the stored selection is cleared.
        /// </summary>
        private void _RegisterUserSelectedOrganisation(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user, ImmutableArray<Feature> features, bool tryConnectToLocalSystems)
        {
            // Builds a new instance on each call, from the organisation and user captured from the
            // enclosing method.
            FixedOrganisationPrincipalSystemApi CreateFixedServerApi() => new FixedOrganisationPrincipalSystemApi(_demographicsClient, organisation, user, _appSettings);

            IPrincipalSystemApi GetServerBasedApi()
            {
                if (organisation is IAltatecSystemOrganisation altatecOrg)
                {
                    // This reads the features passed in, not the app settings. The caller's list
                    // decides whether the server-only ALTATEC connection is even tried.
                    var isAltatecGpSoCFixedServerOnlyEnabled = features.Any(f => f.IsEnabled && f.FeatureName == FeatureName.AltatecGPSoCServer);
                    if (isAltatecGpSoCFixedServerOnlyEnabled)
                    {
                        var api = _altatecGpSoCServerOnlyFactory.Create(altatecOrg);
                        // If the server-only ALTATEC connection cannot be used, this falls back to
                        // the generic fixed-organisation connection rather than failing.
                        if (_CanUseApi(api))
                            return api;
                    }
                }

                return CreateFixedServerApi();
            }

            // When local systems are not tried, the fixed-organisation connection is always
            // registered, even for ALTATEC practices.
            if (!tryConnectToLocalSystems)
            {
                var fixedServerApi = CreateFixedServerApi();
                _manager.RegisterUserSelectedOrganisation(organisation, user, fixedServerApi);
                return;
            }

            // This looks up the local connection while ignoring the user's choice, and with the
            // server-only ALTATEC option passed as false. That way, a running local system that
            // already serves the chosen practice wins over a server-based connection.
            var bestLocalApiThatUserSelectionIgnored = _manager.GetPossiblePrincipalSystemApis(false, false).apis.FirstOrDefault(_CanUseApi);
            // Null when no local API is usable or the usable one reports no organisation.
            var bestLocalUserSelectionIgnoredOrganisation = bestLocalApiThatUserSelectionIgnored?.GetOrganisation()?.Result;

            // Practices are compared by NationalCode. If the running local system serves the same
            // code, the selection is dropped so later calls go back through detection to that
            // local system.
            if (bestLocalUserSelectionIgnoredOrganisation != null && bestLocalUserSelectionIgnoredOrganisation.NationalCode == organisation.NationalCode)
            {
                _manager.ClearUserSelectedOrganisation();
                return;
            }

            // Reached only when no local system serves the chosen practice.
            var api = GetServerBasedApi();
            _manager.RegisterUserSelectedOrganisation(organisation, user, api);
        }

        /// <summary>
        /// Tries candidates in list order and returns the first result that fnIsSuccess accepts. If
        /// none is accepted, the first failure comes back, since ??= assigns only once. An empty
        /// list returns null and is recorded as all-failed with an empty type list.
        /// </summary>
        private T _PerformOnPossibleProviders<T>(Func<IPrincipalSystemApi, T> fnPerform, Func<T, bool> fnIsSuccess) where T : class
        {
            T lastFail = null;
            var apis = _GetPossiblePrincipalSystemApis();
            var all = apis.apis;
            // Captured once so every tracker key uses the same candidate order.
            var allTypes = all.ToImmutableList(x => x.Type);

            foreach (var api in all)
            {
                var r = fnPerform(api);
                if (fnIsSuccess(r))
                {
                    // The failed list holds the types ahead of the winner, found by reference
                    // comparison. For candidates [A, B] where B succeeds, allTypes is A,B and
                    // failed is [A].
                    _apiTypeCallTracker.RegisterSuccess(apis.principalSystemSummary, allTypes, api.Type,
                        all.TakeWhile(x => x != api).ToImmutableList(x => x.Type));
                    return r;
                }

                lastFail ??= r;
            }

            _apiTypeCallTracker.RegisterAllFailed(apis.principalSystemSummary, allTypes);
            return lastFail;
        }

        /// <summary>
        /// Every caller in this class uses the default true; the local-system lookup in
        /// registration calls the manager directly with false.
        /// </summary>
        private (ImmutableList<IPrincipalSystemApi> apis, string principalSystemSummary) _GetPossiblePrincipalSystemApis(bool respectUserSelection = true)
        {
            // The server-only ALTATEC flag is read from the app settings on every call, so a change
            // takes effect on the next call without a reset.
            return _manager.GetPossiblePrincipalSystemApis(_appSettings.IsFeatureEnabled(FeatureName.AltatecGPSoCServer), respectUserSelection);
        }

        /// <summary>
        /// Registers on every call. Usable only when registration succeeded, returned a non-null
        /// result, and that result reports CanUseApi.
        /// </summary>
        private static bool _CanUseApi(IPrincipalSystemApi api)
        {
            var result = api.RegisterAndGetResult();
            return result.Success && result.Result != null && result.Result.CanUseApi;
        }

        private partial class ConnectedSystemManager
        {
            private readonly IPartnerApiPrincipleSystem _partnerApi;
            private readonly IAltatecGPSoCPrincipleSystem _altatecGPSoCApi;
            private readonly IVisionApiPrincipalSystem _visionApi;
            private readonly IVisionPartnerApiPrincipalSystem _visionPartnerApi;
            private readonly ISystmOneApiPrincipalSystem _systmOneApiPrincipalSystem;
            private readonly IReadAppSettings _appSettings;
            /// <summary>
            /// Detector order is Altatec, then SystmOne, then Vision. The same order is used when
            /// listing running instances.
            /// </summary>
            private readonly ImmutableArray<(PrincipalSystemType type, IClincalSystemDetector detector)> _orderedDetectors;
            /// <summary>
            /// Lookup by type for PerformOnDetectedSystem, built from the ordered list.
            /// </summary>
            private readonly ImmutableDictionary<PrincipalSystemType, IClincalSystemDetector> _mapDetectors;
            /// <summary>
            /// Used only so that a settings reset reaches every API, including whichever Vision
            /// variant is not currently chosen.
            /// </summary>
            private readonly ImmutableList<IPrincipalSystemApi> _allPrincipalSystemApis;

            /// <summary>
            /// When set, it overrides detection: candidate lists shrink to its API, and
            /// detector-based calls return their defaults.
            /// </summary>
            private (IPrincipalSystemOrganisation org, IPrincipalSystemUser user, IPrincipalSystemApi api)? _userSelectedOrganisation;

            public ConnectedSystemManager(IPartnerApiPrincipleSystem partnerApi,
                IAltatecGPSoCPrincipleSystem altatecGpsoCApi,
                IVisionApiPrincipalSystem visionApi,
                IVisionPartnerApiPrincipalSystem visionPartnerApi,
                ISystmOneApiPrincipalSystem systmOneApiPrincipalSystem,
                IReadAppSettings appSettings,
                ISystemCalls systemCalls)
            {
                _partnerApi = partnerApi;
                _altatecGPSoCApi = altatecGpsoCApi;
                _visionApi = visionApi;
                _systmOneApiPrincipalSystem = systmOneApiPrincipalSystem;
                _appSettings = appSettings;
                _visionPartnerApi = visionPartnerApi;

                _orderedDetectors = ImmutableArray.Create(
                    (PrincipalSystemType.Altatec, (IClincalSystemDetector)new AltatecDetectionHelper(systemCalls)),
                    (PrincipalSystemType.SystmOne, new SystmOneDetectionHelper(systemCalls)),
                    (PrincipalSystemType.Vision, new VisionDetectionHelper(systemCalls)));

                // ToImmutableDictionary throws on duplicate keys; each type appears once in the
                // ordered list.
                _mapDetectors = _orderedDetectors.ToImmutableDictionary(x => x.type, x => x.detector);

                _allPrincipalSystemApis = ImmutableList.Create<IPrincipalSystemApi>(partnerApi, altatecGpsoCApi, systmOneApiPrincipalSystem, visionApi, visionPartnerApi);
            }


            public void ClearUserSelectedOrganisation()
            {
                _userSelectedOrganisation = null;
            }

            public void RegisterUserSelectedOrganisation(IPrincipalSystemOrganisation organisation, IPrincipalSystemUser user, IPrincipalSystemApi api)
            {
                _userSelectedOrganisation = (organisation, user, api);
            }

            public T PerformOnDetectedSystem<T>(Func<IClincalSystemDetector, T> fnPerform, T defaultValue)
            {
                // A stored user selection short-circuits detection entirely.
                if (_userSelectedOrganisation != null)
                    return defaultValue;

                var type = _DetectPrincipalSystem(true);
                // Null for types with no detector, such as Unknown, which then yields the default.
                var detector = _mapDetectors.TryGet(type, null);
                if (detector == null)
                    return defaultValue;

                return fnPerform(detector);
            }

            public PrincipalSystemInfo DetectPrincipalSystemInfo()
            {
                return _DetectPrincipalSystemInfo(true);
            }

            /// <summary>
            /// Precedence is the user selection (when respected), then the mock setting, then
            /// detection. The summary is "Manual", "mock" or the detected type's name, and the
            /// tracker uses it as the first part of its keys.
            /// </summary>
            public (ImmutableList<IPrincipalSystemApi> apis, string principalSystemSummary) GetPossiblePrincipalSystemApis(bool canUseAltatecGPSoC, bool respectUserSelection = true)
            {
                ImmutableList<IPrincipalSystemApi> ProvidersForType(PrincipalSystemType type)
                {
                    // Any type without a case, such as Manual, throws, whether it comes from
                    // detection or the mock setting.
                    switch (type)
                    {
                        case PrincipalSystemType.Unknown:
                            return ImmutableList<IPrincipalSystemApi>.Empty;

                        case PrincipalSystemType.Altatec:
                            // For ALTATEC, the partner connection always comes first. The online
                            // connection is added after it only when the server-only option is on,
                            // so it is only tried once the partner connection fails.
                            return canUseAltatecGPSoC
                            ? ImmutableList.Create<IPrincipalSystemApi>(_partnerApi, _altatecGPSoCApi)
                            : ImmutableList.Create<IPrincipalSystemApi>(_partnerApi);

                        case PrincipalSystemType.SystmOne:
                            return ImmutableList.Create<IPrincipalSystemApi>(_systmOneApiPrincipalSystem);

                        case PrincipalSystemType.Vision:
                            // Exactly one Vision API is offered, chosen by a setting read on every
                            // call.
                            return _appSettings.IsFeatureEnabled(FeatureName.VisionPartnerApiServer)
                            ? ImmutableList.Create<IPrincipalSystemApi>(_visionPartnerApi)
                            : ImmutableList.Create<IPrincipalSystemApi>(_visionApi);

                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // Only the stored API is offered, labelled with the Manual type name.
                if (respectUserSelection && _userSelectedOrganisation != null)
                    return (ImmutableList.Create<IPrincipalSystemApi>(_userSelectedOrganisation.Value.api), PrincipalSystemType.Manual.ToString());

                // Detection is skipped entirely while the mock setting is on.
                if (_appSettings.UseMockPrincipalSystem)
                    return (ProvidersForType(_appSettings.MockPrincipalSystem), "mock");

                // respectUserSelection is passed on to detection as well.
                var detectedPriniciapSystem = _DetectPrincipalSystem(respectUserSelection);
                return (ProvidersForType(detectedPriniciapSystem), detectedPriniciapSystem.ToString());
            }

            public (IPrincipalSystemOrganisation org, IPrincipalSystemUser user, IPrincipalSystemApi api)? TryGetOverridenPrincipleSystem()
            {
                return _userSelectedOrganisation;
            }

            public void ResetOnSettingsChange()
            {
                // Every API is reset, not just the ones currently offered.
                _allPrincipalSystemApis.ForEach(x => x.ResetOnSettingsChange());
            }

            public ImmutableArray<(PrincipalSystemType type, IPrincipalSystemInstances instances)> GetAllRunningSystemInstances()
            {
                // Each detector is asked for its process instances, whether or not its system is
                // the detected one.
                return _orderedDetectors.ToImmutableArray(x => (x.type, x.detector.GetProcessInstances()));
            }

            private PrincipalSystemType _DetectPrincipalSystem(bool respectUserSelection)
            {
                return _DetectPrincipalSystemInfo(respectUserSelection).Type;
            }
        }

        private readonly IAltatecGPSoCPrincipleSystemFixedServerOnlyFactory _altatecGpSoCServerOnlyFactory;
        private readonly IReadAppSettings _appSettings;
        private readonly IPdsDemographicsClient _demographicsClient;
        private readonly ConnectedSystemManager _manager;

        /// <summary>
        /// Flushes the tracker's summary logs. A second call logs nothing, because the tracker was
        /// cleared and returns early when empty.
        /// </summary>
        public void Dispose()
        {
            _apiTypeCallTracker.Dispose();
        }

        /// <summary>
        /// Counts calls per combination of detected system, candidate order, winning type and types
        /// that failed before it.
        /// </summary>
        private class ApiTypeCallTracker : IDisposable
        {
            public void RegisterSuccess(string detectedSystem, ImmutableList<PrincipalSystemApiType> allTypes, PrincipalSystemApiType success, ImmutableList<PrincipalSystemApiType> failed)
            {
                // For summary S, candidates A,B and winner B, the key is "S | A,B | B | A". An
                // update replaces the stored tuple with the count plus one.
                _tracker.AddOrUpdate($"{detectedSystem} | {_ToKey(allTypes)} | {success} | {_ToKey(failed)}",
                    k => (detectedSystem, allTypes, success, failed, 1),
                    (k, exist) => (detectedSystem, allTypes, success, failed, exist.Count + 1));
            }

            public void RegisterAllFailed(string detectedSystem, ImmutableList<PrincipalSystemApiType> allTypes)
            {
                // Records no success and every type as failed. The _allFailed_ marker keeps these
                // keys apart from success keys with the same prefix.
                _tracker.AddOrUpdate($"{detectedSystem} | {_ToKey(allTypes)} | _allFailed_",
                    k => (detectedSystem, allTypes, null, allTypes, 1),
                    (k, exist) => (detectedSystem, allTypes, null, allTypes, exist.Count + 1));
            }

            private static string _ToKey(ImmutableList<PrincipalSystemApiType> types)
            {
                // An empty list yields an empty string.
                return string.Join(",", types);
            }

            public void Dispose()
            {
                // Nothing is logged when no tracked call was made.
                if (_tracker.IsEmpty)
                    return;

#pragma warning disable Serilog004
                // Entries are grouped by system and candidate order, and groups are sorted by that
                // key. Each group produces one aggregate line plus its detail lines.
                foreach (var g in _tracker.Values.OrderBySafe(x => x.allTypes.Count).GroupBy(x => $"{x.detectedSystem} | {_ToKey(x.allTypes)}").OrderBySafe(x => x.Key))
                {
                    // Every entry in a group shares the system and types that form the group key,
                    // so the first entry supplies them.
                    var a = g.First();
                    var data = g.ToImmutableList(x => (x.success, x.failed, x.Count));
                    _PerformSummaryLog(a.detectedSystem, a.allTypes, data);
                }

                // Cleared after logging so the same counts are never written twice.
                _tracker.Clear();
            }

            private static void _PerformSummaryLog(string detectedSystem, ImmutableList<PrincipalSystemApiType> allTypes,
                ImmutableList<(PrincipalSystemApiType? success, ImmutableList<PrincipalSystemApiType> failed, int Count)> data)
            {
                // The counts are derived from the entries. With entries first-success 5,
                // drop-through 2 and all-failed 1, the total is 8, firstSucceeded 5,
                // dropThroughSucceeded 2 and allFailed 8 − 7 = 1.
                var totalCalls = data.Sum(x => x.Count);
                // A first success has a winner and nothing failed before it.
                var firstSucceeded = data.Where(x => x.success != null && x.failed.IsEmpty).Sum(x => x.Count);
                // A drop-through success has a winner and at least one type that failed before it.
                var dropThroughSucceeded = data.Where(x => x.success != null && x.failed.Any()).Sum(x => x.Count);
                var allFailed = totalCalls - (firstSucceeded + dropThroughSucceeded);

                //Aggregate
                Log.Information("PrincipalSystem ApiTypeCallTracker Aggregate: {detectedSystem} {allTypes} {totalCalls} {firstSucceeded} {dropThroughSucceeded} {allFailed}",
                    detectedSystem, allTypes, totalCalls, firstSucceeded, dropThroughSucceeded, allFailed);

                //Details
                data.OrderBySafe(x => $"{x.success?.ToString() ?? "_failed_"} | {_ToKey(x.failed)}")
                    .ForEach(d =>
                    {
                        // All-failed entries are the only ones with no winner. The remaining
                        // entries are split by whether anything failed before the winner.
                        if (d.success == null)
                            Log.Information("PrincipalSystem ApiTypeCallTracker Details: {detectedSystem} {allTypes} {type} Failed: {failed} Count: {count}",
                                detectedSystem, allTypes, "allFailed", d.failed, d.Count);
                        else if (d.failed.IsEmpty)
                            Log.Information("PrincipalSystem ApiTypeCallTracker Details: {detectedSystem} {allTypes} {type} Success: {success} Count: {count}",
                                detectedSystem, allTypes, "firstSuccess", d.success.Value, d.Count);
                        else
                            Log.Information("PrincipalSystem ApiTypeCallTracker Details: {detectedSystem} {allTypes} {type} Success: {success} Failed: {failed} Count: {count}",
                                detectedSystem, allTypes, "dropThroughSuccess", d.success.Value, d.failed, d.Count);
                    });
#pragma warning restore Serilog004
            }

            /// <summary>
            /// Keyed by the composite strings built in RegisterSuccess and RegisterAllFailed. The
            /// tuple keeps the parts separately so Dispose can group and sum them.
            /// </summary>
            private readonly ConcurrentDictionary<string, (string detectedSystem, ImmutableList<PrincipalSystemApiType> allTypes, PrincipalSystemApiType? success,
                ImmutableList<PrincipalSystemApiType> failed, int Count)> _tracker = new ConcurrentDictionary<string, (string detectedSystem, ImmutableList<PrincipalSystemApiType> allTypes, PrincipalSystemApiType? success, ImmutableList<PrincipalSystemApiType> failed, int Count)>();
        }
    }
}
