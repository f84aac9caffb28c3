using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Concurrency;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.Dictation.Dto;
using valviRel.ServiceLayer.Services.Dictation.MessageHandlers;
using valviRel.ServiceLayer.Services.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Handlers.Query;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services.Validation;
using valviRel.ServiceLayer.Services.WriteToRecord;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Services;
using Valvirel.Ticket.PublicDto;
using Valvirel.Ticket.PublicDto.Conversations;
using valviRel.ServiceLayer.Services.Webview;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Attachments;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.SystemProvider.Mock;
using Xunit;

namespace valviRel.Tests
{
    /// <summary>
    /// Linked browser session and dictation. A handler's replies reach the page
    /// the way ValvirelWebMessageProcessor joins them: through the subscription cache the
    /// SubscriptionCacheFactory builds over the outbound subject, serialised for the page.
    /// </summary>
    public class LinkedBrowserTests
    {
        private const int _workspaceId = 7;

        // The page asks for a patient's communication consent and gets the record's answer.
        [Fact]
        public void ConsentQueryAnswersThePageWithTheRecordsSmsAndEmailConsent()
        {
            var requestId = Guid.NewGuid();
            var patient = PatientExternalIdentityDto.FromSingleId(new PatientExternalIdDto { Type = PatientExternalIdDto.IdType.NhsNumber, Value = "9434765919" });
            var handler = new QueryPatientCommunicationConsentHandler(requestId, _workspaceId, new ImmediateSchedulers(), new ConsentOnlyPatientProvider(), patient);

            var reply = Assert.Single(_Run(handler, requestId));

            Assert.True(reply.Success);
            Assert.Equal(requestId, reply.RequestId);
            Assert.True(reply.QueryPatientCommunicationConsent.SmsConsent.HasConsented);
            Assert.False(reply.QueryPatientCommunicationConsent.EmailConsent.HasConsented);
            var json = reply.SerializeCamelCaseAndStringEnums();
            Assert.Contains("\"requestType\":\"QueryPatientCommunicationConsent\"", json);
            Assert.Contains("\"smsConsent\":{\"hasConsented\":true", json);
        }

        // Error path: a type the desktop does not know gets an invalid-input reply for its request.
        [Fact]
        public void UnknownMessageTypeGetsAnInvalidInputReplyForItsRequest()
        {
            var requestId = Guid.NewGuid();
            var handler = new RequestNotSupportedHandler(requestId, _workspaceId, "QueryNoSuchThing", new ImmediateSchedulers());

            var reply = Assert.Single(_Run(handler, requestId));

            Assert.False(reply.Success);
            Assert.Equal(requestId, reply.RequestId);
            Assert.Equal(WebToNativeMessageType.UnknownRequestType, reply.RequestType);
            Assert.Equal(ErrorType.InvalidInput, reply.Error.Type);
            Assert.Contains("QueryNoSuchThing", reply.Error.Message);
        }

        // Dictation's transcript is pasted into the application in front; an empty one is not.
        [Fact]
        public void DictationTranscriptIsPastedAndAnEmptyOneIsSkipped()
        {
            var systemCalls = new ClipboardSystemCalls();
            var handler = new TranscriptMessageHandler(systemCalls);

            handler.HandleMessage(new DictationTranscriptCommand { Transcript = "Chest clear, no wheeze." }).Wait();
            handler.HandleMessage(new DictationTranscriptCommand()).Wait();

            Assert.Equal(new[] { "Chest clear, no wheeze." }, systemCalls.Pasted);
        }

        // The webviews' WebView2 check: an installed runtime whose library gives no usable version
        // needs repair; with no runtime either, WebView2 counts as missing instead.
        [Fact]
        public void WebView2WithAnInstalledRuntimeButNoUsableLibraryNeedsRepairNotInstall()
        {
            var brokenLibrary = new Webview2VersionDetails(Webview2InstallationType.User, "120.0", Webview2LibraryInstallationType.VersionError, "Not found");
            var nothing = new Webview2VersionDetails(Webview2InstallationType.NotInstalled, null, Webview2LibraryInstallationType.NotInstalled, "Not found");
            var tooOld = new Webview2VersionDetails(Webview2InstallationType.Machine, "100.0", Webview2LibraryInstallationType.NotSupported, "100.0");

            Assert.True(brokenLibrary.NeedsRepair);
            Assert.False(brokenLibrary.IsNotInstalledOrSupported);
            Assert.False(nothing.NeedsRepair);
            Assert.True(nothing.IsNotInstalledOrSupported);
            Assert.True(tooOld.IsNotInstalledOrSupported);
        }

        // The page asks to save a clinician's message of a conversation to the record: the
        // ticket is fetched from the (offline) server, matched to the patient, and the message
        // reaches the mock principal system's record.
        [Fact]
        public async Task SavingAConversationItemFromThePageFetchesItsTicketAndWritesItToTheRecord()
        {
            FileRecordParams written = null;
            var result = await _SaveToRecord(_Message("Bloods normal"), x => written = x);

            Assert.True(result.Success);
            Assert.Contains("Bloods normal", written.XML);
        }

        // A message that was sent to the patient is not saved to the record; nothing is written.
        [Fact]
        public async Task SavingAMessageSentToThePatientIsRefused()
        {
            FileRecordParams written = null;
            var toPatient = _Message("Your results are normal") with
            {
                Notifications = new[] { new Notification { Recipient = new PatientRecipient { Id = "p1", PatientNotificationChannel = new SmsPatientNotificationChannel { MobileNumber = "07700900123" } }, Status = new NotificationStatus { DeliveryStatus = DeliveryStatus.Delivered } } }
            };

            var result = await _SaveToRecord(toPatient, x => written = x);

            Assert.Equal(ErrorType.InvalidInput, result.Error);
            Assert.Equal("Cannot save patient messages to record", result.HelperText);
            Assert.Null(written);
        }

        private static MessageConversationItem _Message(string text) =>
            (MessageConversationItem)typeof(PatientThreadTests).GetMethod("_Message", _hidden).Invoke(null, new object[] { text, null });

        /// <summary>
        /// SaveConversationItemsToRecordService as CompositionRoot joins it: the ticket validator
        /// over the API client and the offline web API, whose ticket route answers with a ticket of
        /// patient p1 (the mock ALTATEC patient) holding the message; the conversation writer over
        /// the mock principal system that PatientThreadTests builds.
        /// </summary>
        private static Task<Result<ErrorType>> _SaveToRecord(MessageConversationItem message, Action<FileRecordParams> fnOnWrite)
        {
            var systemCalls = new SystemCalls();
            var constants = new ApiConstants();
            var web = new MockWebSystemCalls(systemCalls, FixedWebSystemCallsSettings.Instance);
            web.RegisterRequestHandler<GetTicketRequest, PatientThreadTicket>(new Regex(Regex.Escape(constants.PatientThreadTicket) + "$"),
                (url, match, request) => Task.FromResult(new PatientThreadTicket
                {
                    TicketSummary = new TicketSummary { Identity = request.TicketIdentity, PatientId = "p1" },
                    ReferencedPatients = ImmutableArray.Create(new PatientThreadPatientDetails { ValviRelId = "p1", PatientExternalIdentity = PatientExternalIdentityDto.FromSingleId(new PatientExternalIdDto { Type = PatientExternalIdDto.IdType.Altatec, Value = "54321,10179" }) }),
                    Items = ImmutableArray.Create(new PatientThreadItemTransport { Type = PatientThreadContentType.Message, ConversationItem = message })
                }), null);
            var apiClient = new ApiClient(new SchedulerProvider(new NoDelaySimulator()),
                (IApplicationContextProvider)Activator.CreateInstance(typeof(PatientThreadTests).GetNestedType("ChainContext", System.Reflection.BindingFlags.NonPublic)),
                constants, systemCalls, web, new RegistryCookieStore(new AuthHelper(), constants),
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
            var writer = (ConversationItemWriteToRecordOrchestrator)typeof(PatientThreadTests).GetMethod("_ConversationWriter", _hidden).Invoke(null, new object[] { fnOnWrite, 2 });

            return new SaveConversationItemsToRecordService(null, writer, new TicketValidator(apiClient)).FetchTicketAndWriteCategorisedItemsToRecord(54321,
                new TicketIdentity { Id = "t1" }, "p1", new[] { (ConversationItemContentType.ConversationItem, message.Id, false) }, false, Array.Empty<string>());
        }

        private const System.Reflection.BindingFlags _hidden = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

        private static List<NativeToWebMessage> _Run(IRequestHandler handler, Guid requestId)
        {
            var outbound = DisposeSafe.CreateSubject<NativeToWebMessage>();
            var replies = new List<NativeToWebMessage>();
            using (outbound.SafeObservable().Subscribe(replies.Add))
            using (var caches = new SubscriptionCacheFactory(new ImmediateSchedulers()).Create(outbound))
            {
                caches.GetSubscriptionCache(handler.MessageType)
                    .CreateAndCacheSubscription(handler.GetObservableMessages(), requestId, handler.MessageType, _workspaceId);
            }
            return replies;
        }

        private class ImmediateSchedulers : IDesktopSchedulerProvider
        {
            public IScheduler ThreadPool => ImmediateScheduler.Instance;
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler WithDelayHandling(IScheduler scheduler) => scheduler;
        }

        private class ClipboardSystemCalls : SystemCalls, ISystemCalls
        {
            public List<string> Pasted { get; } = new List<string>();

            public new bool PasteTextUsingClipboard(string text)
            {
                Pasted.Add(text);
                return true;
            }
        }

        private class Consent : IConsentRecord
        {
            public CommunicationConsent SmsConsent { get; } = CommunicationConsent.LoadSuccessWithoutCodes(true);
            public CommunicationConsent EmailConsent { get; } = CommunicationConsent.LoadSuccessWithoutCodes(false);
        }

        /// <summary>The medical record as far as the consent query reads it.</summary>
        private class ConsentOnlyPatientProvider : IPatientProvider
        {
            public WrappedResult<IConsentRecord> GetConsentRecord(PatientIdentity identifier) => WrappedResult.Create<IConsentRecord>(new Consent());

            public WrappedResult<IPatientDemographics> GetPatientDemographics(PatientIdentity identity) => throw new NotSupportedException();
            public WrappedResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity identifier) => throw new NotSupportedException();
            public WrappedResult<IMedicalRecord> GetMedicalRecord(PatientIdentity identifier) => throw new NotSupportedException();
            public WrappedResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity identifier) => throw new NotSupportedException();
            public Result WriteToRecord(OrganisationData orgData, PatientIdentity patientId, CreateConsultation consultation, bool isBackgroundProcess) => throw new NotSupportedException();
            public Result CancelAppointment(OrganisationData orgData, PatientIdentity patientId, string appointmentId) => throw new NotSupportedException();
            public Result BookAppointment(OrganisationData orgData, PatientIdentity patientId, BookableAppointmentSlot slot, string bookingNote) => throw new NotSupportedException();
            public void RegisterRecentPatient(IPatientDemographics patientDemographics) => throw new NotSupportedException();
            public void OnPatientWorkflowFinished(PatientIdentity identity) => throw new NotSupportedException();
            public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams query) => throw new NotSupportedException();
            public WrappedResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity identity) => throw new NotSupportedException();
            public IObservable<ImmutableList<IPatientDemographics>> GetObservableRecentPatients(bool includeInitial) => throw new NotSupportedException();
            public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity identity) => throw new NotSupportedException();
            public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate) => throw new NotSupportedException();
            public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate) => throw new NotSupportedException();
            public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number) => throw new NotSupportedException();
            public PrincipalSystemFeatureState CanGetAttachments(PatientIdentity patientIdentity) => throw new NotSupportedException();
            public WrappedResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity identity) => throw new NotSupportedException();
            public WrappedResult<Attachment> GetAttachment(PatientIdentity identity, string documentId) => throw new NotSupportedException();
        }
    }
}
