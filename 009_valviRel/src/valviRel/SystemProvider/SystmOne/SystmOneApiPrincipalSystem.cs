/*
 * Connects the application to SystmOne as its principal clinical system. Most public calls are
 * wrapped in _PerformLogged under the caller's name. Patient-specific calls go through
 * _PerformWithIdentity with two callbacks: one that takes only the patient identity, and one that
 * also takes a national code. User and organisation data are read through
 * _PerformRegisteredWithLock, and registration failures are turned into error results. Dispose and
 * ResetOnSettingsChange share _DisposeData, and attachment feature checks trigger a registration
 * attempt.
 */
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using valviRel.Shared.Xml;
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Serilog;

namespace valviRel.SystemProvider.SystmOne
{
    public partial class SystmOneApiPrincipalSystem : ISystmOneApiPrincipalSystem
    {
        private const string _patientCurrentlyOpenErrorMessage = "Cannot use open patient record when LeaveRecordOpen is not specified";
        private const string _failedToFindMatchingSlotErrorMessageStart = "Failed to find Slot for UserName";

        private const string _timedOutMessageStart = "Timed out";

        private const PrincipalSystemType _principalSystemType = PrincipalSystemType.SystmOne;
        /// <summary>
        /// Anchored at the start and requires either "Same" or a number, then " Day ", then an
        /// optional "hh:mm " time. The lookahead needs at least one more character without
        /// consuming it. For example, "2 Day 14:00 Clinic" matches "2 Day 14:00 ", but "2 Day "
        /// alone fails because nothing follows.
        /// </summary>
        private const string _embargoLiftedSlotTypeRegex = @"^(Same|\d+) Day (\d\d:\d\d )?(?=.+)";
        private const string _sectionSeparator = "-----------";

        /// <summary>
        /// Not readonly, unlike the injected fields, so it can be replaced after construction.
        /// </summary>
        private SystmOneData _systmOneData;

        public PrincipalSystemApiType Type { get; } = PrincipalSystemApiType.SystmOne;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly ISystemCalls _systemCalls;
        private readonly ISystmOneApiKeyProvider _apiKeyProvider;
        private readonly ISystmOnePollSettings _pollSettings;
        private readonly ISystmOneStreamFactory _systmOneStreamFactory;
        private readonly IPatientWorkflowActiveService _workflowActiveService;
        private readonly SystmOneDetectionHelper _systmOneDetectionHelper;
        private readonly ISystmOneStableUserIdProvider _userIdProvider;
        private readonly ISystmOneLogger _logger;
        private readonly IGPSoCAuditor _auditor;
        /// <summary>
        /// A dedicated private object used as a lock target; because it is private, no outside code
        /// can lock on the same instance.
        /// </summary>
        private readonly object _dataLock = new object();
        private readonly IReadAppSettings _appSettings;
        private readonly GetAttachmentsRequestCache _attachmentsCache;
        private readonly Ctv3MappingCache _ctv3MappingCache;

        public SystmOneApiPrincipalSystem(ISchedulerProvider schedulerProvider, ISystemCalls systemCalls, ISystmOneApiKeyProvider apiKeyProvider, ISystmOnePollSettings pollSettings, ISystmOneStreamFactory systmOneStreamFactory, IPatientWorkflowActiveService workflowActiveService, ISystmOneStableUserIdProvider userIdProvider, ISystmOneLogger logger, IGPSoCAuditor auditor, IReadAppSettings appSettings, valviRel.ServiceLayer.Interfaces.IApiClient apiClient)
        {
            _schedulerProvider = schedulerProvider;
            _systemCalls = systemCalls;
            _apiKeyProvider = apiKeyProvider;
            _pollSettings = pollSettings;
            _systmOneStreamFactory = systmOneStreamFactory;
            _workflowActiveService = workflowActiveService;
            _userIdProvider = userIdProvider;
            _logger = logger;
            _auditor = auditor;
            _appSettings = appSettings;
            // These three helpers are built here from injected dependencies rather than injected
            // themselves, so each instance owns its own detection helper and caches. apiClient is
            // only used to build the CTV3 cache.
            _systmOneDetectionHelper = new SystmOneDetectionHelper(systemCalls);
            _attachmentsCache = new GetAttachmentsRequestCache(systemCalls);
            _ctv3MappingCache = new Ctv3MappingCache(apiClient);
        }

        /// <summary>
        /// The patient-aware check. GetAttachments depends on a live registration: it is Enabled
        /// only if registering succeeds, otherwise Disabled with a connection message.
        /// SaveAttachments is reported Enabled without contacting SystmOne. The patientIdentity
        /// argument is not read.
        /// </summary>
        public PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                    return _EnsureRegisteredSuccessfully(PrincipalSystemFeatureState.Enabled,
                        PrincipalSystemFeatureState.Disabled("Could not connect to SystmOne to get attachments"));
                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureState.Enabled;
                default:
                    return PrincipalSystemFeatureState.UnSupported;
            }
        }

        /// <summary>
        /// The static capability answer. Both attachment features need an NHS number, and any other
        /// feature is reported NotSupported without contacting SystmOne.
        /// </summary>
        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                    return PrincipalSystemFeatureSupportType.SupportedWithNhsNumber;
                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureSupportType.SupportedWithNhsNumber;
                default:
                    return PrincipalSystemFeatureSupportType.NotSupported;
            }
        }

        /// <summary>
        /// Runs a registration attempt on every call and keeps only the second tuple element. It
        /// then returns one of two caller-supplied values; for example, IsOptionalFeatureSupported
        /// passes Enabled and a Disabled state.
        /// </summary>
        private T _EnsureRegisteredSuccessfully<T>(T ifRegistered, T ifError)
        {
            var (_, registrationResult) = _RegisterAndGetResult();
            if (!registrationResult.Success)
            {
                return ifError;
            }

            return ifRegistered;
        }

        public SearchType GetSupportedSearch()
        {
            return SearchType.Structured;
        }

        #region Registration

        /// <summary>
        /// Shares _DisposeData with ResetOnSettingsChange, so disposal and a settings change
        /// release the same state.
        /// </summary>
        public void Dispose()
        {
            _DisposeData();
        }

        /// <summary>
        /// Observable.Empty completes at once without emitting, so subscribers get no
        /// process-change notifications and the token is not used.
        /// </summary>
        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token)
        {
            return Observable.Empty<Unit>();
        }

        /// <summary>
        /// Item2 of the tuple from _RegisterAndGetResult is the RegistrationResult that gets logged
        /// and returned.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterAndGetResult()
        {
            return _PerformLoggedRegistration(() => _RegisterAndGetResult().Item2, nameof(RegisterAndGetResult));
        }

        /// <summary>
        /// Runs in two stages. First it registers; a failed call, or a successful one whose result
        /// has CanUseApi false, returns FromRegistrationFailed with mapped error types. Only after
        /// that does it fetch the patient identifier as a post-registration API check.
        /// </summary>
        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine()
        {
            var registrationResult = _PerformLoggedRegistration(() => _RegisterAndGetResult().Item2, nameof(PerformFirstTimeRegisterRoutine));

            if (!registrationResult.Success || !registrationResult.Result.CanUseApi)
            {
                return RegistrationRoutineResult.FromRegistrationFailed(_CreateFailedResult(_MapErrorTypes(registrationResult.MessageType, registrationResult.Error)), registrationResult);
            }

            var identityResult = _PerformLogged(_GetPatientIdentifier, nameof(PerformFirstTimeRegisterRoutine));
            // The array holds a single unit-mapped result, so failedResults has either zero or one
            // entry.
            var failedResults = new[] { identityResult.ToUnitProvider() }.FilterToImmutableList(x => !x.Success);
            if (failedResults.None())
            {
                return RegistrationRoutineResult.Success;
            }

            // Each failed result's MessageType and Error are mapped to an error type before the
            // failed outcome is built.
            var outcomes = _CreateFailedResult(
            failedResults.ToArray(x => _MapErrorTypes(x.MessageType, x.Error)));
            return RegistrationRoutineResult.FromPostRegisterApiCallsFailed(outcomes, failedResults);
        }

        /// <summary>
        /// Shares _DisposeData with Dispose, so a settings change releases the same state.
        /// </summary>
        public void ResetOnSettingsChange()
        {
            _DisposeData();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Delegates to the shared helper, passing the workflow service, scheduler, poll settings
        /// and cancellation token.
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token)
        {
            return PrincipalSystemHelpers.GeneratePatientChangeTicksWhenWorkflowActive(_workflowActiveService, _schedulerProvider, _pollSettings, token);
        }
        /// <summary>
        /// The user is read from registered data inside _PerformRegisteredWithLock. If registration
        /// fails, _MapRegistrationFailure produces a typed error instead.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemUser> GetUser()
        {
            return _PerformLogged(() =>
                     _PerformRegisteredWithLock<SystemProviderResult<IPrincipalSystemUser>>(data => SystemProviderResult.Create<IPrincipalSystemUser>(data.User), _MapRegistrationFailure<IPrincipalSystemUser>)
                 , nameof(GetUser));
        }

        /// <summary>
        /// Widens the SystmOne-specific organisation result to the interface; the typed private
        /// version stays available inside the class.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemOrganisation> GetOrganisation()
        {
            return _GetOrganisation()
                .MapProvider<IPrincipalSystemOrganisation>(x => x);
        }

        /// <summary>
        /// Same locked, registered read as GetUser, but for data.Organisation.
        /// </summary>
        private SystemProviderResult<SystmOneOrganisation> _GetOrganisation()
        {
            return _PerformLogged(() =>
                    _PerformRegisteredWithLock<SystemProviderResult<SystmOneOrganisation>>(data => SystemProviderResult.Create<SystmOneOrganisation>(data.Organisation), _MapRegistrationFailure<SystmOneOrganisation>)
                , nameof(_GetOrganisation));
        }

        /// <summary>
        /// Same work as GetPatientIdentifier; only the name passed to the logger differs.
        /// </summary>
        public SystemProviderResult<PatientSelection> GetPatientIdentifierPoll()
        {
            return _PerformLogged(_GetPatientIdentifier, nameof(GetPatientIdentifierPoll));
        }

        public SystemProviderResult<PatientSelection> GetPatientIdentifier()
        {
            return _PerformLogged(_GetPatientIdentifier, nameof(GetPatientIdentifier));
        }

        /// <summary>
        /// Passes true as the third argument, unlike the plain demographics call. Item1 of the pair
        /// is wrapped as demographics with registration.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            return _PerformLogged(
                () =>   _GetPatientDemographics(orgData, patientIdentifier, true).MapProvider<IPatientDemographicsWithRegistration>(x => new SystmOneDemographicsWithRegistration(x.Item1)),
                nameof(GetPatientDemographicsWithRegistration)
            );
        }

        /// <summary>
        /// No organisation data and false as the flag. Only Item1, the demographics, is returned.
        /// </summary>
        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity patientIdentifier)
        {
            return _PerformLogged(() => _GetPatientDemographics(null, patientIdentifier, false).MapProvider<IPatientDemographics>(x => x.Item1), nameof(GetPatientDemographics));
        }

        /// <summary>
        /// Makes the same lookup as GetPatientDemographics but returns Item2, the consent record.
        /// </summary>
        public SystemProviderResult<IConsentRecord> GetConsentRecord(PatientIdentity patientIdentifier)
        {
            return _PerformLogged(() => _GetPatientDemographics(null, patientIdentifier, false).MapProvider<IConsentRecord>(pair => pair.Item2), nameof(GetConsentRecord));
        }

        /// <summary>
        /// A null NationalCode returns an Unknown-type error before any lookup. Otherwise only the
        /// SMS and email consent from Item2 are carried into the record.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            return _PerformLogged(
                () => orgData.NationalCode == null ? SystemProviderResult.Error<IPatientDemographicsWithConsentRecord>("National code not provided", MessageType.Unknown) :
                    _GetPatientDemographics(orgData, patientIdentifier, false)
                        .MapProvider<IPatientDemographicsWithConsentRecord>(x => MedicalRecord.CreateWithConsentOnly(x.Item1, x.Item2.SmsConsent, x.Item2.EmailConsent)),
                nameof(GetPatientDemographicsWithConsentRecord)
            );
        }

        /// <summary>
        /// The warning is logged on each call before the work runs. The record returned holds only
        /// demographics and SMS and email consent.
        /// </summary>
        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(PatientIdentity patientIdentifier)
        {
            Log.Warning("SystmOneApiPrincipalSystem: GetMedicalRecord Should not be used in production code path - not fully mapped!!!");
            return _PerformLogged(
                () => _GetPatientDemographics(null, patientIdentifier, true).MapProvider<IMedicalRecord>(pair => MedicalRecord.CreateWithConsentOnly(pair.Item1, pair.Item2.SmsConsent, pair.Item2.EmailConsent)),
                nameof(GetMedicalRecord)
            );
        }

        public SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(PatientIdentity patientIdentifier)
        {
            // The identity-only callback passes null as the national code. The second callback
            // uses the national code that _PerformWithIdentity hands it.
            return _PerformWithIdentity<ImmutableArray<Problem>>(patientIdentifier, identity => _MapToActiveProblems(_GetMedicalRecordResponse(patientIdentifier, identity, null)), (identity, nationalCode) => _MapToActiveProblems(_GetMedicalRecordResponse(patientIdentifier, identity, nationalCode)));
        }

        private SystemProviderResult<ImmutableArray<Problem>> _MapToActiveProblems(SystemProviderResult<SystemOneRecordData> systemProviderResult)
        {
            return systemProviderResult.MapProvider(recordData => recordData.RecordResponse.GetMedicalRecord().GetActiveProblems());
        }

        /// <summary>
        /// The guard lets the call proceed when orgData is null or carries a NationalCode; orgData
        /// present with a null NationalCode gives an error. In the second callback the caller's
        /// code wins over the supplied one. For example, orgData code "A" with supplied code "B"
        /// uses "A", while null orgData uses "B". The caller's code is also passed as the fourth
        /// argument.
        /// </summary>
        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            return _PerformLogged(() => orgData == null || orgData.NationalCode != null ? _PerformWithIdentity<RawMedicalRecord>(
                    patientIdentifier,
                    identity => _MapToRawRecord(_GetMedicalRecordRawResponse(patientIdentifier, identity, orgData?.NationalCode)),
                    (identity, nationalCode) => _MapToRawRecord(_GetMedicalRecordRawResponse(patientIdentifier, identity, orgData?.NationalCode ?? nationalCode)),
                    orgData?.NationalCode) :
                    SystemProviderResult.Error<RawMedicalRecord>("National code not provided", MessageType.Unknown),
                nameof(GetMedicalRecordRaw));
        }

        /// <summary>
        /// The warning is logged inside the logged lambda, so it is emitted only when that wrapped
        /// work runs.
        /// </summary>
        public SystemProviderResult<IMedicalRecord> GetMedicalRecordComplete(PatientIdentity patientIdentifier)
        {
            return _PerformLogged(
                () =>
                {
                    Log.Warning("SystmOneApiPrincipalSystem: GetMedicalRecordComplete should not be used in production code path");
                    return _PerformWithIdentity(patientIdentifier, identity => _MapToDomainRecord(patientIdentifier, _GetMedicalRecordResponse(patientIdentifier, identity, null)), (identity, nationalCode) => _MapToDomainRecord(patientIdentifier, _GetMedicalRecordResponse(patientIdentifier, identity, nationalCode)));
                },
                nameof(GetMedicalRecordComplete));
        }

        #region Attachments

        /// <summary>
        /// Both callbacks call _GetAttachments; they differ only in whether a national code is
        /// passed.
        /// </summary>
        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier)
        {
            return _PerformLogged(() => _PerformWithIdentity(
                    patientIdentifier, identity => _GetAttachments(patientIdentifier, identity, null),
                    (identity, nationalCode) => _GetAttachments(patientIdentifier, identity, nationalCode)), nameof(GetAttachments));
        }

        /// <summary>
        /// documentId is passed unchanged to both callbacks.
        /// </summary>
        public SystemProviderResult<Attachment> GetAttachment(PatientIdentity patientIdentifier, string documentId)
        {
            return _PerformLogged(() => _PerformWithIdentity(
                    patientIdentifier, identity => _GetAttachment(patientIdentifier, identity, documentId, null),
                    (identity, nationalCode) => _GetAttachment(patientIdentifier, identity, documentId, nationalCode)), nameof(GetAttachment));
        }

        #endregion

        /// <summary>
        /// Follows the same national-code preference as GetMedicalRecordRaw, but does not check for
        /// a missing code. A null orgData passes null to the first callback and falls back to the
        /// supplied code in the second. isBackgroundProcess is passed straight through.
        /// </summary>
        public Result WriteToRecord(OrganisationData orgData, PatientIdentity patientIdentifier, CreateConsultation domainConsultation, bool isBackgroundProcess)
        {
            return _PerformLogged(
                () => _PerformWithIdentity(patientIdentifier, identity => _WriteToRecord(patientIdentifier, domainConsultation, identity, orgData?.NationalCode, isBackgroundProcess),
                    (identity, nationalCode) => _WriteToRecord(patientIdentifier, domainConsultation, identity, orgData?.NationalCode ?? nationalCode, isBackgroundProcess),
                    orgData?.NationalCode),
                nameof(WriteToRecord));
        }

        /// <summary>
        /// id and nc are the identity and national code given to the second callback. The first
        /// callback passes null for the national code.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier)
        {
            return _PerformLogged(() => _PerformWithIdentity(patientIdentifier, identity => _SwapPatient(patientIdentifier, identity, null), (id, nc) => _SwapPatient(patientIdentifier, id, nc)),
                nameof(SwapPatient));
        }

        #endregion
    }
}
