/*
 * Manages the patient-messaging state of a consultation: reading and updating a patient's advice
 * details and send options, merging message templates, and searching patient information links.
 * Every update runs through the base class's consultation-state helpers, keyed by a SessionKey,
 * and most updates return early when nothing would change. Costly work is held in lazy fields and
 * only starts on first use: loading the information-link data, and the subscriptions that feed the
 * onboarding and feature-limit states. Dispose tears down only the subscriptions that were
 * actually started.
 */
using Valvirel.Library.Extensions;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Helpers;
using valviRel.ServiceLayer.HubClients;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text.Json;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Services
{
    [DesktopSentryRoute(DesktopSentryAlertRoute.SupportAini)]
    public partial class MessagePatientService : ServiceBase, IMessagePatientService, IDisposable
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly IIdentityProvider _identityProvider;
        private readonly IMedicalCodeProvider _medicalCodeProvider;
        private readonly IReadAppSettings _appSettings;
        private readonly IMessageTemplateService _messageTemplateService;
        private readonly IFloreyEnrolmentService _floreyEnrolmentService;
        private readonly IApiClient _apiClient;
        private readonly ILocalPersistence _localPersistence;
        private readonly IClinicalSystemProvider _clinicalSystemProvider;
        /// <summary>
        /// Built once, on first access, from the loaded file; _lazyAllInformationLinks reads from
        /// it, so both share one load.
        /// </summary>
        private readonly Lazy<ImmutableArray<NhsChoicesSearchData>> _lazyNhsChoicesData;
        private readonly Lazy<ImmutableArray<PatientInformationLink>> _lazyAllInformationLinks;
        /// <summary>
        /// Holds the subscription that keeps _onboardingNotificationState current; it is created
        /// only when GetObservableNotifyFeaturesAvailable first forces it.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyNotifyFeatures;
        private readonly Lazy<IDisposable> _featureLimits;

        /// <summary>
        /// Only stores dependencies and defines lazy work here; no file is read and no subscription
        /// starts until a public method asks for it.
        /// </summary>
        public MessagePatientService(ISchedulerProvider schedulerProvider,
            IWorkflowStateHelper workflowStateHelper,
            ISystemCalls systemCalls,
            IIdentityProvider identityProvider,
            IMedicalCodeProvider medicalCodeProvider,
            IReadAppSettings appSettings,
            IMessageTemplateService messageTemplateService,
            IFloreyEnrolmentService floreyEnrolmentService,
            IApiClient apiClient,
            ILocalPersistence localPersistence,
            IClinicalSystemProvider clinicalSystemProvider,
            IOrganisationClient organisationClient) : base(workflowStateHelper)
        {
            _schedulerProvider = schedulerProvider;
            _systemCalls = systemCalls;
            _identityProvider = identityProvider;
            _medicalCodeProvider = medicalCodeProvider;
            _appSettings = appSettings;
            _messageTemplateService = messageTemplateService;
            _floreyEnrolmentService = floreyEnrolmentService;
            _apiClient = apiClient;
            _localPersistence = localPersistence;
            _clinicalSystemProvider = clinicalSystemProvider;

            // Entries sharing a Name are collapsed to one before each is turned into search data,
            // so a repeated name cannot show up twice in search results.
            _lazyNhsChoicesData = LazyHelper.Create(() => _LoadNHSChoicesFile()
                .DistinctByField(x => x.Name)
                .ToImmutableArray(_CreateSearchData));
            // Derived from the search data rather than the file, so the full list keeps the same
            // de-duplicated set and order that searches rank from.
            _lazyAllInformationLinks = LazyHelper.Create(() => _lazyNhsChoicesData.Value.ToImmutableArray(x => x.Entity));
            // Each organisation id is mapped to an onboarding state on the thread pool, and each
            // mapped state is pushed into _onboardingNotificationState.
            _lazyNotifyFeatures = LazyHelper.Create(() => _identityProvider.GetObservableOrganisationId(true)
                .SelectAsync(GetOnboardingState, _schedulerProvider.ThreadPool)
                .Subscribe(x => _onboardingNotificationState.Update(x)));

            _featureLimits = LazyHelper.Create(() => _GetObservableFeatureLimitRemaining(appSettings, organisationClient));
        }

        /// <summary>
        /// Starts at OnboardingState.Empty and uses AreSame as its equality test between states.
        /// </summary>
        private readonly LatestValueObservable<OnboardingState> _onboardingNotificationState =
            LatestValueObservable.Create<OnboardingState>(OnboardingState.Empty, (a, b) => a.AreSame(b));

        /// <summary>
        /// IfCreatedDo disposes a lazy subscription only if it was started, so disposing an unused
        /// service never triggers the loading or subscribing just to dispose it.
        /// </summary>
        public void Dispose()
        {
            _lazyNotifyFeatures.IfCreatedDo(x => x.Dispose());
            _featureLimits.IfCreatedDo(x => x.Dispose());
            _subjectGetNotifyFeatureLimits.Dispose();
        }

        public const string _doNotReplyWithResponse = "Please DO NOT reply to this email address as it will NOT be delivered to your healthcare provider. Use the link below to reply to your healthcare provider.";

        /// <summary>
        /// Evaluate starts the onboarding subscription if needed; until the first organisation
        /// state is mapped, the stored state is Empty and its NotifyFeatures are what is seen.
        /// </summary>
        public IObservable<ImmutableHashSet<FeatureName>> GetObservableNotifyFeaturesAvailable()
        {
            _lazyNotifyFeatures.Evaluate();
            return _onboardingNotificationState.GetObservable(true).Select(x => x.NotifyFeatures);
        }

        private const string _doNotReply = "Please DO NOT reply to this email address as it will NOT be delivered to your healthcare provider.";
        private const string _emailVideoConsultInviteFooter = "If you are having trouble accessing your video consultation invite and need technical help please contact us on support via https://support.example/en/articles/4393053-patient-support-my-healthcare-provider-has-sent-me-a-video-link";

        private readonly DisposeSafeSubject<Unit> _subjectGetNotifyFeatureLimits = DisposeSafe.CreateSubject<Unit>();
        private readonly LatestValueObservable<FeatureLimitState> _featureLimitsState =
            LatestValueObservable.Create<FeatureLimitState>(FeatureLimitState.Empty(false), (a, b) => a.AreSame(b));

        /// <summary>
        /// Evaluate runs before the signal is pushed, so the feature-limit pipeline exists when
        /// each call pushes a Unit on _subjectGetNotifyFeatureLimits.
        /// </summary>
        public IObservable<FeatureLimit> GetObservableFeatureLimits()
        {
            _featureLimits.Evaluate();
            _subjectGetNotifyFeatureLimits.SafeOnNext(Unit.Instance);
            return _featureLimitsState.GetObservable(true).Select(x => x.Limit);
        }

        public IObservable<ImmutableArray<PatientInformationLink>> GetObservableAllPatientInformationLinks()
        {
            // Running on the thread pool keeps the first call's file load and parse off the
            // caller's thread; later calls return the cached array.
            return Observable.Start(() => _lazyAllInformationLinks.Value, _schedulerProvider.ThreadPool);
        }

        /// <summary>
        /// A null or empty search, or one that is only whitespace, returns the full list; otherwise
        /// entries are ranked and only those given a rank are returned.
        /// </summary>
        public ImmutableArray<PatientInformationLink> GetResultsForSearch(string search)
        {
            if (search.IsNullOrEmpty())
                return _lazyAllInformationLinks.Value;

            // Splits into lower-cased words and drops empty pieces, so "Back  Pain" gives ["back",
            // "pain"].
            var searches = search.SplitOnWhitespace().Select(x => x.ToLower()).Where(s => s.Length > 0).ToArray();
            if (searches.None())
                return _lazyAllInformationLinks.Value;

            // Entries whose rank is null are dropped, and the rest are ordered by rank ascending.
            return _lazyNhsChoicesData.Value
                .Select(searchData => _GetSearchRank(searches, searchData))
                .Where(x => x.Item1.HasValue)
                .OrderBySafe(x => x.Item1)
                .Select(x => x.Item2)
                .ToImmutableArray();
        }

        public IObservable<MessagePatientState> GetObservableMessagePatientState(SessionKey sessionKey)
        {
            // A new state is mapped on every change of the advice status, of the sent status or
            // of the Florey enrolment check, with the codes of the selected templates described.
            return _PerformMapOnConsultationStateObservable(sessionKey, state =>
                state.GetObservablePatientAdviceStatus(true)
                    .CombineLatest(state.GetObservableSentAdviceStatus(true), _GetObservableCanEnrolPatientInFlorey(sessionKey, state),
                        (adviceStatus, sent, canEnrol) => (adviceStatus, sent, canEnrol))
                    .SelectAsync(async x =>
                    {
                        // The consent pair is read each time a combined value arrives, so the
                        // mapped state uses whatever consent the consultation holds at that
                        // moment.
                        var consentPair = state.GetConsentPair();
                        return _MapPatientAdviceDetails(state.SystemContext,
                            _MapConsent(consentPair?.SmsConsent, consentPair?.EmailConsent),
                            x.adviceStatus,
                            x.sent,
                            x.canEnrol,
                            await _GetCodeDescriptions(x.adviceStatus.AdviceMessages.SelectedMessageTemplate?.Codes),
                            await _GetCodeDescriptions(x.adviceStatus.AdviceFlorey.SelectedTemplate?.Codes));
                    }, _schedulerProvider.ThreadPool));
        }

        /// <summary>
        /// Replaces the name, mobile number and email address together, ignoring the current
        /// values.
        /// </summary>
        public bool UpdatePatientAdviceDetails(SessionKey sessionKey, string name, string mobileNumber, string emailAddress)
        {
            return _UpdatePatientAdviceDetails(sessionKey, x => new PatientAdviceDetails(name, mobileNumber, emailAddress));
        }

        public bool UpdateMobileNumber(SessionKey sessionKey, string mobileNumber)
        {
            // Keeps the current name and email address and replaces only the mobile number.
            return _UpdatePatientAdviceDetails(sessionKey, x => new PatientAdviceDetails(x.PatientName, mobileNumber, x.EmailAddress));
        }

        public bool UpdateEmailAddress(SessionKey sessionKey, string emailAddress)
        {
            // Keeps the current name and mobile number and replaces only the email address.
            return _UpdatePatientAdviceDetails(sessionKey, x => new PatientAdviceDetails(x.PatientName, x.SMSNumber, emailAddress));
        }

        public void UpdateMessageDeliveryType(SessionKey sessionKey, valviRel.ServiceLayer.Entities.PatientAdviceMessageDelivery messageDelivery)
        {
            _PerformOnConsultationState(sessionKey, ConsultationStateCommandType.UpdateMessageDelivery, state =>
                {
                    var adviceStatus = state.PatientAdviceStatus;
                    // Converts the service-layer delivery value to the domain enum with
                    // CastEnumDirect before comparing it with the stored mode.
                    var adviceMessageDelivery = messageDelivery.CastEnumDirect<valviRel.Domain.PatientAdviceMessageDelivery>();
                    // When the mode already matches, the lambda returns false and
                    // UpdatePatientAdviceStatus is never called.
                    if (adviceStatus.MessageDelivery == adviceMessageDelivery)
                        return false;

                    var updatedAdvice = state.PatientAdviceStatus.CloneWithMessageDeliveryMode(adviceMessageDelivery);
                    return state.UpdatePatientAdviceStatus(updatedAdvice);
                });
        }

        public void UpdateActiveWorkFlow(SessionKey sessionKey, ActiveWorkflow type)
        {
            _PerformOnConsultationState(sessionKey, ConsultationStateCommandType.UpdateAdviceType, state =>
                {
                    var adviceStatus = state.PatientAdviceStatus;
                    // The requested workflow is mapped to the domain value before comparing, so an
                    // unchanged workflow produces no update.
                    var workflow = _MapActiveWorkflow(type);
                    if (adviceStatus.ActiveWorkflow == workflow)
                        return false;

                    var updatedAdvice = state.PatientAdviceStatus.CloneWithAdviceType(workflow);
                    return state.UpdatePatientAdviceStatus(updatedAdvice);
                });
        }

        public void UpdateIsSendInProgress(SessionKey sessionKey, bool isSendInProgress)
        {
            _PerformOnConsultationState(sessionKey, ConsultationStateCommandType.UpdateIsSendInProgress, state =>
                {
                    var adviceStatus = state.PatientAdviceStatus;
                    var sendInProgress = isSendInProgress;
                    // As with the other setters, an unchanged flag returns false without cloning
                    // or writing the status.
                    if (adviceStatus.IsSendInProgress == sendInProgress)
                        return false;

                    var updatedAdvice = state.PatientAdviceStatus.CloneWithIsSendInProgress(sendInProgress);
                    return state.UpdatePatientAdviceStatus(updatedAdvice);
                });
        }

        public void UpdateSaveToRecordOnSend(SessionKey sessionKey, bool saveToRecordOnSend)
        {
            _PerformOnConsultationState(sessionKey, ConsultationStateCommandType.UpdateMessageSendBehaviour, state =>
                {
                    var adviceStatus = state.PatientAdviceStatus;
                    var save = saveToRecordOnSend;
                    if (adviceStatus.SaveToRecordOnSend == save)
                        return false;

                    var updatedAdvice = state.PatientAdviceStatus.CloneWithSaveToRecordOnSend(save);
                    return state.UpdatePatientAdviceStatus(updatedAdvice);
                });
        }

        /// <summary>
        /// Works in two steps: a read-only mapping first builds the new status and keeps the old
        /// one, then a separate action writes the new status along with a key listing the fields
        /// that changed.
        /// </summary>
        private bool _UpdatePatientAdviceDetails(SessionKey sessionKey, Func<PatientAdviceStatus, PatientAdviceDetails> fnCreatePatientAdviceDetails)
        {
            var data = _PerformMapOnConsultationState(sessionKey, state =>
            {
                var existing = state.PatientAdviceStatus;
                // No stored advice status, or a factory result of null, makes the whole update
                // return false without writing anything.
                if (existing == null)
                    return null;
                var newAdviceDetails = fnCreatePatientAdviceDetails(existing);
                if (newAdviceDetails == null)
                    return null;

                // The new details are turned into a full domain status against the current state,
                // so fields other than the details carry over from it.
                var @new = _MapDomainStatus(state, newAdviceDetails);
                return new { Existing = existing, New = @new };
            });

            if (data?.Existing == null || data.New == null)
                return false;

            // The base class is told to skip its distinct check for this update, and the extra key
            // built from the changed fields is passed along with it.
            var skipDistinctCheck = true;
            var extra = CollectionKey.Create(_GetAdviceStatusChangesKeys(data.Existing, data.New));

            return _PerformActionOnState(sessionKey, ConsultationStateCommandType.UpdatePatientAdviceDetails, state =>
                state.UpdatePatientAdviceStatus(data.New), skipDistinctCheck, extra);
        }

        public IObservable<ImmutableArray<MessageTemplate>> GetObservableMessagePatientTemplates()
        {
            // Each set of pathway templates is expanded into all of its multi-message templates
            // before they are converted to entities.
            var pathways = _messageTemplateService.GetObservablePathwayTemplates()
                .Select(pw => _GetAllMultiMessageTemplates(pw).ToImmutableArray(x => x.ToTemplateEntities()));

            var florey = _messageTemplateService.GetObservableFloreyMessageTemplates()
                .Select(x => x.ToImmutableArray(y => y.ToTemplateEntities()));

            // CombineLatest emits only once all three sources have produced a value, and then on
            // any later change; each emission merges the custom, pathway and Florey templates and
            // sorts them by source, then title.
            return _messageTemplateService.GetObservableCustomMessageTemplates()
                .Select(x => x.ToImmutableArray(y => y.ToEntities()))
                .CombineLatest(pathways, florey, (ct, pt, ft) =>
                    new[] {ct, pt, ft}
                        .SelectMany(x => x)
                        .OrderBy(x => x, MessageTemplateSourceAndTitleComparer.Instance)
                        .ToImmutableArray());
        }

        /// <summary>
        /// Seven builders, each pairing a title with an image name; each one takes message type,
        /// first name and send time. A blank or whitespace send time gives "sent" wording,
        /// otherwise wording that includes the send time, e.g. ("SMS", "Sam", "at 3pm") gives
        /// "Great! Your SMS will be sent to Sam at 3pm".
        /// </summary>
        private readonly ImmutableArray<Func<string, string, string, SummaryData>> _patientAdviceSummaryTitlesAndImages =
            ImmutableArray.Create<Func<string, string, string, SummaryData>>((msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                    ? $"Great! Your {msgType} is on its way to {firstName}"
                    : $"Great! Your {msgType} will be sent to {firstName} {sendTime}", "dove.png"),
                (msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                        ? $"Great! Your {msgType} to {firstName} has been sent"
                        : $"Great! Your {msgType} to {firstName} will be sent {sendTime}", "Paper plane.png"),
                (msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                        ? $"Your {msgType} to {firstName} has just been sent! 👍"
                        : $"Your {msgType} to {firstName} will be sent {sendTime}! 👍", "iphone.png"),
                (msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                        ? $"Nice! Your {msgType} to {firstName} has just been sent!"
                        : $"Nice! Your {msgType} to {firstName} will be sent {sendTime}!", "send.png"),
                (msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                        ? $"Your {msgType} to {firstName} has been sent!  👌"
                        : $"Your {msgType} to {firstName} will be sent {sendTime}!  👌", "rocket.png"),
                (msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                        ? $"Great! Your {msgType} to {firstName} has just been sent"
                        : $"Great! Your {msgType} to {firstName} will be sent {sendTime}", "rating.png"),
                (msgType, firstName, sendTime) => new SummaryData(string.IsNullOrWhiteSpace(sendTime)
                        ? $"Hooray! Your {msgType} to {firstName} has just been sent 👏"
                        : $"Hooray! Your {msgType} to {firstName} will be sent {sendTime} 👏",
                    "email-winged-envelope-outlined-sketch.png"));

        /// <summary>
        /// Kept as one instance for the life of the service, so repeated draws come from a single
        /// sequence instead of newly seeded ones.
        /// </summary>
        private readonly Random _random = new Random();
    }
}
