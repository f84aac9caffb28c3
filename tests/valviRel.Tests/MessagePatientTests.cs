using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.PatientMessaging.PublicDto;
using valviRel.Domain;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Xunit;
using ApplicationContext = valviRel.ServiceLayer.Entities.ApplicationContext;
using Feature = valviRel.Shared.Classes.Feature;
using MessagePatientState = valviRel.ServiceLayer.Entities.MessagePatientState;
using PrincipalSystemType = valviRel.Domain.PrincipalSystemType;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;

namespace valviRel.Tests
{
    /// <summary>
    /// Messaging a patient through MessagePatientService, MessageTemplateService and the workflow state, joined
    /// as CompositionRoot joins them in offline mode (MockWebSystemCalls and the stub hubs).
    /// </summary>
    public class MessagePatientTests
    {
        // An SMS written for the patient of the session reaches the server with the patient's
        // number and the text; the stub server answers with the queued message.
        [Fact]
        public async Task ComposedSmsIsSentToTheServerForThePatient()
        {
            using var o = await new Offline().Start();
            var posted = o.Web.GetObservablePost(o.Url(o.Api.PatientMessageController)).Replay();
            posted.Connect();
            var message = await o.ComposeSms("Your blood results are normal.");

            var result = await o.Service.SendMessages(o.Session, TicketIdentity.LocalEmptyForPatient, AnalyticPropertyValue.AppOrigin.Desktop, null);

            Assert.True(result.Success, result.Error);
            var request = JSONHelpers.DeserializeSafeIgnoreCase<PatientMessageRequest>(await posted.FirstAsync().ToTask(), "request", null);
            Assert.Equal("07700900123", request.MobileNumber);
            Assert.Equal("Your blood results are normal.", request.Messages.Value.Single().MessageBody);
            Assert.Equal(message.Id, request.Messages.Value.Single().ClientMessageId);
        }

        // Choosing a template from the list the server gives puts its text in the message.
        [Fact]
        public async Task ChoosingATemplateFillsTheMessage()
        {
            using var o = await new Offline().Start();
            o.Web.RegisterRequestHandler<Unit, ImmutableArray<MessageTemplateResponse>>(
                new Regex(Regex.Escape(o.Api.MessageTemplateController) + "/1/user$"),
                (url, match, req) => Task.FromResult(ImmutableArray.Create(new MessageTemplateResponse { Id = "7", Title = "Bloods", Body = "Please book a blood test." })),
                null);
            await o.State(_ => true);

            var templates = await o.Service.GetObservableMessagePatientTemplates().FirstAsync(x => x.Any(t => t.Title == "Bloods")).Timeout(TimeSpan.FromSeconds(20));
            o.Service.ApplyPatientMessageTemplate(o.Session, templates.Single(t => t.Title == "Bloods"), null);

            var state = await o.State(x => x.MessagesState.ScheduledMessages.Any(m => m.MessageBody.Contains("Please book a blood test.")));
            Assert.Equal("Bloods", state.MessagesState.SelectedMessageTemplate.Title);
        }

        // A Florey questionnaire chosen from the server's list enrols the patient: the enrolment
        // request names the questionnaire's condition and the patient's number.
        [Fact]
        public async Task ChosenFloreyQuestionnaireEnrolsThePatient()
        {
            using var o = await new Offline().Start();
            o.Settings.UpdateFeatures(ImmutableArray.Create(new Feature(FeatureName.Florey, true)));
            var conditionId = Guid.NewGuid();
            o.Web.RegisterRequestHandler<Unit, FloreyTemplatesResponse>(new Regex(Regex.Escape(o.Api.FloreyTemplatesController)),
                (url, match, req) => Task.FromResult(new FloreyTemplatesResponse
                {
                    Groups = ImmutableArray.Create(FloreyMessageGroup.Create(ImmutableArray.Create(new Valvirel.PatientMessaging.PublicDto.FloreyMessageTemplate
                    {
                        Id = conditionId, Title = "Asthma review", TemplateBody = "Please tell us how your asthma has been.",
                        Availability = FloreyAvailabilityState.Available, Type = FloreyProductType.Standard
                    }), "Long term conditions"))
                }), null);
            var posted = o.Web.GetObservablePost(o.Url(o.Api.FloreyEnrolmentController)).Replay();
            posted.Connect();
            await o.ComposeSms("Hello");

            var florey = (await o.Service.GetObservableFloreyTemplates().FirstAsync(x => x.Length > 0).Timeout(TimeSpan.FromSeconds(20))).Single();
            o.Service.SelectFloreyTemplate(o.Session, florey);
            await o.State(x => x.FloreyState.SelectedFloreyTemplate?.Id == florey.Id);
            var result = await o.Service.SendFloreyMessage(o.Session, TicketIdentity.LocalEmptyForPatient, AnalyticPropertyValue.AppOrigin.Desktop, null);

            Assert.True(result.Success, result.Error);
            var request = JSONHelpers.DeserializeSafeIgnoreCase<valviRel.Shared.DTO.FloreyEnrolmentRequest>(await posted.FirstAsync().ToTask(), "request", null);
            Assert.Equal(conditionId, request.ConditionId);
            Assert.Equal("07700900123", request.MobileNumber);
            Assert.Contains("Please tell us how your asthma has been.", request.TextMessageBody);
        }

        // A video consultation invite is sent through the one-way send: the server gets the text,
        // and the summary then tells the clinician the link went to the patient.
        [Fact]
        public async Task VideoConsultInviteIsSentAndSummarised()
        {
            using var o = await new Offline().Start();
            var posted = o.Web.GetObservablePost(o.Url(o.Api.PatientVideoConsultController)).Replay();
            posted.Connect();
            await o.ComposeSms("Hello");

            o.Service.UpdateVideoConsultTextMessageBody(o.Session, "Please join the video call at 3pm.");
            o.Service.UpdateVideoConsultIsDesktopConsultation(o.Session, true);
            await o.State(x => x.VideoConsultState.MessageBody == "Please join the video call at 3pm.");
            var result = await o.Service.SendVideoConsultMessage(o.Session, TicketIdentity.LocalEmptyForPatient);

            Assert.True(result.Success, result.Error);
            var request = JSONHelpers.DeserializeSafeIgnoreCase<PatientVideoConsultRequest>(await posted.FirstAsync().ToTask(), "request", null);
            Assert.Equal("Please join the video call at 3pm.", request.MessageBody);
            Assert.Null(request.ClinicianMobileNumber);
            Assert.StartsWith("Video link sent to Ann", o.Service.GetSummaryText(o.Session).Title);
        }

        // An empty message is refused before anything reaches the server, and a server error comes
        // back as a failed send.
        [Fact]
        public async Task EmptyMessageAndServerErrorFailTheSend()
        {
            using var o = await new Offline(failingServer: true).Start();
            var posted = o.Web.GetObservablePost(o.Url(o.Api.PatientMessageController)).Replay();
            posted.Connect();

            await o.ComposeSms("");
            var empty = await o.Service.SendMessages(o.Session, TicketIdentity.LocalEmptyForPatient, AnalyticPropertyValue.AppOrigin.Desktop, null);
            Assert.False(empty.Success);
            Assert.Equal(0, await posted.TakeUntil(Observable.Timer(TimeSpan.FromMilliseconds(200))).Count());

            await o.ComposeSms("See you on Monday.");
            var error = await o.Service.SendMessages(o.Session, TicketIdentity.LocalEmptyForPatient, AnalyticPropertyValue.AppOrigin.Desktop, null);
            Assert.False(error.Success);
            Assert.NotEmpty(error.Error);
        }

        /// <summary>
        /// The patient messaging services over the offline server, with one session for a patient of
        /// organisation 1, begun as the patient thread begins an SMS session.
        /// </summary>
        private sealed class Offline : IDisposable
        {
            public readonly MockWebSystemCalls Web;
            public readonly MutableAppSettings Settings;
            public readonly ApiConstants Api = new ApiConstants();
            public readonly MessagePatientService Service;
            public readonly SessionKey Session = new SessionKey(Guid.NewGuid());
            private readonly StubHubConnectionFactory _hubs;
            private readonly ApiClient _apiClient;
            private readonly PatientIdentity _patient = new PatientIdentity(new NhsNumber("9434765919"));
            private readonly OrganisationIdentity _organisation = new OrganisationIdentity(1, "A81001", "Riverside Surgery", null, null, null);
            private readonly WorkflowStateHelper _workflow;
            private readonly SystemContext _context;
            private readonly MessageTemplateService _templates;
            private readonly IdentityService _identity; public MessageTemplateService Templates => _templates;

            public Offline(bool failingServer = false)
            {
                var settings = Settings = new MutableAppSettings(
                    LocationType.Development, VisionRegion.None, useMockPrincipalSystem: true, organisationAltatecCDB: null,
                    isValidationMode: false, defaultEnableInternalValviRelUserTool: false, ImmutableArray<Feature>.Empty,
                    isOrgSelectorEnabled: false, artificialRequestDelay: null, useRealChainServer: false, installUpdater: false,
                    blockMultipleChainInstances: false, isPracticeGroupsEnabled: false, isPracticeGroupOrgSelectorEnabled: false,
                    unifiedInboxUrl: null, valvirelPrNumber: null, mockPrincipalSystem: PrincipalSystemType.Altatec,
                    enableTandemLocalTestingMode: false, useLeastStableWebView2Version: false);
                var systemCalls = new SystemCalls();
                var schedulers = new SchedulerProvider(settings);
                Web = new MockWebSystemCalls(systemCalls, settings);
                if (failingServer)
                {
                    Web.RegisterRequestHandler<PatientMessageRequest, SendAdviceResult>(new Regex(Regex.Escape(Api.PatientMessageController) + "$"),
                        (url, match, req) => Task.FromException<SendAdviceResult>(new Exception("Server unavailable")), null);
                }

                var cookies = new RegistryCookieStore(new AuthHelper(), Api);
                var apiClient = _apiClient = new ApiClient(schedulers, new ChainContext(), Api, systemCalls, Web, cookies,
                    new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(Web, systemCalls)),
                    Enumerable.Empty<IHeaderMutator>());
                var persistence = new RegistryPersistence();
                var identity = _identity = new IdentityService(schedulers, apiClient, new InterChainProcessService(systemCalls), persistence, systemCalls);
                Web.RegisterRequestHandler<Valvirel.Account.PublicDto.LoginWithPasswordlessRequest, Valvirel.Account.PublicDto.LoginResult>(
                    new Regex(Regex.Escape(Api.AccountApiLoginWithPasswordless) + "$"),
                    (url, match, req) => Task.FromResult(new Valvirel.Account.PublicDto.LoginResult { ValviRelUserId = "u-7", FullName = "Dr Grey", Email = req.Email }), null);

                // The practice hub connecting starts the stub server's thread model, which answers the sends.
                _hubs = new StubHubConnectionFactory(schedulers, identity, null, null, Web, Api, settings);
                _hubs.BuildConnection(new Uri(Api.GetServerUrlFromRoute(Api.PatientMessageController) + "/practicehub"), Enumerable.Empty<System.Net.Cookie>(), false);
                var organisationClient = new OrganisationClient(schedulers, systemCalls, cookies, Api, _hubs, identity, persistence, settings);
                var medicalCodes = new MedicalCodeProvider(new CachedWebSnomedCodeLoader(apiClient));
                var workflow = new WorkflowStateHelper(new WorkflowModelFactory(), new WorkflowModelRepository(),
                    new ConsultationStateFactory(systemCalls, new SmartDelayService(), medicalCodes));
                _templates = new MessageTemplateService(schedulers, apiClient, new OrganisationWebChangeService(schedulers, organisationClient, identity), identity, settings);
                Service = new MessagePatientService(schedulers, workflow, systemCalls, identity, medicalCodes, settings, _templates,
                    new FloreyEnrolmentService(apiClient, workflow, settings, identity, systemCalls), apiClient, persistence,
                    clinicalSystemProvider: null, organisationClient);

                var patient = new PatientDemographics(_patient,
                    NameData.CreateFromPrincipalSystem("Mrs", "Ann", "Smith", "Ann"), new DateTime(1980, 5, 1), Gender.Female, ContactDetails.Empty, isRegistered: true);
                _workflow = workflow;
                _context = new SystemContext(UserIdentity.Empty, _organisation, null, true, patient,
                    LazyHelper.CreateEager(ConsentRecord.CreateEmptyCouldNotLoad), "Dr Grey", ClinicianPreferences.Default);
            }

            /// <summary>
            /// The clinician signs in with a magic link and works in organisation 1; then the SMS
            /// session for the patient begins, as the patient thread begins it.
            /// </summary>
            public async Task<Offline> Start()
            {
                Assert.True(await _identity.LoginWithPasswordless("grey@example.org", "token", PasswordlessType.MagicLink));
                _identity.UpdateOrganisationDefinition(_organisation);
                _identity.UpdateOrganisationUserStatus(1, OrganisationUserApprovalStatus.Approved, OrganisationUserRole.Member, true);
                Assert.NotNull(_workflow.GetCreateConsultationState(Session, _context));
                return this;
            }

            public string Url(string route) => Api.GetServerUrlFromRoute(route) + "/api/" + route;

            public Task<MessagePatientState> State(Func<MessagePatientState, bool> fnIsReady) =>
                Service.GetObservableMessagePatientState(Session).FirstAsync(fnIsReady).Timeout(TimeSpan.FromSeconds(20)).ToTask();

            /// <summary>Types the patient's mobile number and the text of the one message, as the compose screen does.</summary>
            public async Task<valviRel.ServiceLayer.Entities.AdviceMessage> ComposeSms(string text)
            {
                // Opening the patient pushes their details to the server, as the patient thread does.
                await _apiClient.PatientThreadUpdatePatientWithResponse(new Valvirel.Ticket.PublicDto.UpdatePatientsRequest
                {
                    OrganisationId = 1,
                    Patients = ImmutableArray.Create(new Valvirel.Ticket.PublicDto.UpdatePatientsPatient { PatientExternalIdentity = _patient.ToPatientExternalIdentityDto() })
                });
                Service.UpdateMobileNumber(Session, "07700900123");
                var message = (await State(x => x.MessagesState.ScheduledMessages.Length == 1)).MessagesState.ScheduledMessages.Single();
                Service.UpdateSingleMessageBody(Session, message.Id, text);
                await State(x => x.MessagesState.ScheduledMessages.Single().MessageBody == text);
                return message;
            }

            public void Dispose()
            {
                Service.Dispose();
                _templates.Dispose();
                _hubs.Dispose();
            }
        }


        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => ApplicationContext.CreateChain(new Version(1, 2), null, "machine");
        }
    }
}

