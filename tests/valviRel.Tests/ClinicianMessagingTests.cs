using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using RudderStack;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.ExternalEmail.ConversationList;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.ServiceLayer.Services.Analytics;
using valviRel.ServiceLayer.Updater;
using valviRel.Shared.Classes;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Email;
using Xunit;
using AllowedDomainDto = valviRel.Shared.DTO.AllowedDomain;
using ApplicationContext = valviRel.ServiceLayer.Entities.ApplicationContext;
using Feature = valviRel.Shared.Classes.Feature;

namespace valviRel.Tests
{
    public class ClinicianMessagingTests
    {
        // The secure-address validator fetches the accredited domains and blocked contacts
        // from the server (offline: MockWebSystemCalls) once signed in; an address outside them,
        // or no address at all, is rejected, and a blocked contact matches whatever its case.
        [Fact]
        public async Task SecureEmailValidatorRejectsAnAddressOutsideTheAccreditedDomains()
        {
            var (apiClient, web, constants) = _ApiClientOffline();
            web.RegisterRequestHandler<System.Reactive.Unit, AccreditedEmailDomainsResponse>(new Regex(Regex.Escape(constants.AccreditedEmailDomains) + "$"),
                (url, match, req) => Task.FromResult(new AccreditedEmailDomainsResponse(
                    ImmutableArray.Create(new AllowedDomainDto("surgery.example", true, true)),
                    ImmutableArray.Create(new BlockedContact("noreply@surgery.example")))), null);
            var systemCalls = new TempSystemCalls();
            var validator = new SecureEmailAddressValidator(apiClient, new SchedulerProvider(new NoDelaySimulator()),
                new FileContentManagerFactory(systemCalls), systemCalls, new SecureDomainValidatorShared(), _SignedIn(new BehaviorSubject<AuthorisedUserState>(_Authorised("u-1"))));

            validator.StartPollingForDomains();
            await _WaitFor(() => validator.IsValidSecureEmailAddress("gp@ward.surgery.example"));

            Assert.False(validator.IsValidSecureEmailAddress("gp@freemail.example"));
            Assert.False(validator.IsValidSecureEmailAddress("not an address"));
            Assert.True(validator.IsBlockedEmailAddress(" NoReply@Surgery.example"));
            Assert.False(validator.IsBlockedEmailAddress("gp@ward.surgery.example"));
            validator.Dispose();
        }

        // A search for a misspelt name goes to the server, whose corrected term and
        // matches come back; a blank term lists every contact alphabetically instead, and a
        // failed search gives no contacts under the caller's own term.
        [Fact]
        public async Task ContactSearchTakesTheServersCorrectedTermAndListsAllForABlankOne()
        {
            var smith = new EmailContact("c-1", "smith@surgery.example", "Dr Smith");
            var calls = new List<string>();
            var email = Fake<IExternalEmailService>.Create((method, args) =>
            {
                calls.Add(method.Name + ":" + args[0]);
                return method.Name switch
                {
                    nameof(IExternalEmailService.SearchContacts) => Task.FromResult((string)args[0] == "Smyth"
                        ? WrappedResult.Create(new ContactSearchResults(40, ImmutableArray.Create(smith), "Smith"))
                        : WrappedResult.Fail<ContactSearchResults>("Server error")),
                    nameof(IExternalEmailService.GetContacts) => Task.FromResult(WrappedResult.Create(new ContactSearchResults(40, ImmutableArray.Create(smith)))),
                    _ => null,
                };
            });
            var search = new valviRel.ServiceLayer.Services.ClinicianMessaging.ContactSearchService(email, _AppSettings());

            var misspelt = await search.SearchContacts("Smyth", null);
            var blank = await search.SearchContacts("  ", null);
            var failed = await search.SearchContacts("Jones", null);

            Assert.Equal("Smith", misspelt.AppliedSearchTerm);
            Assert.Equal(new[] { smith }, misspelt.MatchingContacts);
            Assert.Equal(new[] { smith }, blank.MatchingContacts);
            Assert.Equal(40, blank.TotalOrganisationContacts);
            Assert.Equal(new[] { "SearchContacts:Smyth", "GetContacts:Alphabetical", "SearchContacts:Jones" }, calls);
            Assert.Equal("Jones", failed.AppliedSearchTerm);
            Assert.Empty(failed.MatchingContacts);
        }

        // Edit contact: a contact whose only change is a new phone number is saved
        // through the organisation's contact data, the request that carries phone and website.
        [Fact]
        public async Task EditingOnlyAContactsPhoneNumberSavesIt()
        {
            _ = System.Windows.Threading.Dispatcher.CurrentDispatcher;
            var saved = new List<EmailContact>();
            var email = Fake<IExternalEmailService>.Create((method, args) =>
            {
                if (method.Name == nameof(IExternalEmailService.UpdateOrganisationContactData))
                    saved.Add((EmailContact)args[0]);
                return method.ReturnType == typeof(Task) ? Task.CompletedTask : null;
            });
            var afterSave = 0;
            var edit = new valviRel.UI.ExternalEmail.UpdateContactDetailsViewModel(email, new valviRel.UI.DesktopSchedulerProvider(NoDelaySimulator.Instance),
                new EmailContact("c-1", "smith@surgery.example", "Dr Smith"), () => afterSave++, () => { });

            edit.Contact.PhoneNumber = "0161 496 0000";
            await edit.SaveCommand.ExecuteAsync(null);

            Assert.Equal("0161 496 0000", Assert.Single(saved).PhoneNumber);
            Assert.Equal(1, afterSave);
            edit.Dispose();
        }

        // Selected contact card: with contact activity turned on, a contact put in place of the
        // first has its own activity figures loaded.
        [Fact]
        public async Task SelectedContactCardLoadsTheActivityOfTheContactPutInItsPlace()
        {
            var (card, settings) = _SelectedContactCard(new EmailContact("c-1", "smith@surgery.example", "Dr Smith"));

            card.Contact = new EmailContact("c-2", "jones@surgery.example", "Dr Jones");

            await _WaitFor(() => card.ContactMetadata?.MessagesSentToContact == "Dr Jones: 3 sent");
            Assert.True(card.HasActivity);
            card.Dispose();
            settings.Dispose();
        }

        // The card's activity figures for the contact it opens with are loaded too.
        [Fact]
        public async Task SelectedContactCardLoadsTheActivityOfTheContactItOpensWith()
        {
            var (card, settings) = _SelectedContactCard(new EmailContact("c-1", "smith@surgery.example", "Dr Smith"));

            await _WaitFor(() => card.ContactMetadata?.MessagesSentToContact == "Dr Smith: 3 sent");
            Assert.True(card.HasActivity);
            card.Dispose();
            settings.Dispose();
        }

        private static (valviRel.UI.ExternalEmail.SelectedContactViewModel, SettingsService) _SelectedContactCard(EmailContact contact)
        {
            var email = Fake<IExternalEmailService>.Create((method, args) => method.Name == nameof(IExternalEmailService.GetContactMetadata)
                ? Task.FromResult(WrappedResult.Create(new EmailContactMetadata(((EmailContact)args[0]).DisplayName + ": 3 sent", "50%", "25%")))
                : null);
            var settings = new SettingsService(_ImmediateSchedulers(), Fake<IOrganisationWebChangeService>.Create(), _AppSettings(), Fake<ILocalPersistence>.Create(),
                Fake<IMutableIdentityProvider>.Create(), null, new SystemCalls(), new ChainContext(), null, null);
            settings.UpdateFeatureEnabled(FeatureName.ShowActivityForContactCards, true);
            return (new valviRel.UI.ExternalEmail.SelectedContactViewModel(
                Fake<IDesktopSchedulerProvider>.Create((method, args) => method.ReturnType == typeof(IScheduler) ? Scheduler.Immediate : null),
                email, null, settings, contact, () => { }, _ => { }, _ => true), settings);
        }

        // Conversation list: an open conversation has an unanswered incoming email and is
        // not archived, done is archived, sent has an outgoing email; a conversation sorts by the
        // later of its newest email and its last assignment.
        [Fact]
        public void ConversationSummariesFallIntoTheirSubfoldersAndSortByLatestActivity()
        {
            var t0 = new DateTimeOffset(2026, 1, 5, 9, 0, 0, TimeSpan.Zero);
            EmailMessage Email(EmailMessageType type, DateTimeOffset at) => new EmailMessage("Dr Jones", "Pharmacy", new MessageBody(null, "Hi\nThanks", null),
                "e-" + at.Ticks, at, null, null, null, false, type, ImmutableArray<EmailAttachment>.Empty, null, null, null);
            var assigned = new AssignedEvent("a-1", new UnknownAssignee(), t0.AddHours(3), true, null, null);
            var open = new valviRel.UI.ExternalEmail.ConversationList.ConversationSummary(new PatientEmailConversation(null, new EmailConversation("c-1", "ec-1", "CR1", "Referral",
                ImmutableArray.Create(Email(EmailMessageType.Incoming, t0)), ImmutableArray.Create<ConversationEvent>(assigned), new UnknownAssignee(), false, "rv")));
            var done = new valviRel.UI.ExternalEmail.ConversationList.ConversationSummary(new PatientEmailConversation(null, new EmailConversation("c-2", "ec-2", "CR2", "Reply",
                ImmutableArray.Create(Email(EmailMessageType.Outgoing, t0), Email(EmailMessageType.Incoming, t0.AddHours(1))), ImmutableArray<ConversationEvent>.Empty, new UnknownAssignee(), true, "rv")));

            Assert.Equal(new[] { true, false, false }, new[] { Subfolder.Open, Subfolder.Done, Subfolder.Sent }.Select(x => x.IncludesConversation(open)));
            Assert.Equal(new[] { false, true, true }, new[] { Subfolder.Open, Subfolder.Done, Subfolder.Sent }.Select(x => x.IncludesConversation(done)));
            Assert.Equal(t0.AddHours(3), open.LastUpdated);
            Assert.Equal(t0.AddHours(1), done.LastUpdated);
            Assert.Equal("Hi Thanks", done.Preview);
            Assert.Equal(2, open.UnreadCount);
        }

        // A tracker event reaches RudderStack through RudderStackAnalyticsService and the
        // project's RudderStackClientWrapper, tagged with the signed-in user's analytics id and
        // organisation; once signed out the same events go under an anonymous id.
        [Fact]
        public void TrackedEventsReachRudderStackUnderTheSignedInOrAnonymousUser()
        {
            var client = new RecordingRudderClient();
            var userState = new BehaviorSubject<AuthorisedUserState>(_Authorised("analytics-7"));
            var service = new RudderStackAnalyticsService(new SystemCalls(), _ImmediateSchedulers(), _SignedIn(userState),
                new RecordingLibrary(client), new ChainContext(), Fake<valviRel.Domain.IClinicalSystemProvider>.Create());
            DesktopAnalytics.Register(service);
            try
            {
                DesktopAnalytics.Tracker.ContactBrowser().TrackAddContactFlowStarted();
                userState.OnNext(AuthorisedUserState.UnAuthorised);
                DesktopAnalytics.Tracker.ContactBrowser().TrackAddContactFlowStarted();
            }
            finally
            {
                DesktopAnalytics.Deregister(service);
            }

            Assert.Equal(2, client.Tracked.Count);
            Assert.Equal("analytics-7", client.Tracked[0].UserId);
            Assert.Equal("12", client.Tracked[0].Properties["userOrganisationId"]);
            Assert.NotNull(client.Tracked[1].UserId);
            Assert.NotEqual("analytics-7", client.Tracked[1].UserId);
        }

        // Turning verbose logs on in the settings makes the app settings log verbosely
        // (the host's level switch follows LogVerbose) and stores the feature; turning it off
        // replaces the stored entry rather than adding a second one.
        [Fact]
        public void SettingsServiceTurnsVerboseLoggingOnAndOff()
        {
            var appSettings = _AppSettings();
            var stored = new List<ImmutableArray<Feature>>();
            var persistence = Fake<ILocalPersistence>.Create((method, args) =>
            {
                if (method.Name == nameof(ILocalPersistence.SetFeatures)) stored.Add((ImmutableArray<Feature>)args[0]);
                return null;
            });
            var settings = new SettingsService(_ImmediateSchedulers(), Fake<IOrganisationWebChangeService>.Create(), appSettings, persistence,
                Fake<IMutableIdentityProvider>.Create(), null, new SystemCalls(), new ChainContext(), null, null);
            var changes = 0;
            appSettings.GetObservableChanges().Subscribe(_ => changes++);

            settings.UpdateFeatureEnabled(FeatureName.EnableVerboseLogs, true);
            Assert.True(appSettings.LogVerbose);
            settings.UpdateFeatureEnabled(FeatureName.EnableVerboseLogs, false);

            Assert.False(appSettings.LogVerbose);
            Assert.Equal(2, changes);
            Assert.Equal(new[] { false }, stored.Last().Where(x => x.FeatureName == FeatureName.EnableVerboseLogs).Select(x => x.IsEnabled));
            settings.Dispose();
        }

        // From the About menu the chain takes the server's version only when it is newer
        // than the running one; a server that cannot be reached offers nothing, with its error.
        [Fact]
        public async Task StartupUpdaterOffersOnlyANewerServerVersion()
        {
            var (apiClient, web, constants) = _ApiClientOffline();
            var serverVersion = "2.5.0.0";
            web.RegisterRequestHandler<System.Reactive.Unit, ChainVersionResponse>(new Regex(Regex.Escape(constants.DesktopVersionData) + "$"),
                (url, match, req) => Task.FromResult(new ChainVersionResponse { Version = serverVersion, Url = "https://cdn.local/chain.msi" }), null);

            var newer = await _Updater(apiClient).IsChainServerVersionNewerForAboutMenu();
            serverVersion = "2.4.0.0";
            var same = await _Updater(apiClient).IsChainServerVersionNewerForAboutMenu();
            var unreachable = await _Updater(_ApiClientOffline().Item1).IsChainServerVersionNewerForAboutMenu();

            Assert.True(newer.AreServerAndLocalShaDifferent);
            Assert.Equal(new Version(2, 5, 0, 0), newer.ServerVersion.Version);
            Assert.False(same.AreServerAndLocalShaDifferent);
            Assert.False(unreachable.AreServerAndLocalShaDifferent);
            Assert.NotNull(unreachable.ReleaseNotesHtml);
        }

        private static StartupUpdater _Updater(IApiClientShared apiClient) =>
            new StartupUpdater(_ImmediateSchedulers(), apiClient, Fake<ISettingsService>.Create(), new SystemCalls(), _AppSettings(),
                Fake<IUserActivityService>.Create(), new ApplicationInfo(new Version(2, 4, 0, 0), null, null), Fake<ILocalPersistenceShared>.Create(),
                Fake<ICloseProcessService>.Create());

        private static AuthorisedUserState _Authorised(string analyticsId) =>
            AuthorisedUserState.AuthorisedIdentity(new UserIdentity("u-1", analyticsId, "Dr Jones", "jones@surgery.example", null),
                new OrganisationIdentity(12, "A12345", "Riverside Surgery", null, null, null), null);

        private static IMutableIdentityProvider _SignedIn(IObservable<AuthorisedUserState> userState) =>
            Fake<IMutableIdentityProvider>.Create((method, args) => method.Name switch
            {
                nameof(IIdentityProvider.GetObservableUserState) => userState,
                nameof(IIdentityProvider.GetObservableOrganisation) => userState.Select(x => x.OrganisationIdentity ?? OrganisationIdentity.Empty),
                nameof(IIdentityProvider.GetOrganisation) => OrganisationIdentity.FromId(12),
                _ => null,
            });

        private static ISchedulerProvider _ImmediateSchedulers() =>
            Fake<ISchedulerProvider>.Create((method, args) => method.ReturnType == typeof(IScheduler) ? Scheduler.Immediate : null);

        private static MutableAppSettings _AppSettings() =>
            new MutableAppSettings(valviRel.Domain.LocationType.EnglandAndNI, valviRel.Domain.VisionRegion.England, false, null, false, false,
                ImmutableArray<Feature>.Empty, false, null, false, false, false, false, false, null, null,
                valviRel.Domain.PrincipalSystemType.Unknown, false, false);

        private static (ApiClient, MockWebSystemCalls, ApiConstants) _ApiClientOffline()
        {
            var systemCalls = new SystemCalls();
            var constants = new ApiConstants();
            var web = new MockWebSystemCalls(systemCalls, FixedWebSystemCallsSettings.Instance);
            var apiClient = new ApiClient(new SchedulerProvider(new NoDelaySimulator()), new ChainContext(), constants, systemCalls, web,
                new RegistryCookieStore(new AuthHelper(), constants),
                new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(web, systemCalls)),
                Enumerable.Empty<IHeaderMutator>());
            return (apiClient, web, constants);
        }

        // Attaching from the clinical record while composing (AttachmentsFromProvider over
        // the AttachmentService and the patient provider): while the system has documents turned
        // off it is never asked for its list and only the reason comes through; once on, the
        // patient's documents do, and a refetch that finds the same documents is not published
        // again.
        [Fact]
        public async Task AttachFromRecordListsDocumentsOnlyWhenTheSystemAllowsIt()
        {
            var enabled = false;
            var listed = 0;
            var document = new valviRel.Shared.Attachments.ProviderAttachmentMetadata("d-1", "letter.pdf", "Discharge letter", new DateTime(2026, 1, 2));
            var provider = Fake<valviRel.Domain.IPatientProvider>.Create((method, args) =>
            {
                if (method.Name == "CanGetAttachments")
                    return enabled ? valviRel.Shared.MedicalRecord.PrincipalSystemFeatureState.Enabled
                        : valviRel.Shared.MedicalRecord.PrincipalSystemFeatureState.Disabled("Documents are turned off");
                if (method.Name != "GetAttachments") return null;
                Interlocked.Increment(ref listed);
                return WrappedResult.Create(ImmutableArray.Create(document));
            });
            var service = new AttachmentService(provider, new SystemCalls(), null, null, Fake<valviRel.Domain.IReadAppSettings>.Create(), Fake<ILocalPersistence>.Create());
            var patient = new valviRel.Shared.Patient.PatientIdentity(valviRel.Shared.Patient.NhsNumber.CreateIfSetOrNull("9434765870"));
            var results = new List<valviRel.UI.Shared.Attachments.AttachmentResult>();
            using var fromProvider = new valviRel.UI.Shared.Attachments.AttachmentsFromProvider(service, new SchedulerProvider(new NoDelaySimulator()), patient);
            using var subscription = fromProvider.GetObservable().Subscribe(x => { lock (results) results.Add(x); });

            await _WaitFor(() => results.Count == 1);
            Assert.Equal("Documents are turned off", results[0].FeatureState.DisabledMessage);
            Assert.Null(results[0].Attachments);
            Assert.Equal(0, listed);

            enabled = true;
            fromProvider.GetObservable();
            await _WaitFor(() => results.Count == 2);
            Assert.Equal("d-1", results[1].Attachments.Value.Single().DocumentId);

            fromProvider.GetObservable();
            await _WaitFor(() => listed == 2);
            await Task.Delay(200);
            Assert.Equal(2, results.Count);
        }

        private static async Task _WaitFor(Func<bool> condition)
        {
            for (var i = 0; i < 100 && !condition(); i++)
                await Task.Delay(50);
            Assert.True(condition());
        }

        private class ChainContext : IApplicationContextProvider
        {
            public IApplicationContext GetContext() => ApplicationContext.CreateChain(new Version(2, 4), null, "machine");
        }

        // A temp folder of its own for the validator's cache of accredited domains.
        private class TempSystemCalls : SystemCalls, ISystemCalls
        {
            private readonly string _path = Path.Combine(Path.GetTempPath(), "email-tests-" + Guid.NewGuid().ToString("N"));
            public new string PathGetTempPath() => _path;
        }

        private class RecordingLibrary : IRudderStackLibraryWrapper
        {
            private readonly IRudderAnalyticsClient _client;
            public RecordingLibrary(IRudderAnalyticsClient client) => _client = client;
            public ITelemetryClientWrapper Create() => new RudderStackClientWrapper(_client);
        }

        private class RecordingRudderClient : IRudderAnalyticsClient
        {
            public readonly List<(string UserId, string Event, IDictionary<string, object> Properties)> Tracked = new();
            public void Track(string userId, string eventName, IDictionary<string, object> properties) => Tracked.Add((userId, eventName, properties));
            public void Flush() { }
            public void Dispose() { }
        }

        /// <summary>
        /// An interface whose calls go to a function; a null answer gives the return type's
        /// default (an observable that never emits for IObservable).
        /// </summary>
        private class Fake<T> : RealProxy where T : class
        {
            private readonly Func<MethodInfo, object[], object> _fnCall;

            private Fake(Func<MethodInfo, object[], object> fnCall) : base(typeof(T)) => _fnCall = fnCall;

            public static T Create(Func<MethodInfo, object[], object> fnCall = null) => (T)new Fake<T>(fnCall).GetTransparentProxy();

            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                var method = (MethodInfo)call.MethodBase;
                var result = _fnCall?.Invoke(method, call.Args) ?? _Default(method.ReturnType);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }

            private static object _Default(Type type) =>
                type == typeof(void) ? null
                : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IObservable<>)
                    ? typeof(Observable).GetMethod(nameof(Observable.Never), Type.EmptyTypes).MakeGenericMethod(type.GetGenericArguments()).Invoke(null, null)
                : type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }
}
