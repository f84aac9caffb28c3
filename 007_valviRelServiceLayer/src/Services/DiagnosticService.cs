/*
 * Collects a diagnostic snapshot of the desktop client and sends it to the server through the API
 * client. The constructor subscribes to three observable streams: clinical system initialisation
 * stages, provider state changes and hub connection states. Each stream keeps a short rolling
 * history in its own field. SendDiagnosticData reads those fields together with app settings,
 * system calls and running clinical system instances, builds the payload and posts it. Dispose
 * tears down the combined subscription, after which the history fields stop updating.
 */
using Valvirel.Library.Extensions;
using Valvirel.Desktop.PublicDto;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Enums;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.Shared.Classes;
using InitialisationStage = valviRel.Domain.InitialisationStage;
using ProviderStateChange = valviRel.Domain.ProviderStateChange;

namespace valviRel.ServiceLayer.Services
{
    public class DiagnosticService : IDisposable, IDiagnosticService
    {
        private readonly IApplicationContextProvider _applicationContextProvider;
        private readonly IApiClient _apiClient;
        private readonly IIdentityProvider _identityProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly IClinicalSystemProvider _clinicalSystemProvider;
        private readonly IReadAppSettings _readAppSettings;
        private readonly IDefaultBrowserHelper _defaultBrowserHelper;
        private readonly IDisposable _subscriptionDisposable;
        
        const int _systemProviderHistoryLimit = 10;
        const int _connectionHistoryLimit = 6;
        
        /// <summary>
        /// Each history field is replaced wholesale on every emission, never mutated in place. A
        /// send that reads the field therefore gets a consistent list even if a new emission
        /// arrives mid-build.
        /// </summary>
        private ImmutableList<InitialisationStage> _systemProviderStages = ImmutableList<InitialisationStage>.Empty;
        private ImmutableList<ProviderStateChange> _systemProviderStates = ImmutableList<ProviderStateChange>.Empty;
        private ImmutableList<(DateTime, HubConnectionState)> _serverConnectionStates = ImmutableList<(DateTime, HubConnectionState)>.Empty;

        public DiagnosticService(IApplicationContextProvider applicationContextProvider,
                                 IApiClient apiClient, 
                                 IIdentityProvider identityProvider,
                                 IOrganisationClient organisationClient,
                                 ISystemCalls systemCalls,
                                 IClinicalSystemProvider clinicalSystemProvider, 
                                 IReadAppSettings readAppSettings,
                                 IDefaultBrowserHelper defaultBrowserHelper 
        )
        {
            _applicationContextProvider = applicationContextProvider;
            _apiClient = apiClient;
            _identityProvider = identityProvider;
            _systemCalls = systemCalls;
            _clinicalSystemProvider = clinicalSystemProvider;
            _readAppSettings = readAppSettings;
            _defaultBrowserHelper = defaultBrowserHelper;
            
            // Stage and state histories share the limit of 10, while connection history uses 6.
            // Each scan result is assigned straight to its field.
            var systemProviderStagesSub = clinicalSystemProvider.ObserveExistingInitialise(true)
                                                                .ScanLastItemsToLimit(_systemProviderHistoryLimit)
                                                                .Subscribe(x => _systemProviderStages = x);
            
            var systemProviderStatesSub = clinicalSystemProvider.GetObservableStateChanges()
                                                                .ScanLastItemsToLimit(_systemProviderHistoryLimit)
                                                                .Subscribe(x => _systemProviderStates = x);
            

            var hubConnectionStateSub = organisationClient.GetObservableConnectionState(true)
                                                          .Select(x => (systemCalls.DateTimeNow, x))
                                                          .ScanLastItemsToLimit(_connectionHistoryLimit)
                                                          .Subscribe(x => _serverConnectionStates = x);

            // The three subscriptions are merged into a single disposable so Dispose can release
            // them together.
            _subscriptionDisposable = systemProviderStagesSub.Combine(systemProviderStatesSub, hubConnectionStateSub);
        }

        public async Task<Result> SendDiagnosticData()
        {
            var diagnosticData = DiagnosticsDataHelper.CreateDiagnosticData(_applicationContextProvider, _systemCalls, _identityProvider, _defaultBrowserHelper);

            // Only enabled features are reported, and each feature name is converted to a string.
            diagnosticData.DesktopEnabledFeatureNames = _readAppSettings.Features.Where(x => x.IsEnabled).ToImmutableArray(x => x.FeatureName.ToString());

            diagnosticData.AltatecCDB = _readAppSettings.OrganisationAltatecCDB;
            
            diagnosticData.AltatecStatusHistory = _systemProviderStages.ToCommaSeperated(x => x.GetDescription());

            // Null state changes are dropped first. The trailing value is only True or False,
            // saying whether a patient identity was present without including it, for example "X
            // (Y): False".
            diagnosticData.SystemProviderDetails = _systemProviderStates.WhereNotNull().ToImmutableArray(x => $"{x.ConnectionType.GetDescription()} ({x.MessageType.GetDescription()}): {x.PatientIdentity != null}");

            // Each entry is formatted as "{time}:{state}" using the default DateTime string form.
            diagnosticData.ServerConnectionDetails = _serverConnectionStates.ToImmutableArray(x => $"{x.Item1}:{x.Item2}");

            diagnosticData.MachineProcessResourceReport = _systemCalls.GetMachineAndProcessResourceReportSafe();

            // ProcessCount is the length of each instance's process array. WindowTitles joins the
            // third tuple item of every process with commas.
            diagnosticData.RunningMedicalRecordSystems = _clinicalSystemProvider.GetAllSystemInstances().ToImmutableArray(x => new MedicalRecordSystemInstances
                                                                                {
                                                                                    System = x.Item1.ToString(), 
                                                                                    ProcessCount = x.Item2.Processes.Length,
                                                                                    WindowTitles = x.Item2.Processes.ToCommaSeperated(p => p.Item3)
                                                                                });
            
            var result = await _apiClient.SendDiagnosticData(diagnosticData);

            // A successful result is returned unchanged. A failure is wrapped in a new failed
            // Result built from its status code, with "Server Unavailable" as the text passed in.
            return result.Success
                ? result
                : Result.Fail(result.ToStatusCodeError("Server Unavailable"));
        }

        public void Dispose()
        {
            // The null-conditional call means Dispose does nothing if the subscription was never
            // created.
            _subscriptionDisposable?.Dispose();
        }
    }
}
