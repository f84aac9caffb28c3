using System;
using System.Collections.Immutable;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.Appointment.PublicDto;
using valviRel.Domain;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Content;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.WebContentManager;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.UI.ReceptionStreamManagement;
using Feature = valviRel.Shared.Classes.Feature;
using LocationType = valviRel.Domain.LocationType;
using VisionRegion = valviRel.Domain.VisionRegion;
using Xunit;

namespace valviRel.Tests
{
    /// <summary>
    /// Reception content and self-book configuration, offline: the services are
    /// joined as CompositionRoot joins them, with MockWebSystemCalls as the server.
    /// </summary>
    public class ReceptionContentTests
    {
        // A content workbook loaded by the user shows its visible reasons, searchable by
        // alternative term, with the mapped clinician listed as appropriate; committing pushes the
        // loaded commands for the organisation and clears the local edits; another desktop of the
        // organisation, told of the change, downloads the commit and shows the same card.
        [Fact]
        public async Task LoadedContentFileIsShownAndCommittedToTheServer()
        {
            var identity = _Identity(71);
            var (service, web, api) = _Offline(identity);
            var title = "Repeat prescription " + Guid.NewGuid().ToString("N").Substring(0, 6);
            var path = _Workbook(
                ("EntityMapping", new[] { new object[] { "Type", "Name", "External Id", "External Name" }, new object[] { "User", "Dr Smith", "S1", "SystmOne" } }),
                ("Data", new[]
                {
                    new object[] { "Reason", "Hide", "Alternative Terms", "Comment", "Dr Smith" },
                    new object[] { "(how to fill in)", "", "", "", "" },
                    new object[] { title, "", "meds, tablets", "Check the template", "1\nmornings only" },
                    new object[] { "Internal reason", "Y", "", "Staff only", "" },
                }));
            var shown = service.GetObservableAllReasonsForCalling().FirstAsync(x => x.Reasons.Any()).Timeout(TimeSpan.FromSeconds(10)).ToTask();

            Assert.True((await service.LoadManualContent(path)).Success);
            await shown;

            var reason = Assert.Single(service.GetReasonsForCalling("tablets"));
            Assert.Equal(title, reason.Reason);
            Assert.Equal(new[] { title }, service.GetReasonsForCalling("").Select(x => x.Reason));
            var appropriate = Assert.Single(reason.Sections, x => x.Type == ReasonInfoType.Appropriate);
            Assert.Equal("Dr Smith (mornings only)", string.Concat(appropriate.Details.Single().Select(x => x.Text)));

            ContentPostObject received = null;
            web.RegisterRequestHandler<ContentPostObject, Unit>(new Regex(Regex.Escape(api.ContentPushUpdate) + "$"),
                (url, match, req) => { received = req; return Task.FromResult(Unit.Instance); }, null);
            Assert.Equal("Please add a Commit Comment", (await service.CommitChanges("")).Error);
            Assert.True((await service.CommitChanges("First import")).Success);
            Assert.Equal(71, received.OrganisationId);
            Assert.Equal("First import", received.CommitDetails);
            Assert.NotEmpty(received.Commands);
            Assert.False(service.UserHasLocalEdits());

            web.RegisterRequestHandler<Unit, string>(new Regex(Regex.Escape(api.ContentVersion)), (url, match, req) => Task.FromResult("v-" + title), null);
            web.RegisterRequestHandler<Unit, ContentGetObject>(new Regex(Regex.Escape(api.ContentData)), (url, match, req) => Task.FromResult(new ContentGetObject
            {
                OrganisationId = 71, Version = "v-" + title,
                Commits = ImmutableArray.Create(new ContentCommit { Identity = new CommitIdentity("c1", new ContentUser("u1", "Dr Jones"), DateTimeOffset.Now, received.CommitDetails), Commands = received.Commands })
            }), null);
            var pushed = Fake<IOrganisationClient>.Create((name, _) => name == nameof(IOrganisationClient.GetObservableOrganisationChanges)
                ? Observable.Return(new OrganisationChange { OrganisationId = 71, Type = OrganisationChangeType.Content }) : null);
            var other = _Service(identity, web, api, pushed);
            var downloaded = other.GetObservableAllReasonsForCalling().FirstAsync(x => x.Reasons.Any(r => r.Reason == title)).Timeout(TimeSpan.FromSeconds(10)).ToTask();
            other.InitialiseSystem();
            await downloaded;
            Assert.Equal(title, Assert.Single(other.GetReasonsForCalling("tablets")).Reason);
            other.Dispose();
        }

        // The desktop asks the server for its committed content version when it starts, before
        // any change is pushed.
        [Fact]
        public async Task ContentVersionIsAskedForAtStartWithoutAPush()
        {
            var (service, web, api) = _Offline(_Identity(76));
            var asked = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            web.RegisterRequestHandler<Unit, string>(new Regex(Regex.Escape(api.ContentVersion)),
                (url, match, req) => { asked.TrySetResult(true); return Task.FromResult<string>(null); }, null);
            service.InitialiseSystem();
            Assert.Same(asked.Task, await Task.WhenAny(asked.Task, Task.Delay(TimeSpan.FromSeconds(10))));
            service.Dispose();
        }

        // What the content services rest on: a bad path or a file with no usable sheets is refused,
        // a push the server refuses keeps the local edits for a retry, and with no organisation nothing is
        // sent.
        [Fact]
        public async Task ContentLoadAndCommitFailuresKeepTheLocalState()
        {
            var (service, web, api) = _Offline(_Identity(72));
            Assert.Equal("Invalid File Path", (await service.LoadManualContent(Path.Combine(Path.GetTempPath(), "missing.xlsx"))).Error);
            Assert.Equal("Could not load data from file", (await service.LoadManualContent(_Workbook(("Data", new[] { new object[] { "Reason" } })))).Error);
            Assert.Equal("No local commands", (await service.CommitChanges("x")).Error);

            Assert.True(service.CreateReason("Sick note").Success);
            web.RegisterRequestHandler<ContentPostObject, Unit>(new Regex(Regex.Escape(api.ContentPushUpdate) + "$"),
                (url, match, req) => Task.FromResult(Unit.Instance), (match, req) => true);
            Assert.False((await service.CommitChanges("Add sick note")).Success);
            Assert.True(service.UserHasLocalEdits());

            var (noOrg, _, _) = _Offline(_Identity(null));
            noOrg.CreateReason("Sick note");
            Assert.Equal("Missing Org Id", (await noOrg.CommitChanges("Add sick note")).Error);
        }

        // In offline mode the stub server answers the self-book availability and the
        // appointment configuration; this practice heads the cross-organisation list, and an
        // unapproved user gets no scheduling window without asking the server.
        [Fact]
        public async Task SelfBookConfigurationComesFromTheOfflineServer()
        {
            var approved = _Identity(73);
            var (_, web, api) = _Offline(approved);
            var settings = _Settings();
            using (var hubs = new StubHubConnectionFactory(new SchedulerProvider(settings), approved, null, null, web, api, settings))
            {
                hubs.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.SelfBookAvailability) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var service = new SelfBookConfigurationService(_ApiClient(web, api), approved, null);
                var unapproved = new SelfBookConfigurationService(_ApiClient(web, api), _Identity(74, OrganisationUserApprovalStatus.Unapproved), null);

                var availability = await service.GetAvailabilityFromServer();

                Assert.Equal("Practice 73 (Default)", availability.CrossOrgAvailableOdsAndNames[""]);
                Assert.InRange(availability.WeeksAvailable, 1, 29);
                Assert.Equal(2, await service.GetSelfBookScheduleAllowedWeeksIntoFuture());
                Assert.Equal(0, await unapproved.GetSelfBookScheduleAllowedWeeksIntoFuture());
            }
        }

        // Once the clinical system is connected, booking work for this organisation is
        // fetched, each request is booked into the first slot the clinical system accepts, and
        // every outcome is reported with the slot booked or the kind of failure.
        [Fact]
        public async Task PatientBookingWorkIsBookedInTheClinicalSystemAndReported()
        {
            var identity = _Identity(77);
            var (_, web, api) = _Offline(identity);
            var settings = _Settings(mockPrincipalSystem: false);
            var work = ImmutableArray.Create(_BookingWork("req-1", "slot-1", "slot-2"), _BookingWork("req-2", "slot-3"));
            var fetches = 0;
            web.RegisterRequestHandler<Unit, ImmutableArray<SelfBookPatientBookingWork>>(new Regex(Regex.Escape(api.SelfBookPatientBookingWork) + "\\?"),
                (url, match, req) => Task.FromResult(Interlocked.Increment(ref fetches) == 1 ? work : ImmutableArray<SelfBookPatientBookingWork>.Empty), null);
            var reports = new System.Collections.Concurrent.ConcurrentQueue<SelfBookPatientBookingWorkResult>();
            var bothReported = new TaskCompletionSource<bool>();
            web.RegisterRequestHandler<SelfBookPatientBookingWorkResult, Unit>(new Regex(Regex.Escape(api.SelfBookPatientBookingWork) + "/77/"),
                (url, match, req) => { reports.Enqueue(req); if (reports.Count == 2) bothReported.TrySetResult(true); return Task.FromResult(Unit.Instance); }, null);
            var tried = new System.Collections.Concurrent.ConcurrentQueue<string>();
            var patients = Fake<IPatientProvider>.Create((name, args) => name != nameof(IPatientProvider.BookAppointment) ? null
                : ((BookableAppointmentSlot)args[2]).AppointmentId switch
                {
                    var id when _Enqueue(tried, id) == "slot-1" => Result.Fail("Slot already booked"),
                    "slot-3" => Result.Fail("Could not find patient in Altatec"),
                    _ => Result.Succeed()
                });
            using var service = new AppointmentBookService(Fake<IOrganisationClient>.Create(), _ApiClient(web, api), patients, _ConnectedClinicalSystem(),
                new SchedulerProvider(settings), identity, new SystemCalls(), settings, Fake<IPatientSyncAuditor>.Create());
            service.StartListeningForWorkToDo();
            settings.UpdateFeatures(ImmutableArray<Feature>.Empty);

            Assert.True(await Task.WhenAny(bothReported.Task, Task.Delay(TimeSpan.FromSeconds(10))) == bothReported.Task);
            Assert.Equal(new[] { "slot-1", "slot-2", "slot-3" }, tried);
            var booked = Assert.Single(reports, x => x.RequestId == "req-1");
            Assert.Equal(("slot-2", SelfBookPatientBookingWorkResult.BookingErrorType.None, false), (booked.AppointmentId, booked.Error.Value, booked.IsTerminalFailure.Value));
            var refused = Assert.Single(reports, x => x.RequestId == "req-2");
            Assert.Equal((null, SelfBookPatientBookingWorkResult.BookingErrorType.PatientError), (refused.AppointmentId, refused.Error.Value));
        }

        // The appointment book sync reads the booked appointments of the requested range
        // from the clinical system, from now on when the range starts in the past, and reports
        // them with the patient's details; a request whose server clock is 30 minutes or more
        // apart is answered empty and unsuccessful without reading the clinical system.
        [Fact]
        public async Task AppointmentBookSyncReportsTheBookedAppointmentsOfTheRequestedRange()
        {
            var identity = _Identity(78);
            var (_, web, api) = _Offline(identity);
            var settings = _Settings(mockPrincipalSystem: false);
            var now = DateTimeOffset.Now;
            var work = ImmutableArray.Create(
                new AppointmentBookWork { RequestId = "req-1", From = now.AddHours(-2), To = now.AddDays(1), Now = now },
                new AppointmentBookWork { RequestId = "req-2", From = now, To = now.AddDays(1), Now = now.AddHours(-1) });
            var fetches = 0;
            web.RegisterRequestHandler<Unit, ImmutableArray<AppointmentBookWork>>(new Regex(Regex.Escape(api.AppointmentBookWork) + "\\?"),
                (url, match, req) => Task.FromResult(Interlocked.Increment(ref fetches) == 1 ? work : ImmutableArray<AppointmentBookWork>.Empty), null);
            var reports = new System.Collections.Concurrent.ConcurrentQueue<AppointmentBookWorkResult>();
            var bothReported = new TaskCompletionSource<bool>();
            web.RegisterRequestHandler<AppointmentBookWorkResult, Unit>(new Regex(Regex.Escape(api.AppointmentBookWork) + "/78/"),
                (url, match, req) => { reports.Enqueue(req); if (reports.Count == 2) bothReported.TrySetResult(true); return Task.FromResult(Unit.Instance); }, null);
            var patient = new valviRel.Shared.MedicalRecord.PatientDemographics(PatientIdentityMapper.MapToPatientId(_NhsPatient()),
                valviRel.Shared.MedicalRecord.NameData.CreateFromPrincipalSystem("Mr", "John", "Smith", null), new DateTime(1970, 1, 2), valviRel.Shared.MedicalRecord.Gender.Male, null, true);
            var readFrom = new System.Collections.Concurrent.ConcurrentQueue<DateTime>();
            var clinicalSystem = _ConnectedClinicalSystem((name, args) => name != nameof(IClinicalSystemProvider.GetBookedAppointments) ? null
                : WrappedResult.Create(new AppointmentSlotsResult<BookedAppointmentSlot>(ImmutableList.Create(new BookedAppointmentSlot("a1", null, _Enqueue(readFrom, (DateTime)args[1]).AddHours(3),
                    "Routine", "Main site", patient, ImmutableArray<valviRel.Domain.Clinician>.Empty)), valviRel.Domain.PrincipalSystemType.Altatec)));

            using var service = new AppointmentBookSyncService(Fake<IOrganisationClient>.Create(), _ApiClient(web, api), clinicalSystem,
                new SchedulerProvider(settings), identity, new SystemCalls(), settings, Fake<IPatientSyncAuditor>.Create());
            service.StartListeningForWorkToDo();
            settings.UpdateFeatures(ImmutableArray<Feature>.Empty);

            Assert.True(await Task.WhenAny(bothReported.Task, Task.Delay(TimeSpan.FromSeconds(10))) == bothReported.Task);
            Assert.InRange(Assert.Single(readFrom), now.LocalDateTime, DateTime.Now);
            var read = Assert.Single(reports, x => x.RequestId == "req-1");
            Assert.True(read.Success);
            Assert.InRange(read.From.Value, now, DateTimeOffset.Now);
            var appointment = Assert.Single(read.Appointments.Value);
            Assert.Equal(("a1", new DateTime(1970, 1, 2)), (appointment.Id, appointment.BookedPatientDemographics.DateOfBirth.Value));
            var skewed = Assert.Single(reports, x => x.RequestId == "req-2");
            Assert.False(skewed.Success);
            Assert.Empty(skewed.Appointments.Value);
        }

        private static IClinicalSystemProvider _ConnectedClinicalSystem(Func<string, object[], object> fnOther = null)
        {
            var connectedOrganisation = Fake<IPrincipalSystemOrganisation>.Create((name, _) => name == "get_HasLocalSystemConnection" ? true : null);
            return Fake<IClinicalSystemProvider>.Create((name, args) => name switch
            {
                nameof(IClinicalSystemProvider.ObserveExistingInitialise) => Observable.Return(valviRel.Domain.InitialisationStage.CompletedSuccess),
                nameof(IClinicalSystemProvider.GetOrganisation) => WrappedResult.Create(connectedOrganisation),
                nameof(IClinicalSystemProvider.GetUser) => WrappedResult.Fail<IPrincipalSystemUser>("No user in this test"),
                _ => fnOther?.Invoke(name, args)
            });
        }

        private static PatientExternalIdentityDto _NhsPatient() =>
            PatientExternalIdentityDto.FromSingleId(new PatientExternalIdDto { Type = PatientExternalIdDto.IdType.NhsNumber, Value = "9434765919" });

        private static T _Enqueue<T>(System.Collections.Concurrent.ConcurrentQueue<T> queue, T item)
        {
            queue.Enqueue(item);
            return item;
        }

        private static SelfBookPatientBookingWork _BookingWork(string requestId, params string[] slots) => new SelfBookPatientBookingWork
        {
            OrganisationId = 77,
            RequestId = requestId,
            Patient = _NhsPatient(),
            Appointments = slots.ToImmutableArray(id => new BookableAppointment { Id = id, StartTime = DateTimeOffset.Now.AddDays(1), SlotType = "Routine" }),
        };

        [Fact]
        public async Task SelfBookAvailabilityIsEmptyWhenTheServerRefuses()
        {
            var identity = _Identity(75);
            var (_, web, api) = _Offline(identity);
            web.RegisterRequestHandler<Unit, valviRel.Appointment.PublicDto.SelfBookAvailability>(new Regex(Regex.Escape(api.SelfBookAvailability)),
                (url, match, req) => Task.FromResult(new valviRel.Appointment.PublicDto.SelfBookAvailability()), (match, req) => true);

            var availability = await new SelfBookConfigurationService(_ApiClient(web, api), identity, null).GetAvailabilityFromServer();

            Assert.Empty(availability.CrossOrgAvailableOdsAndNames);
            Assert.Equal(0, availability.WeeksAvailable);
        }

        // The card manager's view follows the focus stream from the moment it loads, and
        // closing the card manager ends that stream.
        [Fact]
        public void CardManagerFocusStreamOpensAndEndsWithTheScreen()
        {
            var schedulers = Fake<IDesktopSchedulerProvider>.Create((name, _) => name.StartsWith("get_") ? ImmediateScheduler.Instance : null);
            var model = new ReceptionStreamManagementViewModel(schedulers, new SystemCalls(), Fake<IReceptionStreamService>.Create(), Fake<ISettingsService>.Create(),
                _ => { }, _ => { }, _ => Task.FromResult(true), () => { }, _ => Task.FromResult(MoveAwayResult.Cancel), false);
            var ended = false;
            using (model.GetObservableFocus().Subscribe(_ => { }, () => ended = true))
            {
                model.Dispose();
            }
            Assert.True(ended);
        }

        // An entity renamed right after the first entity list arrives, before the screen has
        // shown that list, keeps the row the first list gave it.
        [Fact]
        public void EntityRenamedRightAfterTheFirstListKeepsItsRow()
        {
            var dispatcher = new HistoricalScheduler();
            var schedulers = Fake<IDesktopSchedulerProvider>.Create((name, _) => name == "get_Dispatcher" ? dispatcher : name.StartsWith("get_") ? ImmediateScheduler.Instance : null);
            var entities = new System.Reactive.Subjects.Subject<ImmutableArray<ReasonEntity>>();
            var model = new EntityCreationViewModel(schedulers, Fake<IReceptionStreamContentService>.Create((name, _) => name == nameof(IReceptionStreamContentService.GetObservableEntities) ? entities : null));

            entities.OnNext(ImmutableArray.Create(new ReasonEntity("1", ContentEntityType.User, "Dr Adams"), new ReasonEntity("2", ContentEntityType.User, "Dr Brown")));
            entities.OnNext(ImmutableArray.Create(new ReasonEntity("1", ContentEntityType.User, "Dr Young"), new ReasonEntity("2", ContentEntityType.User, "Dr Brown")));
            dispatcher.Start();

            Assert.Equal(new[] { "Dr Young", "Dr Brown", "" }, model.Entities.Select(x => x.Name));
        }

        private static (ReceptionStreamService, MockWebSystemCalls, ApiConstants) _Offline(TestIdentity identity)
        {
            var settings = _Settings();
            var api = new ApiConstants();
            var web = new MockWebSystemCalls(new SystemCalls(), settings);
            return (_Service(identity, web, api, Fake<IOrganisationClient>.Create()), web, api);
        }

        private static ReceptionStreamService _Service(TestIdentity identity, MockWebSystemCalls web, ApiConstants api, IOrganisationClient hub)
        {
            var systemCalls = new SystemCalls();
            var settings = _Settings();
            var schedulers = new SchedulerProvider(settings);
            var contentManager = new ReceptionContentManager(schedulers, new OrganisationWebChangeService(schedulers, hub, identity), systemCalls, _ApiClient(web, api),
                new FileContentManagerFactory(systemCalls), new ReceptionContentDefintion(new RegistryPersistence(), identity));
            var stateManager = new ContentStateManager(schedulers, new ContentModelConverter(systemCalls));
            return new ReceptionStreamService(schedulers, systemCalls, contentManager, stateManager, new ContentExcelFileParser(), settings, identity);
        }

        private static ApiClient _ApiClient(MockWebSystemCalls web, ApiConstants api)
        {
            var systemCalls = new SystemCalls();
            return new ApiClient(new SchedulerProvider(new NoDelaySimulator()), new ChainContext(), api, systemCalls, web,
                new RegistryCookieStore(new AuthHelper(), api),
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
        }

        private static MutableAppSettings _Settings(bool mockPrincipalSystem = true) => new MutableAppSettings(
            LocationType.Development, VisionRegion.None, useMockPrincipalSystem: mockPrincipalSystem, organisationAltatecCDB: null,
            isValidationMode: false, defaultEnableInternalValviRelUserTool: false, ImmutableArray<Feature>.Empty,
            isOrgSelectorEnabled: false, artificialRequestDelay: null, useRealChainServer: false, installUpdater: false,
            blockMultipleChainInstances: false, isPracticeGroupsEnabled: false, isPracticeGroupOrgSelectorEnabled: false,
            unifiedInboxUrl: null, valvirelPrNumber: null, mockPrincipalSystem: valviRel.Domain.PrincipalSystemType.Altatec,
            enableTandemLocalTestingMode: false, useLeastStableWebView2Version: false);

        private static TestIdentity _Identity(int? orgId, OrganisationUserApprovalStatus status = OrganisationUserApprovalStatus.Approved) =>
            new TestIdentity(new OrganisationIdentity(orgId, "A81001", $"Practice {orgId}", null, null, null), new OrganisationStatus(orgId, "A81001", null, status));

        /// <summary>Writes a minimal .xlsx (inline strings) with the given sheets.</summary>
        private static string _Workbook(params (string Name, object[][] Rows)[] sheets)
        {
            var path = Path.Combine(Path.GetTempPath(), $"reception-{Guid.NewGuid():N}.xlsx");
            const string ns = "http://schemas.openxmlformats.org/spreadsheetml/2006/main", rns = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
            const string pns = "http://schemas.openxmlformats.org/package/2006/relationships", ct = "application/vnd.openxmlformats-officedocument.spreadsheetml.";
            using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
            void Add(string name, string xml)
            {
                using var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false));
                writer.Write("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + xml);
            }
            string Each(Func<int, string> item) => string.Concat(sheets.Select((_, i) => item(i + 1)));
            Add("[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/>" +
                $"<Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"{ct}sheet.main+xml\"/>" +
                Each(i => $"<Override PartName=\"/xl/worksheets/sheet{i}.xml\" ContentType=\"{ct}worksheet+xml\"/>") + "</Types>");
            Add("_rels/.rels", $"<Relationships xmlns=\"{pns}\"><Relationship Id=\"rId1\" Type=\"{rns}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>");
            Add("xl/workbook.xml", $"<workbook xmlns=\"{ns}\" xmlns:r=\"{rns}\"><sheets>" + Each(i => $"<sheet name=\"{sheets[i - 1].Name}\" sheetId=\"{i}\" r:id=\"rId{i}\"/>") + "</sheets></workbook>");
            Add("xl/_rels/workbook.xml.rels", $"<Relationships xmlns=\"{pns}\">" + Each(i => $"<Relationship Id=\"rId{i}\" Type=\"{rns}/worksheet\" Target=\"worksheets/sheet{i}.xml\"/>") + "</Relationships>");
            for (var s = 0; s < sheets.Length; s++)
            {
                Add($"xl/worksheets/sheet{s + 1}.xml", $"<worksheet xmlns=\"{ns}\"><sheetData>" + string.Concat(sheets[s].Rows.Select((row, r) => $"<row r=\"{r + 1}\">" +
                    string.Concat(row.Select((cell, c) => $"<c r=\"{(char)('A' + c)}{r + 1}\" t=\"inlineStr\"><is><t xml:space=\"preserve\">{SecurityElement.Escape((string)cell)}</t></is></c>")) + "</row>")) +
                    "</sheetData></worksheet>");
            }
            return path;
        }

        /// <summary>An interface whose members answer from the given function, else with nothing.</summary>
        private class Fake<T> : System.Runtime.Remoting.Proxies.RealProxy where T : class
        {
            private readonly Func<string, object[], object> _fnCall;

            private Fake(Func<string, object[], object> fnCall) : base(typeof(T)) => _fnCall = fnCall;

            public static T Create(Func<string, object[], object> fnCall = null) => (T)new Fake<T>(fnCall).GetTransparentProxy();

            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                var type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                var result = _fnCall?.Invoke(call.MethodName, call.Args)
                    ?? (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>)
                        ? typeof(Observable).GetMethod(nameof(Observable.Never), Type.EmptyTypes).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, null)
                        : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => ApplicationContext.CreateChain(new Version(1, 2), null, "machine");
        }

        private class TestIdentity(OrganisationIdentity organisation, OrganisationStatus status) : IIdentityProvider
        {
            public OrganisationIdentity GetOrganisation() => organisation;
            public OrganisationStatus GetOrganisationStatus() => status;
            public IObservable<OrganisationIdentity> GetObservableOrganisation(bool withInitialValue = true) => Observable.Return(organisation);
            public IObservable<OrganisationStatus> GetObservableOrganisationStatus(bool withInitialValue = true) => Observable.Return(status);
            public IObservable<AuthorisedUserState> GetObservableUserState() => Observable.Never<AuthorisedUserState>();
            public IObservable<AuthorisedStatus> PollAuthStatus() => Observable.Never<AuthorisedStatus>();
            public UserIdentity GetUser() => throw new NotSupportedException();
            public OrganisationUserRole? GetOrganisationUserRole() => null;
            public ValviRelOrganisation GetManuallySelectedOrganisation() => null;
            public IObservable<UserIdentity> GetObservableUser(bool withInitialValue = true) => Observable.Never<UserIdentity>();
            public bool IsUserApproved() => status.Status == OrganisationUserApprovalStatus.Approved;
        }
    }
}
