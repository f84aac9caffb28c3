using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO;
using valviRel.SystemProvider;
using valviRel.SystemProvider.ALTATEC;
using valviRel.SystemProvider.Mock.ALTATEC;
using valviRel.Shared.MedicalRecord;
using Xunit;
using UserOrganisationMembership = Valvirel.Desktop.PublicDto.UserOrganisationMembership;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;
using OrgId = valviRel.ServiceLayer.Entities.OrgId;

namespace valviRel.Tests
{
    /// <summary>
    /// The services that keep the app in step with the clinical system and the server (start-up,
    /// clinical-system integration, organisation selection), joined as
    /// CompositionRoot joins them: the mock ALTATEC principal system and the offline web API.
    /// </summary>
    public class SyncServicesTests
    {
        private class NoAppSettings : IConfigurationManagerHelper
        {
            public string GetAppSetting(string key) => null;
        }

        /// <summary>The mock's canned files sit beside the test output; Mono lists no windows.</summary>
        private class TestSystemCalls : SystemCalls, ISystemCalls
        {
            public new string GetFullPathRelativeToExecuting(string relativePath) =>
                System.IO.Path.GetFullPath(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, relativePath));
            public new ImmutableArray<string> GetWindowTitlesForUserProcess(string processName) =>
                GetProcessesByNameForUser(processName).Select(x => x.MainWindowTitle).ToImmutableArray();
            public new bool IsProcessRunningForUserWithWindow(string processName, string windowTitle) =>
                GetWindowTitlesForUserProcess(processName).Contains(windowTitle);
            public new bool IsProcessRunningForUserWithWindow(string processName, Func<string, bool> fnMatchesWindowTitle) =>
                GetWindowTitlesForUserProcess(processName).Any(fnMatchesWindowTitle);
        }

        private class NoAudit : IPartnerApiAuditor, IPatientWorkflowActiveService, ISystemProviderRegisterSuccessPersistence, IAltatecCredentialsProvider
        {
            public void SendPartnerApiAuditEvent(int? cdb, string userIdentifier, string eventType, ImmutableArray<valviRel.GpClinicalSystem.PublicDto.ClientAuditData.NameValuePair> eventParameters, bool isSuccess, string operationDetails, TimeSpan elapsed) { }
            public IObservable<Unit> GetObservableIsPatientWorkflowActive() => Observable.Never<Unit>();
            public bool IsPatientWorkflowActive() => false;
            public void RegisterSuccess(string systemName, string principalSystemIdentifier) { }
            public bool HasEverRegisteredSuccess(string systemName, string principalSystemIdentifier) => true;
            public (string Url, string SupplierId)? GetPartnerConnectionDetails() => ("localhost", "mock");
        }

        private static MutableAppSettings _Settings() =>
            new MutableAppSettings(LocationType.EnglandAndNI, VisionRegion.England, true, 54321, false, false, ImmutableArray<valviRel.Shared.Classes.Feature>.Empty,
                false, null, false, false, false, false, false, null, null, PrincipalSystemType.Altatec, false, false);

        /// <summary>The clinical system provider over the mock ALTATEC system (partner API), initialised.</summary>
        private static (ClinicalSystemProvider, PatientProvider) _InitialisedClinicalSystem(TestSystemCalls systemCalls)
        {
            var settings = _Settings();
            var schedulers = new SchedulerProvider(settings);
            var audit = new NoAudit();
            var accessSet = new PatientAccessSet(new PatientAccessCOMFactory(systemCalls), null,
                MockPatientAccessFactory.CreateTest(new NoAppSettings(), systemCalls, null, false, null), settings);
            var pools = new ApiProviderPoolSet(new ApiWrapperFactory(accessSet, new EmptyDrugProvider(), settings, new MedicalCodeProvider(null), systemCalls, audit, audit), systemCalls);
            var partnerApi = new PartnerApiPrincipleSystem(schedulers, settings, valviRel.Host.AltatecPollSettings.CreateDefault(), pools, systemCalls, audit, audit);
            var apis = new PrincipalSystemApiProvider(partnerApi, null, null, null, null, settings, systemCalls, null, null);
            var cache = new PatientDemographicsCache(systemCalls);
            var provider = new ClinicalSystemProvider(schedulers, settings, valviRel.Host.SystemProviderPollSettings.CreateDefault(), apis, cache);

            provider.InitialiseSystem();
            provider.ObserveExistingInitialise(true).FirstAsync(x => x == InitialisationStage.BeginPatientPoll).Timeout(TimeSpan.FromSeconds(30)).Wait();
            return (provider, new PatientProvider(apis, cache));
        }

        /// <summary>Dispose resets the principal systems left null last, which throw there.</summary>
        private static void _Dispose(ClinicalSystemProvider provider) =>
            Assert.Throws<NullReferenceException>(provider.Dispose);

        private static (IdentityService, ApiClient, MockWebSystemCalls, ApiConstants) _Offline()
        {
            var systemCalls = new SystemCalls();
            var constants = new ApiConstants();
            var web = new MockWebSystemCalls(systemCalls, FixedWebSystemCallsSettings.Instance);
            var schedulers = new SchedulerProvider(new NoDelaySimulator());
            var apiClient = new ApiClient(schedulers, new ChainContext(), constants, systemCalls, web,
                new RegistryCookieStore(new AuthHelper(), constants),
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
            var identity = new IdentityService(schedulers, apiClient, new InterChainProcessService(systemCalls), new RegistryPersistence(), systemCalls);
            web.RegisterRequestHandler<Valvirel.Account.PublicDto.LoginWithPasswordlessRequest, Valvirel.Account.PublicDto.LoginResult>(
                new Regex(Regex.Escape(constants.AccountApiLoginWithPasswordless) + "$"),
                (url, match, req) => Task.FromResult(new Valvirel.Account.PublicDto.LoginResult { ValviRelUserId = "u-7", FullName = "Dr Jones", Email = req.Email }), null);
            return (identity, apiClient, web, constants);
        }

        private static void _SignIn(IdentityService identity) =>
            Assert.True(identity.LoginWithPasswordless("jones@example.org", "token", PasswordlessType.MagicLink).Result);

        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => valviRel.ServiceLayer.Entities.ApplicationContext.CreateChain(new Version(1, 2), null, "machine");
        }

        // Once the clinical system has initialised (and its patient poll begun), the
        // clinical system service reports it connected, with the patient open in it and its
        // practice, also to a view that subscribes later.
        [Fact]
        public async Task ClinicalSystemServiceReportsTheOpenPatientAndPracticeOnceInitialised()
        {
            var systemCalls = new TestSystemCalls();
            var (provider, patients) = _InitialisedClinicalSystem(systemCalls);
            var service = new ClinicalSystemService(null, provider, patients, systemCalls, new SchedulerProvider(_Settings()));

            var current = await service.GetObservableCurrentPatientIdentity().FirstAsync(x => x.IsConnected).Timeout(TimeSpan.FromSeconds(10));
            var practice = await service.GetPrincipalSystemBasicOrganisation().FirstAsync().Timeout(TimeSpan.FromSeconds(10));
            _Dispose(provider);

            Assert.Equal(10179, current.Item.PatientIdentity.GetAltatecIdFor(54321).SystemId);
            Assert.Equal("A12345", practice.NationalCode);
        }

        /// <summary>Records the waits asked for instead of waiting.</summary>
        private class RecordedDelays : SystemCalls, ISystemCalls
        {
            public readonly System.Collections.Generic.List<TimeSpan> Delays = new();
            public new Task TaskDelay(TimeSpan sleepSpan)
            {
                Delays.Add(sleepSpan);
                return Task.Delay(1);
            }
        }

        private static (PrincipalSystemSyncService, IdentityService, ClinicalSystemProvider) _Sync(Func<UpdateOrganisationRequest, ValviRelOrganisationWrapper> fnServer, Action<RegistryPersistence> fnStored = null, ISystemCalls syncCalls = null)
        {
            var systemCalls = new TestSystemCalls();
            var (identity, apiClient, web, constants) = _Offline();
            web.RegisterRequestHandler<UpdateOrganisationRequest, ValviRelOrganisationWrapper>(new Regex(Regex.Escape(constants.OrganisationControllerV2) + "$"),
                (url, match, req) => Task.FromResult(fnServer(req)), null);
            var persistence = new RegistryPersistence();
            fnStored?.Invoke(persistence);
            var (provider, _) = _InitialisedClinicalSystem(systemCalls);
            var sync = new PrincipalSystemSyncService(new SchedulerProvider(new NoDelaySimulator()), identity, provider, _Settings(), persistence, apiClient, syncCalls ?? systemCalls, new SmartcardService());
            return (sync, identity, provider);
        }

        // The practice open in the clinical system is sent to the server, and the
        // workspace the server answers with becomes the signed-in organisation and the connected
        // organisation the start-up window announces.
        [Fact]
        public async Task ThePracticeOpenInTheClinicalSystemBecomesTheConnectedOrganisation()
        {
            UpdateOrganisationRequest sent = null;
            var (sync, identity, provider) = _Sync(req =>
            {
                sent = req;
                return ValviRelOrganisationWrapper.Create(new ValviRelOrganisation { Id = 42, Name = "Mockford Surgery", NationalCode = req.NationalCode }, false);
            });
            var connected = sync.GetObservableOrganisationConnection().FirstAsync().Timeout(TimeSpan.FromSeconds(20)).ToTask();

            _SignIn(identity);
            sync.BeginSync();
            var organisation = await connected;
            var user = provider.GetUser().Result;
            sync.Dispose();
            _Dispose(provider);

            Assert.Equal("A12345", sent.NationalCode);
            Assert.Equal("Mockford Surgery", organisation.OrganisationName);
            Assert.Equal("A12345", organisation.NationalCode);
            Assert.Equal(user.DisplayName, organisation.SystemUsername);
            Assert.True(organisation.HasLocalSystemConnection);
            Assert.Equal(42, identity.GetOrganisation().ValviRelId);
        }

        // When the server cannot be reached, the practice stored for the same national code at the
        // last sync stands in, so the app still starts connected to it.
        [Fact]
        public async Task WhenTheServerFailsTheStoredWorkspaceOfTheSamePracticeIsUsed()
        {
            var (sync, identity, provider) = _Sync(req => throw new Exception("server down"), p => p.SetValviRelOrgDetails(7, "A12345"));
            var connected = sync.GetObservableOrganisationConnection().FirstAsync().Timeout(TimeSpan.FromSeconds(20)).ToTask();

            sync.BeginSync();
            _SignIn(identity);
            var organisation = await connected;
            var practice = provider.GetOrganisation().Result;
            sync.Dispose();
            _Dispose(provider);

            Assert.Equal(practice.Name, organisation.OrganisationName);
            Assert.Equal(7, identity.GetOrganisation().ValviRelId);
        }

        // With no stored workspace for this practice, a server outage leaves no organisation and
        // the sync is retried after a wait until the server answers.
        [Fact]
        public async Task AServerOutageIsRetriedUntilTheServerAnswers()
        {
            var delays = new RecordedDelays();
            var (sync, identity, provider) = _Sync(req => delays.Delays.Count == 0
                    ? throw new Exception("server down")
                    : ValviRelOrganisationWrapper.Create(new ValviRelOrganisation { Id = 42, Name = "Mockford Surgery", NationalCode = req.NationalCode }, false),
                p => p.SetValviRelOrgDetails(7, "Z99999"), delays);
            var connected = sync.GetObservableOrganisationConnection().FirstAsync().Timeout(TimeSpan.FromSeconds(20)).ToTask();

            sync.BeginSync();
            _SignIn(identity);
            var organisation = await connected;
            sync.Dispose();
            _Dispose(provider);

            Assert.Equal(new[] { TimeSpan.FromSeconds(1) }, delays.Delays);
            Assert.Equal("Mockford Surgery", organisation.OrganisationName);
            Assert.Equal(42, identity.GetOrganisation().ValviRelId);
        }

        // The organisation selector lists only the workspaces the user is approved in,
        // marks the current one and knows which are in a practice group; a later server error
        // keeps that list.
        [Fact]
        public async Task OrganisationMembershipKeepsApprovedWorkspacesThroughAServerError()
        {
            var (identity, apiClient, web, constants) = _Offline();
            _SignIn(identity);
            identity.UpdateOrganisationDefinition(new valviRel.Shared.Classes.OrganisationIdentity(1, "A12345", "Mockford Surgery", null, null, null));
            var fail = false;
            web.RegisterRequestHandler<Unit, UserOrganisationMembership>(new Regex(Regex.Escape(constants.UserOrganisationMembershipController) + @"\?"),
                (url, match, req) => fail ? throw new Exception("server down") : Task.FromResult(new UserOrganisationMembership
                {
                    Organisations = ImmutableArray.Create(
                        _Member(1, OrganisationUserApprovalStatus.Approved, 5),
                        _Member(2, OrganisationUserApprovalStatus.Approved, null),
                        _Member(3, OrganisationUserApprovalStatus.Unapproved, null)),
                    PracticeGroups = ImmutableArray.Create(new UserOrganisationMembership.PracticeGroup { Id = 5, Name = "North" })
                }), null);
            var membership = new OrganisationMembershipProvider(apiClient, new SchedulerProvider(new NoDelaySimulator()), identity);

            membership.BeginSync();
            var loaded = await membership.GetObservableOrganisations().FirstAsync(x => x.Organisations.Any()).Timeout(TimeSpan.FromSeconds(10));
            fail = true;
            membership.RefetchUserOrganisationMemberships();
            await Task.Delay(300);

            Assert.Equal(new[] { 1, 2 }, loaded.Organisations.Select(x => x.Organisation.Id));
            Assert.True(membership.GetOrganisationMembership(1).IsCurrentSelected);
            Assert.False(membership.GetOrganisationMembership(2).IsCurrentSelected);
            Assert.Null(membership.GetOrganisationMembership(3));
            Assert.True(membership.IsOrganisationInAnyPracticeGroup(OrgId.Create(1)));
            Assert.False(membership.IsOrganisationInAnyPracticeGroup(OrgId.Create(2)));
        }

        private static UserOrganisationMembership.MemberOrganisation _Member(int id, OrganisationUserApprovalStatus status, int? practiceGroupId) => new()
        {
            Organisation = new ValviRelOrganisation { Id = id, Name = $"Practice {id}", NationalCode = $"A{id}" },
            Status = status,
            PracticeGroupLinks = practiceGroupId is { } pg ? ImmutableArray.Create(new ValvirelPracticeGroupLink { PracticeGroupId = pg }) : ImmutableArray<ValvirelPracticeGroupLink>.Empty
        };
    }
}
