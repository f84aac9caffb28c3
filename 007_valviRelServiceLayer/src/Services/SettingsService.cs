/*
 * Exposes the application settings to callers and keeps them in step with the server and with
 * local persistence. Update methods change _mutableAppSettings, many after first writing the same
 * value through _localPersistence, and reads map the current IReadAppSettings into a fresh
 * AppSettings snapshot. The constructor starts subscriptions that track the user's team-member
 * flag, apply settings that arrive by hub push or are fetched on reconnect, and copy three feature
 * flags to local persistence; Dispose ends all of them. Machine details are read and written
 * through the API client for the current organisation id, and one stream keeps asking for them
 * daily while no computer location is stored.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using Classes = valviRel.Shared.Classes;
using Constants = valviRel.Shared.Constants;
using IReadAppSettings = valviRel.Domain.IReadAppSettings;
using LocationType = valviRel.ServiceLayer.Entities.LocationType;
using MachineDetails = valviRel.ServiceLayer.Entities.MachineDetails;
using PrincipalSystemType = valviRel.ServiceLayer.Entities.PrincipalSystemType;
using VisionRegion = valviRel.ServiceLayer.Entities.VisionRegion;

namespace valviRel.ServiceLayer.Services
{
    public class SettingsService : ISettingsService, IDisposable
    {
        /// <summary>
        /// Both properties return the same instances as the mutable fields, typed as read-only
        /// interfaces, so reads and writes always see the same state.
        /// </summary>
        private IReadAppSettings _readAppSettings => _mutableAppSettings;
        private IIdentityProvider _identityProvider => _mutableIdentityProvider;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IOrganisationWebChangeService _organisationWebChangeService;
        private readonly IMutableAppSettings _mutableAppSettings;
        private readonly ILocalPersistence _localPersistence;
        private readonly IMutableIdentityProvider _mutableIdentityProvider;
        private readonly IApiClient _apiClient;
        private readonly ISystemCalls _systemCalls;
        private readonly IApplicationContextProvider _applicationContextProvider;
        private readonly IHubClient _organisationClient;
        /// <summary>
        /// Readonly, set to true here and never assigned in the constructor, so
        /// GetIsDisclaimerTicked returns true on every call.
        /// </summary>
        private readonly bool _suppressDisclaimer = true;
        private readonly IDisposable _disposable;
        private readonly IWebViewPlaywrightEnvSettings _webViewPlaywrightEnvSettings;

        public SettingsService(
            ISchedulerProvider schedulerProvider,
            IOrganisationWebChangeService organisationWebChangeService,
            IMutableAppSettings mutableAppSettings,
            ILocalPersistence localPersistence,
            IMutableIdentityProvider mutableIdentityProvider,
            IApiClient apiClient,
            ISystemCalls systemCalls,
            IApplicationContextProvider applicationContextProvider,
            IOrganisationClient organisationClient,
            IWebViewPlaywrightEnvSettings webViewPlaywrightEnvSettings)
        {
            _schedulerProvider = schedulerProvider;
            _organisationWebChangeService = organisationWebChangeService;
            _mutableAppSettings = mutableAppSettings;
            _localPersistence = localPersistence;
            _mutableIdentityProvider = mutableIdentityProvider;
            _apiClient = apiClient;
            _systemCalls = systemCalls;
            _applicationContextProvider = applicationContextProvider;
            _organisationClient = organisationClient;
            _webViewPlaywrightEnvSettings = webViewPlaywrightEnvSettings;
            // Subscriptions start as soon as the service is built, so settings pushes are applied
            // before any caller subscribes; they stay live until Dispose is called.
            _disposable = _HandleSettingsChangesSubscription();
        }

        public bool? GetIsDisclaimerTicked()
        {
            // While _suppressDisclaimer is true, the persisted disclaimer value is not read.
            return
                _suppressDisclaimer
                ? true
                : _localPersistence.LoadDisclaimerIsTicked();
        }

        public void UpdateIsDisclaimerTicked(bool? hasTickedDisclaimer)
        {
            _localPersistence.SetDisclaimerIsTicked(hasTickedDisclaimer);
        }

        public void UpdateOrganisationAltatecCDB(int? cdb)
        {
            // The value is written through _localPersistence first, then to the in-memory settings
            // that GetObservableAppSettings subscribers observe.
            _localPersistence.SetAltatecOrganisationCdb(cdb);
            _mutableAppSettings.UpdateOrganisationAltatecCDB(cdb);
        }

        public void UpdateWebViewBaseUrl(string url)
        {
            _localPersistence.SetWebViewBaseUrl(url);
            _mutableAppSettings.UpdateWebViewBaseUrl(url);
        }

        public void UpdateValvirelPrNumber(int? valvirelPrNumber)
        {
            // Unlike the update methods that also call _localPersistence, this one and the delay
            // setters below change only _mutableAppSettings.
            _mutableAppSettings.UpdateValvirelPrNumber(valvirelPrNumber);
        }

        public void UpdateArtificialRequestDelay(TimeSpan? artificialRequestDelay)
        {
            _mutableAppSettings.UpdateArtificialRequestDelay(artificialRequestDelay);
        }

        public void UpdateArtificialSchedulerDelay(TimeSpan? artificialSchedulerDelay)
        {
            _mutableAppSettings.UpdateArtificialSchedulerDelay(artificialSchedulerDelay);
        }

        public void UpdateArtificialSignalRPushDelay(TimeSpan? artificialSignalRPushDelay)
        {
            _mutableAppSettings.UpdateArtificialSignalRPushDelay(artificialSignalRPushDelay);
        }

        public void IncludeUpdaterInLocalUserStartupPrograms(string filePath)
        {
            _localPersistence.IncludeUpdaterInLocalUserStartupPrograms(filePath);
        }

        public void UpdateUseLeastStableWebView2Version(bool useLeastStableWebView2Version)
        {
            _mutableAppSettings.UpdateUseLeastStableWebView2Version(useLeastStableWebView2Version);
        }

        public AppSettings GetAppSettings()
        {
            return _MapAppSettings();
        }

        public IWebViewPlaywrightEnvSettings GetUnifiedInboxPlaywrightEnvSettings()
        {
            return _webViewPlaywrightEnvSettings;
        }

        public ImmutableArray<LocationType> GetLocationTypes()
        {
            // Team members get every LocationType except None; other users also lose Development.
            // With a three-value enum of None, Development and one other, a non-member gets a
            // single-item array.
            return
                _readAppSettings.IsValviRelTeamMember
                ? EnumExtensions
                    .GetValuesExcluding(LocationType.None)
                    .ToImmutableArray()
                : EnumExtensions
                    .GetValuesExcluding(LocationType.None, LocationType.Development)
                    .ToImmutableArray();
        }

        public ImmutableArray<VisionRegion> GetVisionRegions()
        {
            return
                EnumExtensions
                    .GetValuesExcluding(VisionRegion.None)
                    .ToImmutableArray();
        }

        public IObservable<AppSettings> GetObservableAppSettings(bool withInitialValue = true)
        {
            // Each change notification is discarded and _MapAppSettings rebuilds a full snapshot
            // from current state, so subscribers always get whole settings, never deltas.
            return
                _readAppSettings
                    .GetObservableChanges(withInitialValue)
                    .Select(x => _MapAppSettings());
        }

        public IObservable<OrganisationUsersApproval> GetObservableOrganisationUserStatus()
        {
            // The fetch delegate runs for an organisation id, the hub selector gives reconnect
            // data, and the mapper turns that data into the same OrganisationUsersApproval shape,
            // so both sources yield comparable values.
            return
                _organisationWebChangeService
                    .CombinePushesAndReconnect<HubReconnectDataUsers, OrganisationUsersApproval>(
                        OrganisationChangeType.UserStatusChange,
                        false,
                        async orgId =>
                        {
                            // A failed status call makes the delegate return null rather than
                            // throw; EntitiesAreEqual treats two nulls as equal.
                            WrappedHttpResult<OrganisationUserStatus> statusResult =
                                await ApiClientResponseHandler.OrganisationUserStatusWithResponse(_apiClient, orgId);
                            if (!statusResult.Success)
                            {
                                return null;
                            }
                            else
                            {
                                OrganisationUserStatus result = statusResult.Result;
                                // The identity provider is updated before the admin check, so
                                // non-admins still get their status and role recorded. A missing
                                // OrganisationHasAdmins is stored as false.
                                _mutableIdentityProvider.UpdateOrganisationUserStatus(
                                    orgId,
                                    result.Status,
                                    result.Role,
                                    result.OrganisationHasAdmins.GetValueOrDefault());
                                
                                // Only admins go on to the second request for pending approvals.
                                if (result.Role != OrganisationUserRole.Admin)
                                {
                                    return OrganisationUsersApproval.NotAdmin;
                                }
                                
                                WrappedHttpResult<OrganisationApproval> approvalResult =
                                    await ApiClientResponseHandler.OrganisationUserApprovalWithResponse(_apiClient, orgId);
                                // A failed approval call or missing users list makes the
                                // null-conditional chain yield null, which maps to NotAdmin even
                                // though the user is an admin.
                                return MapNullableArrayToOrganisationUsersApproval(approvalResult?.Result?.Users?.ToRef());
                            }
                        },
                        client => client.GetObservableHubReconnectDataUsers(),
                        x => MapNullableArrayToOrganisationUsersApproval(x.Users?.ToRef()),
                        EntitiesAreEqual)
                        .StartWith(OrganisationUsersApproval.NotAdmin)
                        .DistinctUntilChangedByDeepPropertyWiseComparison();

            // Passed to CombinePushesAndReconnect as its equality check. Two nulls are equal and
            // one null is not; otherwise the admin flag and unapproved names are compared, names
            // in order, so the same names in a different order count as a change.
            bool EntitiesAreEqual(OrganisationUsersApproval a, OrganisationUsersApproval b)
            {
                if (a == null || b == null)
                {
                    return a == null && b == null;
                }
                
                return a.IsUserAdmin == b.IsUserAdmin && a.UnapprovedUsers.SequenceEqual(b.UnapprovedUsers);
            }
        }

        public void UpdateIsValidationMode(bool isValidationMode)
        {
            _localPersistence.SetIsValidationMode(isValidationMode);
            _mutableAppSettings.UpdateIsValidationMode(isValidationMode);
        }

        public void UpdateUseMockPrincipalSystem(bool useMockPrincipalSystem)
        {
            _localPersistence.SetUseMockPrincipalSystem(useMockPrincipalSystem);
            _mutableAppSettings.UpdateUseMockPrincipalSystem(useMockPrincipalSystem);
        }

        public void UpdateMockPrincipalSystemType(PrincipalSystemType mockPrincipalSystemType)
        {
            _localPersistence.SetMockPrincipalSystemType(mockPrincipalSystemType.ToString());
            // Persisted as the enum's name string, while the in-memory settings receive the domain
            // enum converted by CastEnumDirect.
            _mutableAppSettings.UpdateMockPrincipalSystemType(mockPrincipalSystemType.CastEnumDirect<Domain.PrincipalSystemType>());
        }

        public void UpdatePromptUserToJoinWorkspace(bool promptUserToJoinWorkspace)
        {
            _mutableAppSettings.UpdatePromptUserToJoinWorkspace(promptUserToJoinWorkspace);
        }

        public void UpdateTandemLocalTestingMode(bool value)
        {
            _localPersistence.SetTandemLocalTestingMode(value);
            _mutableAppSettings.UpdateTandemLocalTestingMode(value);
        }

        public void UpdateFeatureEnabled(FeatureName featureName, bool isEnabled)
        {
            // Builds the full feature array with this one feature added or replaced, then
            // _UpdateFeatures writes that whole array locally and in memory.
            ImmutableArray<Classes.Feature> updatedFeatures = _GetUpdatedFeatures(featureName, isEnabled);
            _UpdateFeatures(updatedFeatures);
        }

        public void UpdateLocationType(LocationType locationType)
        {
            // The service-layer enum is converted to the domain enum once and that value goes to
            // both stores.
            Domain.LocationType domainLocationType = locationType.CastEnumDirect<Domain.LocationType>();
            _localPersistence.SetLocationType(domainLocationType);
            _mutableAppSettings.UpdateLocationType(domainLocationType);
        }

        public void UpdateVisionRegion(VisionRegion visionRegion)
        {
            Domain.VisionRegion domainVisionRegion = visionRegion.CastEnumDirect<Domain.VisionRegion>();
            _localPersistence.SetVisionRegion(domainVisionRegion);
            _mutableAppSettings.UpdateVisionRegion(domainVisionRegion, false);
        }

        public async Task RefreshFromServer()
        {
            // Without a current organisation id there is nothing to fetch, so the call returns
            // with nothing changed.
            int? orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                return;
            }

            var webSettings = await _GetSettingsFromServer(orgId.Value);
            // Passes false, so server features replace local ones instead of merging, unlike
            // hub-driven updates that follow the internal-tools flag.
            _UpdateFromWebSettings(webSettings, false);
        }

        public IObservable<MachineDetails> GetObservableRequestMachineDetails()
        {
            // Rx Distinct remembers every id seen on this subscription, not only the last, so
            // switching back to an earlier organisation does not fetch again. Each new id fetches
            // details on the thread pool, then may open a daily prompt stream.
            return
                _identityProvider.GetObservableApprovedOrganisationId(true)
                    .Distinct()
                    .SelectMany(_ => Observable.FromAsync(_GetInitialMachineDetailsAndUpdateComputerName, _schedulerProvider.ThreadPool))
                    .SelectMany(_GetRequestFromUserMachineDetailsOncePerDay);
        }

        public async Task<WrappedResult<MachineDetails>> GetMachineDetails()
        {
            // The DTO result is mapped down to location and extension; a failure carries through
            // as a failed result.
            WrappedResult<Shared.DTO.MachineDetails> rawMachineDetails = await _GetMachineDetails();
            return _MapMachineDetails(rawMachineDetails);
        }

        public Task<Result> UpdateMachineDetails(MachineDetails machineDetails)
        {
            return _UpdateMachineDetails(machineDetails);
        }

        public IObservable<HubConnectionState> GetObservableHubState()
        {
            // The true argument is passed on to the hub client's connection-state stream.
            return _organisationClient.GetObservableConnectionState(true);
        }

        public IObservable<Unit> GetObservableForceLogout()
        {
            return _organisationWebChangeService.GetObservableDisconnect();
        }

        public void ChangeValviRelTeamMemberToolsEnabled(bool isEnabled)
        {
            // Only the in-memory settings change; nothing is persisted here.
            _mutableAppSettings.UpdateEnableInternalValviRelUserTools(isEnabled);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }

        private IDisposable _HandleSettingsChangesSubscription()
        {
            // Derives the team-member flag from each user emission and pushes it into settings,
            // which GetLocationTypes and _MapAppSettings read.
            IDisposable subscription =
                _identityProvider.GetObservableUser(true)
                    .Select(x => x.IsValvirelTeamMember())
                    .DistinctUntilChangedSafe()
                    .Subscribe(
                        isTm => _mutableAppSettings.UpdateLoggedInAsValviRelTeamMember(isTm));

            // Settings from hub pushes or reconnect fetches are applied. Local feature overrides
            // are kept only when internal tools are enabled, and that flag is read again for each
            // emission, not fixed at subscription time.
            IDisposable orgSubscription =
                _organisationWebChangeService
                    .CombinePushesAndReconnect<HubReconnectDataSettings, ChainSettings>(
                        OrganisationChangeType.Settings,
                        false,
                        _GetSettingsFromServer,
                        client => client.GetObservableHubReconnectDataSettings(),
                        x => x.Settings)
                    .Subscribe(x => _UpdateFromWebSettings(x, _readAppSettings.ValviRelInternalToolsEnabled));

            // Three features are mirrored to local persistence, each through its own subscription
            // that reacts to any settings change.
            IDisposable isOrgSelectorEnabledSubscription =
                _GetSettingsChangeObservable(
                    FeatureName.DesktopOrganisationSelector,
                    isEnabled => _localPersistence.SetIsOrgSelectorEnabled(isEnabled));

            IDisposable practiceGroupOrgSelectorEnabledSubscription =
                _GetSettingsChangeObservable(
                    FeatureName.DesktopInboxOrganisationSelector,
                    isEnabled => _localPersistence.SetIsPracticeGroupOrgSelectorEnabled(isEnabled));

            IDisposable practiceGroupsEnabledSubscription =
                _GetSettingsChangeObservable(
                    FeatureName.PracticeGroups,
                    isEnabled => _localPersistence.SetIsPracticeGroupsEnabled(isEnabled));

            // All five subscriptions are merged into the one disposable stored in _disposable, so
            // Dispose releases them together.
            return
                subscription
                    .Combine(
                        orgSubscription,
                        isOrgSelectorEnabledSubscription,
                        practiceGroupOrgSelectorEnabledSubscription,
                        practiceGroupsEnabledSubscription);
        }

        private IDisposable _GetSettingsChangeObservable(FeatureName feature, Action<bool> updateLocalPersistence)
        {
            // Passes false, the same flag GetObservableAppSettings names withInitialValue. Each
            // settings change is reduced to this feature's tri-state, emissions without a value
            // are dropped, and the result goes to the persistence callback.
            return
                _readAppSettings.GetObservableChanges(false)
                    .Select(_ => _readAppSettings.IsFeatureEnabledTriState(feature))
                    .WhereHasValue()
                    .DistinctUntilChangedSafe()
                    .Subscribe(updateLocalPersistence);
        }

        private async Task<WrappedResult<MachineDetails>> _GetInitialMachineDetailsAndUpdateComputerName()
        {
            // If the current details cannot be fetched, the failure is returned and no
            // computer-name update is tried.
            WrappedResult<Shared.DTO.MachineDetails> existingMachineDetailsResult = await _GetMachineDetails();
            if (!existingMachineDetailsResult.Success)
            {
                return existingMachineDetailsResult.MapFail<MachineDetails>();
            }
            
            Shared.DTO.MachineDetails existingMachineDetails = existingMachineDetailsResult.Result;
            string systemComputerName = _GetSystemComputerName();
            
            WrappedResult<MachineDetails> mappedMachineDetails = _MapMachineDetails(existingMachineDetailsResult);
            // An update is sent only when the stored computer name differs from the current system
            // name; _UpdateMachineDetails fills in the system name itself.
            if (existingMachineDetails.ComputerName == systemComputerName)
            {
                return mappedMachineDetails;
            }
            
            // Its result is not checked; the details read before the update are returned either
            // way, and location and extension are unchanged by it.
            await _UpdateMachineDetails(mappedMachineDetails.Result);
            return mappedMachineDetails;
        }
        
        private IObservable<MachineDetails> _GetRequestFromUserMachineDetailsOncePerDay(WrappedResult<MachineDetails> existing)
        {
            // If a location is already stored, no prompt stream is created and the caller sees
            // nothing for this organisation.
            if (existing.Success && !existing.Result.ComputerLocation.IsNullEmptyOrWhiteSpace())
            {
                return Observable.Empty<MachineDetails>();
            }
            
            // Waits until the 13:00–14:00 window, then a daily interval triggers a fresh fetch on
            // the thread pool. Failed fetches are skipped, and details are emitted only while the
            // location is still blank, so setting it stops further emissions.
            return Observable.Timer(_GetRequestMachineWaitSpan(), _schedulerProvider.ThreadPool)
                    .SelectMany(_ => Observable.Interval(TimeSpan.FromDays(1), _schedulerProvider.ThreadPool).ToObsUnit(true))
                    .SelectAsync(_ => _GetMachineDetails(), _schedulerProvider.ThreadPool)
                    .Where(x => x.Success)
                    .Select(x => _MapMachineDetails(x).Result)
                    .Where(x => x.ComputerLocation.IsNullEmptyOrWhiteSpace());
        }

        private async Task<Result> _UpdateMachineDetails(MachineDetails machineDetails)
        {
            // With no organisation id no request is made and a failed Result is returned.
            int? orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                return Result.Fail("Please connect to Principal System to sign in with your Organisation");
            }
            
            // Only location and extension come from the caller; organisation id, machine
            // identifier and computer name are always filled from the current context and system.
            WrappedResult<HttpResponseMessage> updateMachineResult =
                await _apiClient.UpdateMachineDetails(
                    new Shared.DTO.MachineDetails
                    {
                        OrganisationId = orgId,
                        MachineIdentifier = _GetMachineIdentifier(),
                        ComputerName = _GetSystemComputerName(),
                        ComputerLocation = machineDetails.ComputerLocation,
                        TelephoneExtension = machineDetails.TelephoneExtension
                    });
            
            // On success the HTTP result is returned as the Result; on failure the response detail
            // is replaced by a fixed message.
            return updateMachineResult.Success ? updateMachineResult : Result.Fail("Could not update Machine Details");
        }
        
        private async Task<WrappedResult<Shared.DTO.MachineDetails>> _GetMachineDetails()
        {
            // A missing organisation id returns a failure before any network call.
            int? orgId = _GetValvirelOrgId();
            if (orgId == null)
            {
                return
                    WrappedResult.Fail<Shared.DTO.MachineDetails>(
                        "Please connect to ALTATEC to sign in with your Organisation");
            }

            WrappedHttpResult<Shared.DTO.MachineDetails> machineDetailsWithResponse =
                await ApiClientResponseHandler.GetMachineDetailsWithResponse(
                    _apiClient,
                    orgId.Value,
                    _GetMachineIdentifier());

            // Any failed response, whatever its status, becomes the same fixed failure message.
            if (!machineDetailsWithResponse.Success)
            {
                return
                    WrappedResult.Fail<Shared.DTO.MachineDetails>(
                        "Could not connect to our server to get your current Machine Details");
            }

            return machineDetailsWithResponse;
        }

        private static WrappedResult<MachineDetails> _MapMachineDetails(WrappedResult<Shared.DTO.MachineDetails> rawMachineDetails)
        {
            // Only location and extension are kept in the service-layer entity; the computer name
            // and ids in the DTO are dropped.
            return rawMachineDetails.Map(x
                => new MachineDetails(
                    x.ComputerLocation,
                    x.TelephoneExtension));
        }
        
        private string _GetMachineIdentifier()
        {
            return _applicationContextProvider.GetContext().MachineId;
        }

        private string _GetSystemComputerName()
        {
            // A failure to read the machine name is handled inside PerformSafe with the given
            // message instead of leaving this method as an exception.
            return PerformSafe.Perform(
                () => _systemCalls.MachineName,
                "Could not retreive machine name");
        }

        private Task<ChainSettings> _GetSettingsFromServer(int valviRelOrgId)
        {
            // Any exception during the request or body parsing gives null through failValue, so
            // callers must expect null settings.
            return PerformSafe.PerformTask(
                async () =>
                {
                    // The HTTP result is passed to _GetSettingsFromWebResult, which picks between
                    // a parsed body, an empty settings object and null.
                    WrappedResult<HttpResponseMessage> webSettingsResult = await _apiClient.GetSettings(valviRelOrgId);
                    return await _GetSettingsFromWebResult(webSettingsResult);
                },
                failValue: null,
                "Error getting settings from web server");
        }

        private void _UpdateFromWebSettings(ChainSettings webSettings, bool canLocallyOverrideFeatures)
        {
            PerformSafe.Action(() =>
            {
                // Features are mapped and stored first; the message length limit follows only when
                // the server sends one, so a null limit keeps the current value.
                ImmutableArray<Classes.Feature> features = _MapServerToDomainFeatures(webSettings.Features, canLocallyOverrideFeatures);
                // Unlike _UpdateFeatures, this path writes features only to the in-memory
                // settings, not to local persistence.
                _mutableAppSettings.UpdateFeatures(features);
                if (webSettings.TextMessageLengthLimit is { } messageLengthLimit)
                    _mutableAppSettings.UpdatePatientAdviceMessageLength(messageLengthLimit);
            }, "Error Updating settings");
        }

        private int? _GetValvirelOrgId()
        {
            // A null ValviRelId is the signal every method here uses for not yet signed in to an
            // organisation.
            return _identityProvider.GetOrganisation().ValviRelId;
        }

        private async Task<ChainSettings> _GetSettingsFromWebResult(WrappedResult<HttpResponseMessage> webSettingsResult)
        {
            if (webSettingsResult.Success)
            {
                // On success the body is read as ChainSettings with GetBodySafe.
                return await webSettingsResult.Result.GetBodySafe<ChainSettings>();
            }
            
            // A Forbidden response becomes settings with no features, so applying it without local
            // override clears all features. Any other failure returns null.
            if (webSettingsResult.Result?.StatusCode == HttpStatusCode.Forbidden)
            {
                return 
                    new ChainSettings
                    {
                        Features = ImmutableArray<Shared.DTO.Feature>.Empty,
                        TextMessageLengthLimit = null,
                        PatientAdviceSignOff = null
                    };
            }
            
            return null;
        }

        private ImmutableArray<Classes.Feature> _MapServerToDomainFeatures(
            ImmutableArray<Shared.DTO.Feature> webFeatures,
            bool canLocallyOverrideFeatures)
        {
            // Null entries are dropped, each name and flag becomes a domain feature, and
            // DistinctFeatureSetSafe reduces the set.
            ImmutableArray<Classes.Feature> webDomainFeatures =
                webFeatures
                    .WhereNotNull()
                    .Select(x => Features.LoadFromName(x.Name, x.IsEnabled))
                    .DistinctFeatureSetSafe();

            if (!canLocallyOverrideFeatures)
            {
                return webDomainFeatures;
            }

            // Local features come first, then server ones; which entry DistinctFeatureSetSafe
            // keeps for a shared name decides whether local or server values win.
            return _readAppSettings.Features.Concat(webDomainFeatures).DistinctFeatureSetSafe();
        }

        private ImmutableArray<Classes.Feature> _GetUpdatedFeatures(FeatureName featureName, bool isEnabled)
        {
            // The service-layer FeatureName is converted to the shared constants enum so it can be
            // matched against stored features.
            var updatedDomain = new Classes.Feature(featureName.CastEnumDirect<Constants.FeatureName>(), isEnabled);
            
            ImmutableArray<Classes.Feature> existingDomainFeatures = _readAppSettings.Features;
            // Features are matched by name only; at most one existing entry is replaced.
            Classes.Feature existingDomainFeature = existingDomainFeatures.FirstOrDefault(x => x.FeatureName == updatedDomain.FeatureName);
            if (existingDomainFeature == null)
            {
                // Both branches return a new immutable array; the stored features change only when
                // _UpdateFeatures applies the result.
                return existingDomainFeatures.Add(updatedDomain);
            }
            else
            {
                // The entry found above came from this same array, so Replace finds it and swaps
                // in the new flag.
                return existingDomainFeatures.Replace(existingDomainFeature, updatedDomain);
            }
        }

        private AppSettings _MapAppSettings()
        {
            IReadAppSettings readAppSettings = _readAppSettings;
            // Only enabled features are listed by name; disabled ones and features absent from
            // settings look the same to callers.
            ImmutableArray<FeatureName> featureNames =
                readAppSettings.Features
                               .Where(x => x.IsEnabled)
                               .ToImmutableArray(x => x.FeatureName.CastEnumDirect<FeatureName>());
            
            // Domain enums are converted to service-layer enums with CastEnumDirect, the reverse
            // of the update methods.
            LocationType locationType = readAppSettings.LocationType.CastEnumDirect<LocationType>();
            VisionRegion visionRegion = readAppSettings.VisionRegion.CastEnumDirect<VisionRegion>();
            
            // Every value is read from the same IReadAppSettings reference captured above, so the
            // snapshot reflects state at the time of this call.
            return new AppSettings(
                readAppSettings.OrganisationAltatecCDB,
                locationType,
                visionRegion,
                readAppSettings.IsValviRelTeamMember,
                readAppSettings.ValviRelInternalToolsEnabled,
                readAppSettings.CanChangeInternalToolsEnabled,
                readAppSettings.IsValidationMode,
                readAppSettings.UseMockPrincipalSystem,
                readAppSettings.MockPrincipalSystem.CastEnumDirect<PrincipalSystemType>(),
                featureNames,
                readAppSettings.IsOrgSelectorEnabled,
                readAppSettings.ArtificialRequestDelay,
                readAppSettings.ArtificialSchedulerDelay,
                readAppSettings.ArtificialSignalRPushDelay,
                readAppSettings.FeaturesHaveChangedInAppLifetime,
                readAppSettings.MaxPathwayMessageCount,
                readAppSettings.IsPracticeGroupsEnabled,
                readAppSettings.IsPracticeGroupOrgSelectorEnabled,
                readAppSettings.UnifiedInboxUrl,
                readAppSettings.ValvirelPrNumber,
                readAppSettings.PromptUserToJoinWorkspace,
                readAppSettings.TandemLocalTestingMode,
                readAppSettings.UseLeastStableWebView2Version);
        }

        private void _UpdateFeatures(ImmutableArray<Classes.Feature> features)
        {
            // Written locally first and then in memory; the whole array replaces the stored
            // features.
            _localPersistence.SetFeatures(features);
            _mutableAppSettings.UpdateFeatures(features);
        }
        
        private TimeSpan _GetRequestMachineWaitSpan()
        {
            // Prompts aim for the window from 13:00 to 14:00 local time.
            var minConstraint = TimeSpan.FromHours(13);
            var maxConstraint = TimeSpan.FromHours(14);
            
            // Worked examples: at 09:30 the wait is 3h30m plus RandomDouble() hours; at 16:00 it
            // is 13h + 24h − 16h = 21h plus RandomDouble() hours; at 13:30 it is zero.
            TimeSpan currentTime = _systemCalls.DateTimeNow.TimeOfDay;
            if (currentTime <= minConstraint)
            {
                TimeSpan remainderTillConstraintStart = minConstraint - currentTime;
                return remainderTillConstraintStart.Add(TimeSpan.FromHours(_systemCalls.RandomDouble()));
            }
            else if (currentTime >= maxConstraint)
            {
                return (minConstraint + TimeSpan.FromDays(1) - currentTime).Add(TimeSpan.FromHours(_systemCalls.RandomDouble()));
            }

            // Inside the window the timer fires at once.
            return TimeSpan.Zero;
        }
        
        private static OrganisationUsersApproval MapNullableArrayToOrganisationUsersApproval(
            ImmutableArrayRef<OrganisationUserStatus> users)
        {
            // Only users with Unapproved status are listed. A non-null empty array gives WithUsers
            // with no names, which is not the same as NotAdmin.
            return users == null ? OrganisationUsersApproval.NotAdmin : OrganisationUsersApproval.WithUsers(MapToUnapprovedUserNames(users.Array));

            // Keeps only users whose status is Unapproved and returns their full names in the
            // order they arrived.
            ImmutableArray<string> MapToUnapprovedUserNames(ImmutableArray<OrganisationUserStatus> users)
            {
                return users
                    .Where(x => x.Status == OrganisationUserApprovalStatus.Unapproved)
                    .ToImmutableArray(u => u.User.FullName);
            }
        }
    }
}
