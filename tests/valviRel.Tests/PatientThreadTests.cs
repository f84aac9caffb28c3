using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.Desktop.Shared.Interfaces;
using valviRel.Domain;
using valviRel.ServiceLayer;
using OrgId = valviRel.ServiceLayer.Entities.OrgId;
using PatientKey = valviRel.ServiceLayer.Entities.PatientKey;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.WriteToRecord;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.WriteToRecord;
using valviRel.ServiceLayer.Services.PatientThreadService;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Entities = valviRel.ServiceLayer.Entities;
using valviRel.Shared.MedicalCodes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.SystemProvider;
using valviRel.SystemProvider.Mock;
using Valvirel.Ticket.PublicDto.Conversations;
using Valvirel.Ticket.PublicDto.Conversations.Contents;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Xunit;
using Feature = valviRel.Shared.Classes.Feature;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;

namespace valviRel.Tests
{
    public class PatientThreadTests
    {
        private static readonly PatientExternalIdentityDto _patient = PatientExternalIdentityDto.FromSingleId(
            new PatientExternalIdDto { Type = PatientExternalIdDto.IdType.NhsNumber, Value = "9434765919" });

        // In offline mode the stub hub answers the web API from its own thread model: a
        // note added for a known patient comes back as a new ticket and is pushed to the hub's
        // listeners.
        [Fact]
        public async Task OfflineStubHubAddsANoteToThePatientsThreadAndPushesIt()
        {
            var (web, api, factory) = _Offline();
            using (factory)
            {
                var hub = factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddTicket) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var pushed = new List<PatientThreadItemUpdate>();
                hub.On<PatientThreadItemUpdate>(nameof(IPracticeHubDesktopClient.OnPatientThreadItemChanged), pushed.Add);

                var summary = await _AddNoteTicket(web, api, "Call back after bloods");

                var update = Assert.Single(pushed, x => x.TicketSummary.Identity.Id == summary.Identity.Id);
                Assert.Equal("Call back after bloods", update.Note.Message.Segments.Texts.Value.Single().Text);
            }
        }

        // A note on a ticket that is done is refused; the thread gets nothing new.
        [Fact]
        public async Task OfflineStubHubRefusesANoteOnADoneTicket()
        {
            var (web, api, factory) = _Offline();
            using (factory)
            {
                var hub = factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddNote) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var summary = await _AddNoteTicket(web, api, "First note");
                await _Post(web, api, api.PatientThreadMarkTicketDone, new PatientTicketMarkDone { OrganisationId = 1, TicketIdentity = summary.Identity });
                var pushed = new List<PatientThreadItemUpdate>();
                hub.On<PatientThreadItemUpdate>(nameof(IPracticeHubDesktopClient.OnPatientThreadItemChanged), pushed.Add);

                var response = await _Post(web, api, api.PatientThreadAddNote, new PatientTicketNoteCreate
                {
                    OrganisationId = 1, PatientId = _patient, TicketIdentity = summary.Identity, Segments = _Text("Too late")
                });

                Assert.False((await JSONHelpers.GetBody<PatientThreadTicketCommandResult>(response)).IsSuccess);
                Assert.Empty(pushed);
            }
        }

        // A note added to a conversation the server holds for the patient reaches the
        // (stub) server, and the service loads the conversation with both notes into the
        // patient's thread.
        [Fact]
        public async Task AddingANoteSendsItAndLoadsThePatientsConversationWithIt()
        {
            var (service, web, api, factory, _) = _Service();
            using (factory)
            {
                var hub = factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddNote) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var pushed = new List<PatientThreadItemUpdate>();
                hub.On<PatientThreadItemUpdate>(nameof(IPracticeHubDesktopClient.OnPatientThreadItemChanged), pushed.Add);
                var summary = await _AddNoteTicket(web, api, "Call back after bloods");
                var patient = await service.GetCreatePatientThreadPatient(PatientIdentityMapper.MapToPatientId(_patient));
                var identity = new Entities.PatientTicketIdentity(patient.Key, new Entities.TicketIdentity(Entities.TicketIdentity.IdentityType.Note, summary.Identity.Id));

                var added = await service.AddNote(identity, ImmutableArray.Create<Entities.NoteSegment>(new Entities.NoteTextSegment("Bloods fine")));

                Assert.Equal(identity.TicketIdentity, added);
                Assert.Contains(pushed, x => x.TicketSummary.Identity.Id == summary.Identity.Id && x.Note?.Message.Segments.Texts.Value.Single().Text == "Bloods fine");
                var loaded = await service.GetObservableTicket(identity).FirstAsync().ToTask();
                Assert.Equal(new[] { "Call back after bloods", "Bloods fine" },
                    loaded.Ticket.Items.OfType<Entities.PatientThreadNote>().Select(x => x.Message.Segments.OfType<Entities.NoteTextSegment>().Single().Text));
            }
        }

        // Changing the done state closes an open conversation and reopens a closed one, on the
        // server and in the loaded conversation.
        [Fact]
        public async Task ChangingTheDoneStateClosesAnOpenConversationAndReopensAClosedOne()
        {
            var (service, web, api, factory, _) = _Service();
            using (factory)
            {
                factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddNote) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var summary = await _AddNoteTicket(web, api, "Call back after bloods");
                var patient = await service.GetCreatePatientThreadPatient(PatientIdentityMapper.MapToPatientId(_patient));
                var identity = new Entities.PatientTicketIdentity(patient.Key, new Entities.TicketIdentity(Entities.TicketIdentity.IdentityType.Note, summary.Identity.Id));
                await service.AddNote(identity, ImmutableArray.Create<Entities.NoteSegment>(new Entities.NoteTextSegment("Bloods fine")));

                Assert.True((await service.ChangeTicketDoneState(identity, _ => { })).ServerSuccess);
                Assert.True((await service.GetObservableTicket(identity).FirstAsync()).Ticket.IsTicketDone);
                Assert.True((await service.ChangeTicketDoneState(identity, _ => { })).ServerSuccess);
                Assert.False((await service.GetObservableTicket(identity).FirstAsync()).Ticket.IsTicketDone);
            }
        }

        // Once started, the service takes the signed-in user from the identity; a note for a
        // patient with no conversation yet then opens one on the server, assigned to that user.
        [Fact]
        public async Task AStartedServiceOpensANewConversationAssignedToTheSignedInUser()
        {
            var (service, web, api, factory, identity) = _Service();
            using (factory)
            {
                factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddNote) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                await _AddNoteTicket(web, api, "First note");
                service.Initialise();
                identity.UpdateOrganisationUserStatus(1, OrganisationUserApprovalStatus.Approved, OrganisationUserRole.Member, true);
                await Observable.Interval(TimeSpan.FromMilliseconds(50)).Select(_ => service.GetCurrentUser()).FirstAsync(x => x != null).Timeout(TimeSpan.FromSeconds(10));
                var created = new List<PatientTicketCreate>();
                web.GetObservablePost(api.GetServerUrlFromRoute(api.PatientThreadAddTicket) + "/api/" + api.PatientThreadAddTicket)
                    .Subscribe(x => created.Add(x.DeserializeSafe<PatientTicketCreate>("ticket create")));

                var added = await service.AddNote(Entities.PatientTicketIdentity.LocalEmptyForPatient(PatientKey.Create(PatientIdentityMapper.MapToPatientId(_patient))),
                    ImmutableArray.Create<Entities.NoteSegment>(new Entities.NoteTextSegment("New query")));

                Assert.Equal(Entities.TicketIdentity.IdentityType.Note, added.Type);
                Assert.Equal("u-7", Assert.Single(created).Assignee.UserId);
            }
        }

        // A new conversation needs a matched patient (and a user to assign it to): for the
        // unmatched patient nothing is created. A note the server refuses (its conversation is
        // done) gives no identity.
        [Fact]
        public async Task AddingANoteFailsForAnUnmatchedNewConversationOrADoneOne()
        {
            var (service, web, api, factory, _) = _Service();
            using (factory)
            {
                factory.BuildConnection(new Uri(api.GetServerUrlFromRoute(api.PatientThreadAddNote) + "/practicehub"), Enumerable.Empty<Cookie>(), false);
                var segments = ImmutableArray.Create<Entities.NoteSegment>(new Entities.NoteTextSegment("Too late"));
                Assert.Null(await service.AddNote(Entities.PatientTicketIdentity.LocalEmptyForPatient(PatientKey.UnmatchedPatientKey), segments));

                var summary = await _AddNoteTicket(web, api, "First note");
                await _Post(web, api, api.PatientThreadMarkTicketDone, new PatientTicketMarkDone { OrganisationId = 1, TicketIdentity = summary.Identity });
                var patient = await service.GetCreatePatientThreadPatient(PatientIdentityMapper.MapToPatientId(_patient));
                var identity = new Entities.PatientTicketIdentity(patient.Key, new Entities.TicketIdentity(Entities.TicketIdentity.IdentityType.Note, summary.Identity.Id));

                Assert.Null(await service.AddNote(identity, segments));
            }
        }

        private static async Task<TicketSummary> _AddNoteTicket(MockWebSystemCalls web, IApiConstants api, string text)
        {
            await _Post(web, api, api.PatientThreadUpdatePatient, new UpdatePatientsRequest
            {
                OrganisationId = 1,
                Patients = ImmutableArray.Create(new UpdatePatientsPatient { PatientExternalIdentity = _patient, Gender = "Female" })
            });
            var response = await _Post(web, api, api.PatientThreadAddTicket, new PatientTicketCreate { OrganisationId = 1, PatientId = _patient, Segments = _Text(text) });
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await JSONHelpers.GetBody<TicketSummary>(response);
        }

        private static NoteSegments _Text(string text)
        {
            var segments = NoteSegments.Empty;
            segments.Texts = ImmutableArray.Create(new NoteTextSegment { Order = 1, Text = text });
            return segments;
        }

        private static MutableAppSettings _OfflineSettings() => new MutableAppSettings(
                LocationType.Development, VisionRegion.None, useMockPrincipalSystem: true, organisationAltatecCDB: null,
                isValidationMode: false, defaultEnableInternalValviRelUserTool: false, ImmutableArray<Feature>.Empty,
                isOrgSelectorEnabled: false, artificialRequestDelay: null, useRealChainServer: false, installUpdater: false,
                blockMultipleChainInstances: false, isPracticeGroupsEnabled: false, isPracticeGroupOrgSelectorEnabled: false,
                unifiedInboxUrl: null, valvirelPrNumber: null, mockPrincipalSystem: PrincipalSystemType.Altatec,
                enableTandemLocalTestingMode: false, useLeastStableWebView2Version: false);

        private static (MockWebSystemCalls, IApiConstants, StubHubConnectionFactory) _Offline()
        {
            var settings = _OfflineSettings();
            var web = new MockWebSystemCalls(new SystemCalls(), settings);
            var api = new ApiConstants();
            return (web, api, new StubHubConnectionFactory(new SchedulerProvider(settings), null, null, null, web, api, settings));
        }

        /// <summary>
        /// The patient thread service over the offline web API and stub hubs, with the signed-in
        /// user and the organisation (1) that the organisation sync would set, and the
        /// mock ALTATEC system that SyncServicesTests initialises. The services the load, add-note
        /// and start paths reach are the program's own; the others (workflow, templates,
        /// record-write trackers, push log) are left out.
        /// </summary>
        private static (PatientThreadService, MockWebSystemCalls, IApiConstants, StubHubConnectionFactory, IdentityService) _Service()
        {
            const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            var settings = _OfflineSettings();
            var systemCalls = new SystemCalls();
            var schedulers = new SchedulerProvider(new NoDelaySimulator());
            var web = new MockWebSystemCalls(systemCalls, settings);
            var api = new ApiConstants();
            var cookies = new RegistryCookieStore(new AuthHelper(), api);
            var apiClient = new ApiClient(schedulers, new ChainContext(), api, systemCalls, web, cookies,
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
            var identity = new IdentityService(schedulers, apiClient, new InterChainProcessService(systemCalls), new RegistryPersistence(), systemCalls);
            web.RegisterRequestHandler<Valvirel.Account.PublicDto.LoginWithPasswordlessRequest, Valvirel.Account.PublicDto.LoginResult>(
                new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape(api.AccountApiLoginWithPasswordless) + "$"),
                (url, match, req) => Task.FromResult(new Valvirel.Account.PublicDto.LoginResult { ValviRelUserId = "u-7", FullName = "Dr Jones", Email = req.Email }), null);
            Assert.True(identity.LoginWithPasswordless("jones@example.org", "token", PasswordlessType.MagicLink).Result);
            identity.UpdateOrganisationDefinition(OrganisationIdentity.FromId(1));
            var clinical = (dynamic)typeof(SyncServicesTests).GetMethod("_InitialisedClinicalSystem", hidden).Invoke(null,
                new[] { Activator.CreateInstance(typeof(SyncServicesTests).GetNestedType("TestSystemCalls", System.Reflection.BindingFlags.NonPublic)) });
            ClinicalSystemProvider clinicalSystem = clinical.Item1;
            PatientProvider patients = clinical.Item2;
            var hubs = new StubHubConnectionFactory(schedulers, identity, clinicalSystem, patients, web, api, settings);
            var hub = new OrganisationClient(schedulers, systemCalls, cookies, api, hubs, identity, new RegistryPersistence(), settings);
            var service = new PatientThreadService(schedulers, hub, identity, clinicalSystem, patients, systemCalls, apiClient, settings, null,
                new MedicalCodeProvider(null), new RegistryPersistence(), null, null, null,
                new OrganisationMembershipProvider(apiClient, schedulers, identity), new WriteToRecordOrchestrator(patients), null, null,
                new UserActivityService(schedulers, new valviRel.ServiceLayer.Services.UserActivityDectector(), systemCalls));
            return (service, web, api, hubs, identity);
        }

        private static Task<HttpResponseMessage> _Post<T>(MockWebSystemCalls web, IApiConstants api, string route, T body) =>
            web.PostAsync(api.GetServerUrlFromRoute(route) + "/api/" + route, JSONHelpers.SerializeSimpleToRequestContent(body));
            // A clinician's message in a conversation, saved to the record, reaches the mock
        // principal system's record with its code, the outside-agency comment and its text.
        [Fact]
        public async Task SavingAConversationItemFilesItsCodeAndTextInThePatientsRecord()
        {
            FileRecordParams written = null;
            var result = await _ConversationWriter(x => written = x).WriteConversationItemsToRecord(OrgId.Create(54321), _RecordPatient(),
                new[] { OtherConceptIds.SMSSentToPatient }, new TicketIdentity { Id = "t1" }, _Message("Bloods normal,\r\n\r\nno action", "bloods.pdf"), false);

            Assert.True(result.Success);
            Assert.Contains("SMS text message sent to patient", written.XML);
            Assert.Contains("Sent to outside agency through Valvirel", written.XML);
            Assert.Contains("Bloods normal,\nno action\nAttachments:\n\tbloods.pdf", written.XML);
        }

        // A patient with no identity in the principal system is refused before anything is
        // written; a write the principal system does not confirm is reported as failed.
        [Fact]
        public async Task SavingAConversationItemFailsWithNoPatientOrAnUnconfirmedWrite()
        {
            FileRecordParams written = null;
            var unknown = await _ConversationWriter(x => written = x).WriteConversationItemsToRecord(OrgId.Create(54321), PatientKey.UnmatchedPatientKey,
                Array.Empty<string>(), null, _Message("Hello"), false);
            Assert.Equal(WriteToRecordError.ValidationFailed, unknown.Error);
            Assert.Null(written);

            var unconfirmed = await _ConversationWriter(x => written = x, draw: 1).WriteConversationItemsToRecord(OrgId.Create(54321), _RecordPatient(),
                Array.Empty<string>(), null, _Message("Hello"), false);
            Assert.Equal(WriteToRecordError.WriteFailed, unconfirmed.Error);
            Assert.NotNull(written);
        }

        // An attachment the server cannot give (offline, it has none) stops the save: the note is
        // reported as possibly stale and nothing reaches the record.
        [Fact]
        public async Task SavingAConversationItemWithAnAttachmentThatCannotBeFetchedWritesNothing()
        {
            FileRecordParams written = null;
            var result = await _ConversationWriter(x => written = x).WriteConversationItemsToRecord(OrgId.Create(54321), _RecordPatient(),
                Array.Empty<string>(), new TicketIdentity { Id = "t1" }, _Message("See letter", "letter.pdf"), true);

            Assert.Equal(WriteToRecordError.NoteMightBeStale, result.Error);
            Assert.Null(written);
        }

        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => valviRel.ServiceLayer.Entities.ApplicationContext.CreateChain(new Version(1, 2), null, "machine");
        }

        private static PatientKey _RecordPatient() => PatientKey.Create(new PatientIdentity(new AltatecId(54321, 10179)));

        private static MessageConversationItem _Message(string text, string attachment = null) => new()
        {
            Id = "m1", CreatedAt = DateTimeOffset.Now, CreatedBy = new UserCreator { Id = "u1", WorkspaceId = "54321" },
            Notifications = Array.Empty<Notification>(),
            Content = attachment == null ? new SimpleMessageContent { Message = text }
                : new LinkedMessageContent { Message = text, LinkedItems = ImmutableArray.Create<LinkedItem>(new AttachmentLinkedItem { Id = "a1", Description = attachment }) },
            ReadBy = Array.Empty<ReadingUser>(), IntegrationActions = Array.Empty<IntegrationAction>()
        };

        /// <summary>
        /// The write-to-record classes as CompositionRoot joins them, over the patient provider and
        /// the mock principal system that SystemProviderTests builds (its draw decides whether the
        /// mock confirms the write), with the web API offline; the code lookup asks that web API
        /// for the codes that are not built in.
        /// </summary>
        private static ConversationItemWriteToRecordOrchestrator _ConversationWriter(Action<FileRecordParams> fnOnWrite, int draw = 2)
        {
            var (patients, systemCalls, apiClient, _, codes) = _RecordWriters(fnOnWrite, draw);
            return new ConversationItemWriteToRecordOrchestrator(new WriteToRecordOrchestrator(patients),
                systemCalls, new AttachmentConsultationItemFactory(apiClient, new ImageResizerService(systemCalls)), codes);
        }

        private static (PatientProvider patients, SystemCalls systemCalls, ApiClient apiClient, MockWebSystemCalls web, MedicalCodeProvider codes) _RecordWriters(Action<FileRecordParams> fnOnWrite, int draw)
        {
            const System.Reflection.BindingFlags hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            var systemCalls = (SystemCalls)Activator.CreateInstance(typeof(SystemProviderTests).GetNestedType("TestOutputSystemCalls", System.Reflection.BindingFlags.NonPublic));
            systemCalls.GetType().GetProperty("Draw").SetValue(systemCalls, draw);
            var constants = new ApiConstants();
            var web = new MockWebSystemCalls(systemCalls, FixedWebSystemCallsSettings.Instance);
            var apiClient = new ApiClient(new SchedulerProvider(new NoDelaySimulator()), new ChainContext(), constants, systemCalls, web,
                new RegistryCookieStore(new AuthHelper(), constants),
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
            var codes = new MedicalCodeProvider(new CachedWebSnomedCodeLoader(apiClient));
            var apis = (PrincipalSystemApiProvider)typeof(SystemProviderTests).GetMethod("_PrincipalSystemApis", hidden).Invoke(null, new object[] { null, fnOnWrite, systemCalls, codes });
            return (new PatientProvider(apis, new PatientDemographicsCache(systemCalls)), systemCalls, apiClient, web, codes);
        }

        // The outcome chosen for a conversation is saved to the record as a comment coded
        // with the outcome's SNOMED concept, which is looked up on the server.
        [Fact]
        public async Task SavingAConversationOutcomeFilesItsSnomedCodedCommentInTheRecord()
        {
            FileRecordParams written = null;
            var (patients, systemCalls, apiClient, web, codes) = _RecordWriters(x => written = x, 2);
            var lookedUp = new List<string>();
            web.RegisterRequestHandler<System.Reactive.Unit, SnomedCodeFull>(new System.Text.RegularExpressions.Regex(new ApiConstants().GetSnomedCodeByConceptId + "/(\\d+)$"),
                (_, match, _) => { lookedUp.Add(match.Groups[1].Value); return Task.FromResult(new SnomedCodeFull { ConceptId = match.Groups[1].Value, Term = "Home visit", DescriptionId = "d1" }); }, null);
            var writer = new PatientThreadWriteToRecordOrchestrator(new WriteToRecordOrchestrator(patients), systemCalls,
                new PatientThreadConsultationItemMapper(codes, systemCalls, new AttachmentConsultationItemFactory(apiClient, new ImageResizerService(systemCalls))), codes);
            var outcome = new Entities.PatientThreadStateChange("s1", new DateTimeOffset(2026, 3, 2, 9, 0, 0, TimeSpan.Zero), new Entities.PatientThreadContentStateChange(false,
                default, default, Entities.PatientThreadContentStateChange.EventType.OutcomeSelected, null, null, "Home visit:Follow up"));

            var result = await writer.WriteItemsToRecord(OrgId.Create(54321), _RecordPatient(), new[] { outcome }, false, Array.Empty<string>(), null);

            Assert.True(result.Success);
            Assert.Equal(new[] { SnomedCodes.Procedure.HomeVisit }, lookedUp);
            Assert.Contains("Patient Outcome Home visit saved on 02/03/2026", written.XML);
            Assert.Contains("439708006", written.XML);
        }

        // In the Sent folder a conversation holding an app message and a later email shows
        // the email, the latest message sent.
        [Fact]
        public void SentFolderShowsTheLatestOfAnAppMessageAndAnEmail()
        {
            var sent = Entities.PatientThreadContentMessage.MessageDeliveryStatus.Sent;
            var unwritten = Entities.PatientThreadContentMessage.MedicalRecordWriteStatus.Unknown;
            var app = new Entities.PatientThreadNhsAppMessage("a1", new DateTimeOffset(2026, 3, 2, 9, 0, 0, TimeSpan.Zero),
                new Entities.PatientThreadContentNhsAppMessage(null, "Your results are ready.", sent, null, null, unwritten));
            var email = new Entities.PatientThreadEmail("e1", new DateTimeOffset(2026, 3, 2, 11, 0, 0, TimeSpan.Zero),
                new Entities.PatientThreadContentEmail(null, "Please book a review.", sent, null, null, "ann@example.org", unwritten));
            var identity = new Entities.TicketIdentity(Entities.TicketIdentity.IdentityType.NhsAppMessage, "a1");
            var ticket = Entities.PatientThreadTicket.CreateDistinctAndOrdered(identity, null, null, null, null, null,
                ImmutableArray.Create(Entities.PatientThreadTicketItem.CreateNhsAppMessage(identity, app), Entities.PatientThreadTicketItem.CreatePatientEmail(identity, email)), true);

            var summary = ticket.GetCachedSummary(new Entities.PatientThreadFolderIdentity(null, ImmutableArray<string>.Empty, Entities.FolderViewType.Sent),
                Entities.PatientThreadPatient.CreateEmptyFromKey(null), null);

            Assert.Same(email, summary.DisplayItem);
        }

        // A user's Done folder holds the done note tickets that user started, whoever is
        // looking: the current user's own note ticket shows in their Done folder, not a colleague's.
        [Fact]
        public void UserDoneFolderHoldsTheNoteTicketsOfTheFoldersUserNotTheViewers()
        {
            var me = new Entities.PatientThreadUser("u-1", "Dr Jones", "jones@surgery.example");
            var note = new Entities.PatientThreadNote("n1", new DateTimeOffset(2026, 3, 2, 9, 0, 0, TimeSpan.Zero), new Entities.PatientThreadContentNote(me, true,
                ImmutableArray<Entities.NoteSegment>.Empty, false, ImmutableArray<Entities.NoteUserState>.Empty, ImmutableArray<Entities.NoteUserGroupState>.Empty));
            var identity = new Entities.TicketIdentity(Entities.TicketIdentity.IdentityType.Note, "n1");
            var ticket = Entities.PatientThreadTicket.CreateDistinctAndOrdered(identity, null, true, null, null, null,
                ImmutableArray.Create(new Entities.PatientThreadTicketItem(identity, null, true, null, null, null, note)), true);
            Entities.TicketSummaryItem DoneOf(string userId) => ticket.GetCachedSummary(new Entities.PatientThreadFolderIdentity(userId, ImmutableArray<string>.Empty, Entities.FolderViewType.UserDone),
                Entities.PatientThreadPatient.CreateEmptyFromKey(null), me);

            Assert.Same(note, DoneOf("u-1").DisplayItem);
            Assert.Null(DoneOf("u-2"));
        }

        // A message from a scribe consultation keeps that mark when its record write status
        // is updated after a save, so a later save still files it as from the scribe consultation.
        [Fact]
        public void UpdatingTheRecordWriteStatusKeepsTheScribeConsultationMark()
        {
            var at = new DateTimeOffset(2026, 3, 2, 9, 0, 0, TimeSpan.Zero);
            var sent = Entities.PatientThreadContentMessage.MessageDeliveryStatus.Sent;
            var unwritten = Entities.PatientThreadContentMessage.MedicalRecordWriteStatus.Unknown;
            var written = Entities.PatientThreadContentMessage.MedicalRecordWriteStatus.Success;

            var sms = new Entities.PatientThreadSMS("s1", at, new Entities.PatientThreadContentSMS(null, "Hello", sent, null, null, "07700900123", unwritten), true).WithWriteToRecordStatus(written);
            var email = new Entities.PatientThreadEmail("e1", at, new Entities.PatientThreadContentEmail(null, "Hello", sent, null, null, "ann@example.org", unwritten), true).WithWriteToRecordStatus(written);
            var app = new Entities.PatientThreadNhsAppMessage("a1", at, new Entities.PatientThreadContentNhsAppMessage(null, "Hello", sent, null, null, unwritten), true).WithWriteToRecordStatus(written);

            Assert.True(sms.IsFromScribeConsultation && email.IsFromScribeConsultation && app.IsFromScribeConsultation);
            Assert.Equal(written, email.Message.WriteStatus);
        }
    }
}
