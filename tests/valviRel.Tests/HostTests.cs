using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.Host;
using valviRel.Host.Services;
using valviRel.UI;
using valviRel.ServiceLayer.Entities;
using LocationType = valviRel.Domain.LocationType;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;
using VisionRegion = valviRel.Domain.VisionRegion;
using UserPreferences = valviRel.ServiceLayer.Entities.UserPreferences;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using Valvirel.Library.Extensions;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace valviRel.Tests
{
    public class HostTests
    {
        public interface IFirst { }
        public interface ISecond { }
        public interface IThird { }
        public class Joined : IFirst, ISecond, IThird { }

        [Fact]
        public void OneServiceRegisteredUnderSeveralInterfacesIsOneInstanceOnceTheMapperIsDisposed()
        {
            var container = new UnityContainer();
            using (var mapper = new UnityContainerInterfaceMapper())
            {
                container.RegisterTypeWithMany<IFirst, ISecond, IThird, Joined>(new ContainerControlledLifetimeManager(), mutableInterfaceMapper: mapper);
                // The later interfaces are bound only when the mapper is disposed.
                Assert.False(container.IsRegistered<ISecond>());
            }

            var first = container.Resolve<IFirst>();
            Assert.Same(first, container.Resolve<ISecond>());
            Assert.Same(first, container.Resolve<IThird>());
        }

        /// <summary>The program's offline mode: the mock web API and hubs, and the mock ALTATEC system.</summary>
        private static MutableAppSettings _OfflineSettings() => new(
            LocationType.Development, VisionRegion.None, useMockPrincipalSystem: true, organisationAltatecCDB: null,
            isValidationMode: false, defaultEnableInternalValviRelUserTool: false, ImmutableArray<Feature>.Empty,
            isOrgSelectorEnabled: false, artificialRequestDelay: null, useRealChainServer: false, installUpdater: false,
            blockMultipleChainInstances: false, isPracticeGroupsEnabled: false, isPracticeGroupOrgSelectorEnabled: false,
            unifiedInboxUrl: null, valvirelPrNumber: null, mockPrincipalSystem: PrincipalSystemType.Altatec,
            enableTandemLocalTestingMode: false, useLeastStableWebView2Version: false);

        /// <summary>Closes nothing: other processes of the test host's name are not the test's to close.</summary>
        private class NoCloseProcessService : ICloseProcessService
        {
            public bool CloseUpdaterProcesses(ImmutableArray<ProcessInfo> processes) => throw new NotSupportedException();
            public bool CloseAllUpdaterProcesses(string updaterProcessName) => throw new NotSupportedException();
            public bool CloseAllChainProcesses(string chainProcessName) => throw new NotSupportedException();
            public bool CloseChainProcesses(ImmutableArray<ProcessInfo> processes) => true;
        }

        /// <summary>A user not logged in, whose passwordless logins by id are recorded.</summary>
        private class RecordingLoginService : ILoginService
        {
            public readonly List<string> LoginsById = new();
            public Task<bool> IsLoggedIn() => Task.FromResult(false);
            public Task<bool> LoginWithPasswordlessById(string applicationUserId, string token, PasswordlessType passwordlessType, string loginCorrelationId)
            {
                LoginsById.Add($"{applicationUserId} {token} {passwordlessType} {loginCorrelationId}");
                return Task.FromResult(true);
            }
            public Task<Result> LoginWithPassword(string username, string password) => throw new NotSupportedException();
            public Task<Result> LoginWithPasswordWith2FaForPlayWrightTests(string username, string password) => throw new NotSupportedException();
            public Task<bool> RequestRegisterOrPasswordlessLogin(string email) => throw new NotSupportedException();
            public Task<bool> LoginWithPasswordless(string email, string token, PasswordlessType passwordlessType) => throw new NotSupportedException();
            public bool CanShowMagicLink() => throw new NotSupportedException();
            public Task<bool> Logout() => throw new NotSupportedException();
            public IObservable<AuthorisedUserState> PerformLoginWithObservableUserState() => throw new NotSupportedException();
        }

        private static readonly string[] _wpfAssemblies = { "PresentationCore", "PresentationFramework", "WindowsBase" };

        /// <summary>A failure that only the WPF assemblies, which Mono lacks, cause.</summary>
        private static bool _IsMissingWpf(Exception ex, Type mappedTo) =>
            ex is TypeLoadException or BadImageFormatException or System.IO.FileNotFoundException
            && (_wpfAssemblies.Any(ex.Message.Contains) || mappedTo.Assembly.GetReferencedAssemblies().Any(x => _wpfAssemblies.Contains(x.Name)));

        // The root the program builds at start (ChainStartupClasses.Create), offline
        // with the mock ALTATEC system, resolves every registration; only what loads WPF may fail.
        [Fact]
        public void TheOfflineCompositionRootResolvesEveryRegistration()
        {
            var root = CompositionRoot.Buildup(_OfflineSettings(), ApplicationInfo.Empty);
            var container = (IUnityContainer)typeof(CompositionRoot).GetField("_container", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(root);
            var failures = new List<string>();
            foreach (var registration in container.Registrations.ToArray())
            {
                try { container.Resolve(registration.RegisteredType, registration.Name); }
                catch (Exception ex) { if (!_IsMissingWpf(ex, registration.MappedToType)) failures.Add($"{registration.RegisteredType.Name}: {ex}"); }
            }
            Assert.Empty(failures);
            root.Dispose();
        }

        [Fact]
        public void StartArgumentsContinueOrShutDownAndTheirOneOffJobsRun()
        {
            var closeProcessService = new NoCloseProcessService();
            var loginService = new RecordingLoginService();
            var localPersistence = new RegistryPersistence();
            var handler = new StartupArgsHandler(closeProcessService, new SystemCalls(), localPersistence, loginService, _OfflineSettings());

            Assert.Equal(ChainStartResult.Continue, handler.ProcessStartArgs(new string[0]));
            Assert.Equal(ChainStartResult.Continue, handler.ProcessStartArgs(new[] { ChainStartupArgs.RestartNormal }));
            Assert.Equal(ChainStartResult.Continue, handler.ProcessStartArgs(new[] { ChainStartupArgs.PreviousChainCrashed }));
            // A run that only copies the ALTATEC details to the machine ends straight away.
            Assert.Equal(ChainStartResult.Shutdown, handler.ProcessStartArgs(new[] { ChainStartupArgs.MachineAltatecOrgDetails }));

            // Resetting the screen position closes the other chains and forgets the saved window place.
            localPersistence.SetUserPreferences(new UserPreferences(-5000, -5000));
            Assert.Equal(ChainStartResult.Continue, handler.ProcessStartArgs(new[] { ChainStartupArgs.ResetScreenPosition }));
            Assert.Null(localPersistence.GetUserPreferences());

            // A link opened from the sign-in email logs the user in.
            var link = "valviRelChain://login/?applicationUserId=u1&token=t1&loginCorrelationId=c1";
            Assert.Equal(ChainStartResult.Continue, handler.ProcessStartArgs(new[] { ChainStartupArgs.MagicLink, link }));
            Assert.Equal(new[] { "u1 t1 MagicLink c1" }, loginService.LoginsById);
        }

        [Fact]
        public void StoredUnknownMockSystemBecomesTheDefaultAndAStoredOneIsKept()
        {
            var localPersistence = new RegistryPersistence();
            var stored = localPersistence.LoadMockPrincipalSystemType();
            try
            {
                localPersistence.SetMockPrincipalSystemType(nameof(PrincipalSystemType.Unknown));
                Assert.Equal(PrincipalSystemType.Altatec, AppSettingsLoader.LoadFromConfig().MockPrincipalSystem);

                localPersistence.SetMockPrincipalSystemType(nameof(PrincipalSystemType.Vision));
                Assert.Equal(PrincipalSystemType.Vision, AppSettingsLoader.LoadFromConfig().MockPrincipalSystem);
            }
            finally
            {
                localPersistence.SetMockPrincipalSystemType(stored);
            }
        }

        /// <summary>An interface whose calls the test answers.</summary>
        private class Answering<T> : RealProxy where T : class
        {
            private readonly Func<MethodInfo, object[], object> _fnAnswer;
            private Answering(Func<MethodInfo, object[], object> fnAnswer) : base(typeof(T)) => _fnAnswer = fnAnswer;
            public static T Create(Func<MethodInfo, object[], object> fnAnswer) => (T)new Answering<T>(fnAnswer).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(_fnAnswer((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => ApplicationContext.CreateChain(new Version(2, 4), null, "machine");
        }

        [Fact]
        public void AuditEventsLeftAtShutdownAreSentWithWriteToRecordAloneAndARejectedBatchItemByItem()
        {
            var sent = new ConcurrentQueue<string[]>();
            // The server rejects (400) a batch that holds an event it cannot take, and takes the rest.
            var apiClient = Answering<IApiClient>.Create((method, args) =>
            {
                var items = ((BatchClientAuditData)args[0]).Items.Select(x => x.OperationDetails).ToArray();
                sent.Enqueue(items);
                var rejected = items.Length > 1 && items.Contains("bad");
                return Task.FromResult(new WrappedResult<HttpResponseMessage>(!rejected, rejected ? "rejected" : null, null,
                    new HttpResponseMessage(rejected ? HttpStatusCode.BadRequest : HttpStatusCode.OK)));
            });
            var identity = Answering<IIdentityProvider>.Create((method, _) =>
                method.Name == nameof(IIdentityProvider.GetUser) ? UserIdentity.FromValviRelId("u1") : OrganisationIdentity.FromId(7));
            var auditor = new ClientAuditor(new SchedulerProvider(new NoDelaySimulator()), apiClient, identity, new SystemCalls(), new ChainContext());

            // Nine events stay queued (a tenth would send at once) until the orderly shutdown flushes them.
            auditor.SendPartnerApiAuditEvent(1, "user", "GetPatient", ImmutableArray<ClientAuditData.NameValuePair>.Empty, false, "bad", TimeSpan.Zero);
            for (var i = 0; i < 6; i++)
                auditor.SendGpSocAuditEvent("Altatec", "A1", "user", "GetPatient", ImmutableArray<ClientAuditData.NameValuePair>.Empty, true, $"e{i}", TimeSpan.Zero);
            auditor.SendPatientSyncAuditEvent("Altatec", "A1", "Dr A", "user", "WriteToRecord", true, "w1");
            auditor.SendPatientSyncAuditEvent("Altatec", "A1", "Dr A", "user", "WriteToRecord", true, "w2");
            Assert.Empty(sent);
            new OrderlyShutDownService(auditor).Shutdown();

            // One batch, rejected and so sent again item by item; each write to record on its own.
            Assert.Equal(new[] { "bad e0 e1 e2 e3 e4 e5", "bad", "e0", "e1", "e2", "e3", "e4", "e5", "w1", "w2" }, sent.Select(batch => string.Join(" ", batch)));
            auditor.Dispose();
        }

        /// <summary>SystemCalls whose clock the test sets.</summary>
        private class ClockSystemCalls : SystemCalls, ISystemCalls
        {
            public DateTime Now = new(2026, 1, 1, 10, 0, 0);
            public new DateTime DateTimeNow => Now;
        }

        [Fact]
        public void PatientWorkflowIsActiveWhileAWindowIsShownOrTheToolbarHoveredAndForAMinuteAfter()
        {
            var clock = new ClockSystemCalls();
            using var tracker = new PatientWorkflowWindowTracker(clock);
            clock.Now += TimeSpan.FromMinutes(2);
            Assert.False(tracker.IsPatientWorkflowActive());

            var window = Guid.NewGuid();
            tracker.UpdateWindowVisibility(window, WindowVisibility.AnyOfWindowVisible);
            Assert.True(tracker.IsPatientWorkflowActive());
            clock.Now += TimeSpan.FromSeconds(30);
            tracker.UpdateWindowVisibility(window, WindowVisibility.WindowFullyHidden);
            Assert.True(tracker.IsPatientWorkflowActive());
            // A minute after the window was last seen shown, the workflow is over.
            clock.Now += TimeSpan.FromSeconds(40);
            Assert.False(tracker.IsPatientWorkflowActive());

            tracker.UpdateIsMouseOverToolbar(true);
            clock.Now += TimeSpan.FromMinutes(5);
            Assert.True(tracker.IsPatientWorkflowActive());
            tracker.UpdateIsMouseOverToolbar(false);
            clock.Now += TimeSpan.FromSeconds(50);
            Assert.True(tracker.IsPatientWorkflowActive());
            clock.Now += TimeSpan.FromSeconds(20);
            Assert.False(tracker.IsPatientWorkflowActive());
        }
    }
}
