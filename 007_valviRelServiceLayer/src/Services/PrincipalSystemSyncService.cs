/*
 * Keeps the signed-in user's identity, the organisation reported by the clinical system and the
 * server's organisation record in step, and publishes the results as observables. BeginSync builds
 * three subscription chains once. The first pushes organisation details to the server, with
 * retries, whenever authorisation, clinical-system readiness, the validated region or a 12-hour
 * tick changes, and then updates the identity provider. The second mirrors user and organisation
 * ids into local persistence. The third builds a LoggedInUserContext and compares it with the
 * persisted ids to detect principal-system user changes. Manual organisation selection registers a
 * server-backed organisation with the clinical system and waits for its initialisation.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Helpers;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;
using VisionRegion = valviRel.Domain.VisionRegion;
using PrincipalSystemConnectionType = valviRel.Domain.PrincipalSystemConnectionType;
using Feature = valviRel.Shared.Classes.Feature;

namespace valviRel.ServiceLayer.Services
{
    public class PrincipalSystemSyncService : IPrincipalSystemSyncService
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IMutableIdentityProvider _identityProvider;
        private readonly IClinicalSystemProvider _clinicalSystemProvider;
        private readonly IMutableAppSettings _mutableAppSettings;
        private readonly ILocalPersistence _localPersistence;
        private readonly IApiClient _apiClient;
        private readonly ISystemCalls _systemCalls;
        private readonly ISmartcardService _smartcardService;
        /// <summary>
        /// Holds the combined disposable of all subscription chains. Because it is a Lazy, the
        /// chains are created on the first BeginSync only, so later calls add no duplicate
        /// subscriptions.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyInitialise;

        /// <summary>
        /// Starts as null. Observers see only non-null values, so nothing is published until a sync
        /// builds an organisation identity.
        /// </summary>
        private readonly LatestValueObservable<ConnectedOrganisation> _subjectOrganisationConnection = LatestValueObservable.Create((ConnectedOrganisation)null);
        private readonly DisposeSafeSubject<ValviRelOrganisation> _subjectManualConnectionChanges = DisposeSafe.CreateSubject<ValviRelOrganisation>();
        /// <summary>
        /// The flag is true only when the same valviRel user is seen with a different principal
        /// system id. Every other update stores false.
        /// </summary>
        private readonly LatestValueObservable<(bool UserWithChainChanged, LoggedInUserContext Context)> _subjectLoggedInContext = LatestValueObservable.Create<(bool UserWithChainChanged, LoggedInUserContext Context)>((false, null));

        public PrincipalSystemSyncService(
            ISchedulerProvider schedulerProvider,
            IMutableIdentityProvider identityProvider,
            IClinicalSystemProvider clinicalSystemProvider,
            IMutableAppSettings mutableAppSettings,
            ILocalPersistence localPersistence,
            IApiClient apiClient,
            ISystemCalls systemCalls,
            ISmartcardService smartcardService)
        {
            _schedulerProvider = schedulerProvider;
            _identityProvider = identityProvider;
            _clinicalSystemProvider = clinicalSystemProvider;
            _mutableAppSettings = mutableAppSettings;
            _localPersistence = localPersistence;
            _apiClient = apiClient;
            _systemCalls = systemCalls;
            _smartcardService = smartcardService;

            // Creation is deferred, so constructing the service starts no subscriptions.
            _lazyInitialise = LazyHelper.Create(_CreateSubscriptions);
        }

        public void Dispose()
        {
            // Disposes only when BeginSync has run, so disposing does not create the chains just
            // to tear them down.
            LazyHelper.IfCreatedDo(_lazyInitialise, x => x.Dispose());

            // The subjects are disposed after the subscriptions, so no chain pushes into a subject
            // that is already disposed.
            _subjectOrganisationConnection.Dispose();
            _subjectLoggedInContext.Dispose();
            _subjectManualConnectionChanges.Dispose();
        }

        public void BeginSync() => LazyHelper.Evaluate(_lazyInitialise);

        /// <summary>
        /// Skips the null seed and any update that equals the previous one property by property.
        /// </summary>
        public IObservable<ConnectedOrganisation> GetObservableOrganisationConnection() =>
            _subjectOrganisationConnection
                .GetObservable()
                .WhereNotNull()
                .DistinctUntilChangedByDeepPropertyWiseComparison();

        /// <summary>
        /// Emits only the entries flagged as a principal-system change for the same valviRel user.
        /// Reset entries pushed with false are filtered out.
        /// </summary>
        public IObservable<LoggedInUserContext> GetObservableUserPrincipalChangedWithoutLogout() =>
            _subjectLoggedInContext
                .GetObservable()
                .Where(x => x.UserWithChainChanged)
                .Select(x => x.Context)
                .DistinctUntilChangedByDeepPropertyWiseComparison();

        /// <summary>
        /// Unlike the observable above, this passes entries with either flag value. Repeats are
        /// suppressed on the tuple of flag, ids and names, so the same context first pushed with
        /// true and then with false emits twice.
        /// </summary>
        public IObservable<(bool IsLoggingOut, LoggedInUserContext NewUserContext)> GetObservablePrincipalUserChangedWithoutValvirelLogout()
            => _subjectLoggedInContext
                .GetObservable()
                .DistinctUntilChangedStruct(
                    (UserChanged) => (UserChanged.UserWithChainChanged, UserChanged.Context?.ValviRelId, UserChanged.Context?.ValviRelUser,
                            UserChanged.Context?.PrincipalSystemId, UserChanged.Context?.PrincipalSystemUser)
                );

        /// <summary>
        /// A null context falls back to the latest published one. Persisting it and republishing it
        /// with the flag false acknowledges the change. isLoggingOut only affects the log entry.
        /// </summary>
        public void MarkUserObservedLoginChange(LoggedInUserContext context, bool isLoggingOut)
        {
            if (context == null)
            {
                context = _subjectLoggedInContext.LatestValue.Context;
            }

            _OnValvirelUserContextChanged(context);

            Log.Information("User Responded to Login Change Warning. UserIsLoggingOut: {bool}. PrincipalSystemId: {systemid}. PrincipalSystemUser: {userid}",
                isLoggingOut.ToString(), context.PrincipalSystemId, context.PrincipalSystemUser);
        }

        public IObservable<ValviRelOrganisation> GetObservableManualOrgChanges() => _subjectManualConnectionChanges.SafeObservable();

        /// <summary>
        /// Order matters: the selection is stored and announced first, then wrappers and features
        /// are built. The initialisation-success wait is subscribed before registration, so a
        /// success raised during registration is not missed.
        /// </summary>
        public async Task ManuallyConnectToOrganisationAsync(ValviRelOrganisation organisation, TimeSpan timeout)
        {
            _identityProvider.SetManuallySelectedOrganisation(organisation);
            _subjectManualConnectionChanges.SafeOnNext(organisation);

            var user = _identityProvider.GetUser();

            // An organisation with an Altatec CDB gets the variant that exposes it through
            // IAltatecSystemOrganisation. The cast gives both branches of the conditional a common
            // type.
            var prinSysOrg = organisation.AltatecCDB is { } cdb ? new ServerAltatecOrg(organisation, cdb) : (IPrincipalSystemOrganisation)new ServerOrg(organisation);
            var prinSysUser = new ServerUser(user);

            // A failed settings request yields null, which becomes an empty feature set, so
            // registration still proceeds.
            var features = await _TryLoadFeatures(organisation) ?? ImmutableArray<Feature>.Empty;
            // Measures the time from just before registration until the wait for initialisation
            // success completes.
            var elapsedTracker = new Stopwatch();
            elapsedTracker.Start();
            var waitTask = _clinicalSystemProvider.ObserveExistingInitialiseSuccess(false).TakeFirstWithTimeout(timeout, _schedulerProvider.ThreadPool);

            // Registration runs through TaskRun, off the calling thread, and is awaited before the
            // wait task.
            await _systemCalls.TaskRun(() => _clinicalSystemProvider.RegisterUserSelectedOrganisation(prinSysOrg, prinSysUser, features, true));
            await waitTask;
            elapsedTracker.Stop();
            var previousOrganisationId = _identityProvider.GetOrganisation().ValviRelId;
            Log.Information("PrincipalSystemSyncService: Manually connecting to an Organisation: From organisation Id {fromOrganisationId} to {toOrganisationId} took {elapsedMilliseconds} ms", previousOrganisationId, organisation.Id, elapsedTracker.ElapsedMilliseconds);
        }

        /// <summary>
        /// Joins the three chains into one disposable, so Dispose tears them all down together.
        /// </summary>
        private IDisposable _CreateSubscriptions()
        {
            return _SyncPrincipalSystemUserAndOrganisation().Combine(
                _SyncUserAndOrgWithRegistry(),
                _SyncAndNotifyUserLoginDetails());
        }

        private IDisposable _SyncPrincipalSystemUserAndOrganisation()
        {
            var isAuthorised = _identityProvider.GetObservableAuthStatus();
            var validatedVisionRegion = _mutableAppSettings.GetObservableValidatedVisionRegion(true);
            // The clinical system counts as ready at CompletedSuccess or BeginPatientPoll.
            // DistinctUntilChanged means that moving between those two stages does not re-read the
            // organisation and user. Those reads block on .Result. When not ready, null is emitted
            // and later filtered, so syncing pauses until readiness returns.
            var principalSysOrgAndUser = _clinicalSystemProvider.ObserveExistingInitialise(true)
                .Select(s => s is Domain.InitialisationStage.CompletedSuccess or Domain.InitialisationStage.BeginPatientPoll)
                .DistinctUntilChanged()
                .Select(ready => ready ? new { org = _clinicalSystemProvider.GetOrganisation().Result, user = _clinicalSystemProvider.GetUser().Result } : null);

            // StartWith(0) gives CombineLatest an immediate tick instead of a first wait of 12
            // hours. Each later tick re-runs the sync with the latest values of the other sources.
            var intervalTick = Observable.Interval(TimeSpan.FromHours(12), _schedulerProvider.ThreadPool).StartWith(0);

            // CombineLatest emits only after all four sources have produced a value. A sync then
            // runs only for an authorised identity while the clinical system is ready.
            return isAuthorised.CombineLatest(principalSysOrgAndUser, intervalTick, validatedVisionRegion, (auth, prinSys, _, region) => (auth, prinSys, region))
                .Where(x => x.auth == AuthorisedStatus.AuthorisedIdentity && x.prinSys != null)
                .SubscribeAsync(_schedulerProvider.ThreadPool, x => _PerformResilientSyncUpdateOrganisation(x.prinSys.org, x.prinSys.user, x.region));
        }

        private IDisposable _SyncUserAndOrgWithRegistry()
        {
            // Persists the user id only when it is non-empty and differs by reference from the
            // last one written.
            var disposableUser = _identityProvider.GetObservableUser()
                .Select(x => x.Id)
                .Where(x => x.IsNullOrEmpty() is false)
                .DistinctUntilChangedReference()
                .Subscribe(userId => _localPersistence.SetValviRelUserId(userId));
            // Persists only organisations with a ValviRelId, and only when that id changes. A new
            // national code under the same id is not written again.
            var disposableOrg = _identityProvider.GetObservableOrganisation()
                .Where(x => x.ValviRelId.HasValue)
                .DistinctUntilChangedStruct(x => x.ValviRelId)
                .Subscribe(org => _localPersistence.SetValviRelOrgDetails(org.ValviRelId, org.NationalCode));

            return disposableUser.Combine(
                disposableOrg);
        }

        private IDisposable _SyncAndNotifyUserLoginDetails()
        {
            // Nothing flows until clinical initialisation has succeeded at least once. After that,
            // each user-state update reads the principal system user synchronously on the thread
            // pool.
            return _identityProvider.GetObservableUserState()
                .CombineLatest(_clinicalSystemProvider.ObserveExistingInitialiseSuccess(), (aus, _) => aus)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Select(aus =>
                {
                    var userIdentity = aus.UserIdentity;
                    var valviRelUserId = userIdentity?.Id;
                    // With no valviRel user id or no principal system user there is no context,
                    // and the null is dropped by WhereNotNull below.
                    if (valviRelUserId is null)
                    {
                        return null;
                    }

                    var principalSystemUser = _clinicalSystemProvider.GetUser().Result;
                    if (principalSystemUser is null)
                    {
                        return null;
                    }
                    return new LoggedInUserContext(valviRelUserId, userIdentity.FullName, principalSystemUser.UniqueId, principalSystemUser.DisplayName);
                })
                .WhereNotNull()
                .DistinctUntilChangedByDeepPropertyWiseComparison()
                .Subscribe(context =>
                {
                    // These are the ids persisted by the previous call to
                    // _OnValvirelUserContextChanged. In this branch they are left unchanged, so a
                    // principal change stays flagged on later identical contexts until it is
                    // acknowledged.
                    var (previousValvirelId, previousPrincipalSystemId) = _localPersistence.LoadUserLoginDetails();
                    // A different valviRel user resets the context with the changed flag false and
                    // persists the new ids; only the same valviRel user with a different principal
                    // system id counts as a change without logout.
                    if (previousValvirelId != context.ValviRelId)
                    {
                        _OnValvirelUserContextChanged(context);
                        Log.Information("valviRel login changed. Principal system id: {systemid}. Principal system user: {userid}",
                            context.PrincipalSystemId, context.PrincipalSystemUser);
                    }
                    else
                    {
                        var principalUserChanged = previousPrincipalSystemId != context.PrincipalSystemId;
                        _subjectLoggedInContext.Update((principalUserChanged, context));
                        if (principalUserChanged)
                        {
                            Log.Information("Principal System Connected. PrincipalSystemUserChanged: PrincipalSystemId: {systemid}. PrincipalSystemUser: {userid}",
                                context.PrincipalSystemId, context.PrincipalSystemUser);
                        }
                    }

                    // Smart card info is logged for every distinct context, on either branch.
                    _smartcardService.LogSmartCardInfo();
                });
        }

        /// <summary>
        /// A null context is published as (false, null) without touching persistence. The
        /// observable that filters on null-safe ids will still emit it.
        /// </summary>
        private void _OnValvirelUserContextChanged(LoggedInUserContext context)
        {
            if (context != null)
            {
                _localPersistence.UpdateUserLoginDetails(context.ValviRelId, context.PrincipalSystemId);
            }

            _subjectLoggedInContext.Update((false, context));
        }

        private async Task _PerformResilientSyncUpdateOrganisation(IPrincipalSystemOrganisation prinSysOrg, IPrincipalSystemUser prinSysUser, VisionRegion validatedVisionRegion)
        {
            // The registry snapshot is taken once, before any retry. Every attempt falls back to
            // the same stored values.
            var onFailureRegistrySnap = _localPersistence.LoadOrganisationDetails();
            var loop = 0;
            // Retries without limit until a sync completes. A return from a guard clause inside
            // the sync also counts as completion.
            while (true)
            {
                try
                {
                    await _SyncUpdateOrganisationDefinition(prinSysOrg, prinSysUser, validatedVisionRegion, onFailureRegistrySnap);
                    if (loop > 0)
                    {
                        Log.Information("Retry succeeded for Syncing Organisation after {loop} loops", loop);
                    }

                    break;
                }
                catch (Exception exception)
                {
                    // Clears the organisation definition on every failure, so the app is not left
                    // holding a stale organisation while retries continue.
                    _identityProvider.UpdateOrganisationDefinition(null);
                    // ++loop yields the new count, which is then multiplied by itself, giving
                    // delays of 1, 4, 9 … 49 seconds. From the eighth failure on (64) the Min call
                    // holds it at 60.
                    var delay = (++loop * loop).Min(60);
                    Log.Error(exception,
                        "Failed to sync Organisation from Clinical System. Retrying with delay: {delay}(s)",
                        delay);
                    await _systemCalls.TaskDelay(TimeSpan.FromSeconds(delay));
                }
            }
        }

        private async Task _SyncUpdateOrganisationDefinition(IPrincipalSystemOrganisation prinSysOrg, IPrincipalSystemUser prinSysUser, VisionRegion validatedVisionRegion, RegistryOrganisationDetails prevOrgRegistryValues)
        {
            if (prinSysOrg == null)
            {
                return;
            }

            // A blank national code ends the sync quietly. No retry follows, and the identity
            // provider is left as it was.
            if (prinSysOrg.NationalCode.IsNullEmptyOrWhiteSpace())
            {
                Log.Information("PrincipalSystemSyncService: Empty NationalCode - cannot sync with Server");
                return;
            }

            if (prinSysUser is not null)
            {
                _identityProvider.UpdateUserPrincipalSystemName(prinSysUser.DisplayName);
            }

            var altatecCdb = (prinSysOrg as IAltatecSystemOrganisation)?.CDB;
            // The CDB is stored in settings and persistence only for an Altatec organisation with
            // a local system connection.
            if (prinSysOrg.HasLocalSystemConnection && altatecCdb.HasValue)
            {
                _mutableAppSettings.UpdateOrganisationAltatecCDB(altatecCdb);
                _localPersistence.SetAltatecOrganisationCdb(altatecCdb.Value);
            }

            var previousOrganisationId = _identityProvider.GetManuallySelectedOrganisation()?.Id;
            // With a local connection the full organisation details are pushed. Otherwise the
            // server is only queried by national code. In both cases the manually selected
            // organisation id is sent, and a null wrapper leaves orgResult null.
            var orgResult = (await (prinSysOrg.HasLocalSystemConnection ? _SendServerOrganisationDetailsUpdate(prinSysOrg, altatecCdb, validatedVisionRegion, previousOrganisationId) : _apiClient.GetOrganisationByNationalCodeV2WithResponse(prinSysOrg.NationalCode, previousOrganisationId)))?.Result;

            _EmitErrorWhenNationalCodeMismatches(prinSysOrg, orgResult);
            // When the server gives no result, the identity is rebuilt from the registry. That
            // path throws when the registry does not match, which sends control back to the retry
            // loop.
            var orgIdentity = orgResult != null
                ? _CreateOrganisationIdentityFromServerSuccess(orgResult.Workspace)
                : _CreateOrganisationIdentityServerFailed(prinSysOrg, altatecCdb, prevOrgRegistryValues);

            // Without a server result the join prompt is turned off.
            var userJoined = orgResult?.PromptUserToJoinWorkspace ?? false;
            _mutableAppSettings.UpdatePromptUserToJoinWorkspace(userJoined);

            _identityProvider.UpdateOrganisationDefinition(orgIdentity);
            // The manual selection is cleared after every sync that reaches this point, whether
            // the server answered or not.
            _identityProvider.ClearManuallySelectedOrganisation();
            if (orgIdentity != null)
            {
                // Published only when an identity exists. A server result whose Workspace is null
                // stores null in the identity provider and publishes nothing.
                _subjectOrganisationConnection.Update(new ConnectedOrganisation(orgIdentity.Name, orgIdentity.NationalCode, prinSysUser?.DisplayName, prinSysOrg.HasLocalSystemConnection));
            }

            if (orgResult != null)
            {
                await _ServerSendUserInOrgDefinition(orgResult.Workspace, prinSysUser);
            }
        }

        /// <summary>
        /// Only logs the mismatch. The sync goes on using the server's values.
        /// </summary>
        private static void _EmitErrorWhenNationalCodeMismatches(IPrincipalSystemOrganisation prinSysOrg, ValviRelOrganisationWrapper serverOrg)
        {
            if (serverOrg?.Workspace != null &&
                serverOrg.Workspace.NationalCode != prinSysOrg.NationalCode)
            {
                var submittedNationalCode = prinSysOrg.NationalCode;
                var returnedNationalCode = serverOrg.Workspace.NationalCode;
                Log.Error("The national code sent by the Workspace {submittedNationalCode} does not match the national code received from the server {returnedNationalCode}",
                    submittedNationalCode, returnedNationalCode);
            }
        }

        private static OrganisationIdentity _CreateOrganisationIdentityFromServerSuccess(ValviRelOrganisation valviRelOrg)
        {
            if (valviRelOrg == null)
            {
                return null;
            }

            var addressString = _ToDisplayAddress(valviRelOrg.AddressOne, valviRelOrg.AddressTwo, valviRelOrg.Town, valviRelOrg.PostCode);

            return new OrganisationIdentity(
                valviRelOrg.Id,
                valviRelOrg.NationalCode,
                valviRelOrg.Name,
                valviRelOrg.PhoneNumber,
                addressString,
                valviRelOrg.AltatecCDB);
        }

        /// <summary>
        /// Builds the identity from the clinical system's details plus the organisation id stored
        /// in the registry. It throws when no id is stored or the stored national code differs from
        /// the clinical system's.
        /// </summary>
        private static OrganisationIdentity _CreateOrganisationIdentityServerFailed(IPrincipalSystemOrganisation prinSysOrg, int? altatecCdb, RegistryOrganisationDetails prevOrgRegistryValues)
        {
            var id = prevOrgRegistryValues.OrganisationId;

            // Nothing we can do, need to reconnect to the server when it is operational
            if (id == null || prevOrgRegistryValues.NationalCode != prinSysOrg.NationalCode)
            {
                throw new ApplicationException("Server Organisation sync failed: Registry values do not align");
            }

            var address = prinSysOrg.Address;
            var addressString = _ToDisplayAddress(address.AddressOne, address.AddressTwo, address.Town, address.PostCode);

            var workspaceOrganisationIdentity = new OrganisationIdentity(
                id.Value,
                prinSysOrg.NationalCode,
                prinSysOrg.Name,
                prinSysOrg.PhoneNumber,
                addressString,
                altatecCdb);

            return workspaceOrganisationIdentity;
        }

        /// <summary>
        /// Drops null, empty and whitespace parts before joining with commas. Four parts with the
        /// second and third blank give a two-part address.
        /// </summary>
        private static string _ToDisplayAddress(params string[] items)
            => items.WhereNot(x => x.IsNullEmptyOrWhiteSpace()).ToCommaSeperated();

        private async Task _ServerSendUserInOrgDefinition(ValviRelOrganisation valviRelOrg, IPrincipalSystemUser prinSysUser)
        {
            // Nothing is sent without a server organisation id or a principal system user.
            if (valviRelOrg?.Id is null || prinSysUser is null)
            {
                return;
            }

            // Each Altatec-specific field is filled only when the connection type matches. For
            // other types those fields are sent as null.
            var altatecPartnerApiUser = prinSysUser.ConnectionType == PrincipalSystemConnectionType.AltatecPartnerApi ? prinSysUser as IAltatecPartnerApiUser : null;
            var altatecGPSoCSystemUser = prinSysUser.ConnectionType == PrincipalSystemConnectionType.AltatecGPSoC ? prinSysUser as IAltatecGPSoCSystemUser : null;

            await _apiClient.SendUser(new UserData
            {
                ValviRelOrgId = valviRelOrg.Id,
                WindowsUserName = _systemCalls.CurrentWindowsUserNameSafe(),
                MachineIdentifier = _systemCalls.GetMachineIdentifierSafe(),
                ConnectionType = prinSysUser.ConnectionType.MapConnectionType(),
                PrincipalSystemUserName = prinSysUser.DisplayName,
                Role = prinSysUser.Role?.Role ?? "",
                AltatecPartnerApiSecurityName = altatecPartnerApiUser?.SecurityName,
                HasActiveGpSoCPipeConnection = altatecGPSoCSystemUser?.HasLocalPipeConnection,
                AltatecGPSoCLogonName = altatecGPSoCSystemUser?.AltatecLogonName,
                AltatecGPSoCDisplayName = altatecGPSoCSystemUser?.AltatecDisplayName
            });
        }

        /// <summary>
        /// Returns the request task unawaited. The caller awaits it and reads its Result.
        /// </summary>
        private Task<WrappedHttpResult<ValviRelOrganisationWrapper>> _SendServerOrganisationDetailsUpdate(IPrincipalSystemOrganisation organisation, int? altatecCdb, VisionRegion validatedVisionRegion, int? organisationId)
        {
            var address = organisation.Address;
            var visionRegionText = validatedVisionRegion.ToStringForApi();

            return _apiClient.SendOrganisationV2WithResponse(new UpdateOrganisationRequest
            {
                SystemType = organisation.PrincipalSystemType().ToDto(),
                Name = organisation.Name,
                NationalCode = organisation.NationalCode,
                AddressOne = address.AddressOne,
                AddressTwo = address.AddressTwo,
                Town = address.Town,
                County = address.County,
                PostCode = address.PostCode,
                PhoneNumber = organisation.PhoneNumber,
                AltatecCDB = altatecCdb,
                VisionRegion = visionRegionText,
                Id = organisationId
            });
        }

        /// <summary>
        /// Adapts the app's signed-in user to IPrincipalSystemUser for manual registration. Id and
        /// Role are never set, so Role is null and SendUser sends an empty role.
        /// </summary>
        private class ServerUser : IPrincipalSystemUser
        {
            private readonly UserIdentity _user;
            public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.Server;
            public ServerUser(UserIdentity user)
            {
                _user = user;
            }

            public int? Id { get; }
            public string DisplayName => _user.GetPreferredName();
            public string UniqueId => _user.Id;
            public UserRole Role { get; }
        }
        /// <summary>
        /// Adapts a server organisation record. HasLocalSystemConnection is never set, so it is
        /// false, and the user list is empty.
        /// </summary>
        private class ServerOrg : IPrincipalSystemOrganisation
        {
            public PrincipalSystemConnectionType ConnectionType { get; } = PrincipalSystemConnectionType.Server;
            public ImmutableArray<IPrincipalSystemUser> Users { get; } = ImmutableArray<IPrincipalSystemUser>.Empty;
            public ServerOrg(ValviRelOrganisation organisation)
            {
                Name = organisation.Name;
                NationalCode = organisation.NationalCode;
                PhoneNumber = organisation.PhoneNumber;
                Address = new Address(
                    organisation.AddressOne,
                    organisation.AddressTwo,
                    organisation.Town,
                    organisation.County,
                    organisation.PostCode);
            }
            public string Name { get; }
            public string NationalCode { get; }
            public string PhoneNumber { get; }
            public Address Address { get; }
            public bool HasLocalSystemConnection { get; }
        }
        /// <summary>
        /// Adds the CDB, so consumers that check for IAltatecSystemOrganisation can read it.
        /// </summary>
        private class ServerAltatecOrg : ServerOrg, IAltatecSystemOrganisation
        {
            public ServerAltatecOrg(ValviRelOrganisation organisation, int cdb) : base(organisation)
            {
                this.CDB = cdb;
            }

            public int CDB { get; }
        }

        /// <summary>
        /// Returns null when the settings request fails or the body holds no settings. Null feature
        /// entries are dropped, and the remaining names go through DistinctFeatureSetSafe.
        /// </summary>
        async Task<ImmutableArray<Feature>?> _TryLoadFeatures(ValviRelOrganisation organisation)
        {
            var response = await _apiClient.GetSettings(organisation.Id);
            if (response.Success == false)
            {
                return null;
            }

            var settings = await response.Result.GetBodySafe<ChainSettings>();
            return settings?.Features.WhereNotNull().Select(x => Features.LoadFromName(x.Name, x.IsEnabled)).DistinctFeatureSetSafe();
        }
    }
}
