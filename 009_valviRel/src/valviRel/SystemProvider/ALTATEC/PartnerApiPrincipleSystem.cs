/*
 * Connects the program's principal-system interface to a partner clinical API. Each public method
 * borrows an API wrapper from a dynamic or fixed provider pool. It can check that the wrapper's
 * CDB matches the organisation's, then runs one or more wrapper calls and sends a timed audit
 * event for each. Patient calls resolve an AltatecId for the wrapper's CDB, and most fall back to
 * an NHS-number search when no Id is stored or the call with it fails. Appointment scraping chains
 * configuration, session and per-session slot calls into booked or bookable slot lists, and
 * booking rereads the slot before and after it books. A private push cache holds the current user
 * and organisation data: registration and settings resets clear it, user and organisation lookups
 * fill it, and record writes and audit events read it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using ClientAuditTypes = valviRel.GpClinicalSystem.PublicDto.ClientAuditTypes;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.Shared.Attachments;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using NameValuePair = valviRel.GpClinicalSystem.PublicDto.ClientAuditData.NameValuePair;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Each instance owns one push cache, so every call made on the same instance shares the user
    /// and organisation data cached in it.
    /// </summary>
    public class PartnerApiPrincipleSystem : IPartnerApiPrincipleSystem
    {
        /// <summary>
        /// Fixed API type, set when the instance is created.
        /// </summary>
        public PrincipalSystemApiType Type { get; } = PrincipalSystemApiType.AltatecPartnerApi;
        /// <summary>
        /// Stamped onto every appointment slot result built here, so callers can tell which
        /// principal system the slots came from.
        /// </summary>
        private const PrincipalSystemType _principalSystemType = PrincipalSystemType.Altatec;

        /// <summary>
        /// Log context property name, paired with the next constant. It is attached only to the
        /// post-booking log written when a booked slot does not read as booked.
        /// </summary>
        private const string _runbookUrl = "RunbookUrl";
        private const string _bookingFailedVerification =
            "https://wiki.example/runbooks/booking-failed-verification";

        /// <summary>
        /// Starts empty and is cleared by registration and settings resets. The user and
        /// organisation lookups fill it. The audit helper reads the user's unique id from it, so
        /// events sent before any user lookup carry a null user id.
        /// </summary>
        private readonly WriteToRecordPushCache _pushCache = new WriteToRecordPushCache();
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IReadAppSettings _appSettings;
        private readonly IAltatecPollSettings _pollSettings;
        private readonly IApiProviderPoolSet _providerPoolSet;
        private readonly IPartnerApiAuditor _partnerApiAuditor;
        private readonly IPatientWorkflowActiveService _workflowActiveService;
        private readonly ISystemCalls _systemCalls;
        /// <summary>
        /// Built from the same system calls. It supplies the extra error type added to every failed
        /// registration result.
        /// </summary>
        private readonly AltatecDetectionHelper _altatecDetectionHelper;

        /// <summary>
        /// Stores the dependencies as given; the detection helper is the only member the
        /// constructor creates itself.
        /// </summary>
        public PartnerApiPrincipleSystem(ISchedulerProvider schedulerProvider, IReadAppSettings appSettings, IAltatecPollSettings pollSettings,
            IApiProviderPoolSet providerPoolSet, ISystemCalls systemCalls, IPartnerApiAuditor partnerApiAuditor,
            IPatientWorkflowActiveService workflowActiveService)
        {
            _schedulerProvider = schedulerProvider;
            _appSettings = appSettings;
            _pollSettings = pollSettings;
            _providerPoolSet = providerPoolSet;
            _partnerApiAuditor = partnerApiAuditor;
            _workflowActiveService = workflowActiveService;
            _systemCalls = systemCalls;
            _altatecDetectionHelper = new AltatecDetectionHelper(systemCalls);
        }

        /// <summary>
        /// Per-patient feature state. Saving attachments is enabled, and every other feature,
        /// getting attachments included, reports unsupported. The patient identity is not
        /// consulted.
        /// </summary>
        public PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                    return PrincipalSystemFeatureState.UnSupported; // Currently hit a wall in ALTATEC *but* can be enabled at a later date
                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureState.Enabled;
                default:
                    return PrincipalSystemFeatureState.UnSupported;
            }
        }

        /// <summary>
        /// Support level that does not depend on a patient. Saving attachments is plainly
        /// supported, while getting attachments and any unlisted feature report support that needs
        /// an NHS number.
        /// </summary>
        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                    return PrincipalSystemFeatureSupportType.SupportedWithNhsNumber;
                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureSupportType.Supported;
                default:
                    return PrincipalSystemFeatureSupportType.SupportedWithNhsNumber;
            }
        }

        /// <summary>
        /// Only free-text query searches are offered; SearchPatients rejects any other search
        /// parameter type.
        /// </summary>
        public SearchType GetSupportedSearch()
        {
            return SearchType.QueryString;
        }

        /// <summary>
        /// Runs registration, and only if it grants API use, fetches the user, organisation and
        /// patient selection in parallel. Each failure is mapped to an error type; nulls and
        /// repeats are dropped, and the standard fallbacks are added after them. Example:
        /// registration fails with OdsCodeNotFound, so the result lists
        /// NotOdsCodeOfLicenceHolderInAltatec first, then the detection helper's type, then
        /// OtherInternalProblem.
        /// </summary>
        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine()
        {
            var registerResult = _RegisterAndGetResult();
            if (!registerResult.Success)
            {
                var errorTypeForFailure = _MapRegistrationFailureToErrorType(registerResult.MessageType, registerResult.Error);
                return RegistrationRoutineResult.FromRegistrationFailed(_FailedWithTypicalErrorPreference(_ToArrayOfValues(new[] { errorTypeForFailure })), registerResult);
            }

            // A successful call can still return no result, or one without API access. Both count
            // as a failed registration with RegisteredButNoApiAccess preferred first.
            if (registerResult.Result == null || !registerResult.Result.CanUseApi)
            {
                return RegistrationRoutineResult.FromRegistrationFailed(_FailedWithTypicalErrorPreference(InitialRegistrationResult.ErrorType.RegisteredButNoApiAccess), registerResult);
            }

            // Registration has just cleared the push cache, so the user and organisation calls
            // here also refill it.
            var userTask = Task.Run(GetUser);
            var organisationTask = Task.Run(GetOrganisation);
            var patientIdentifierTask = Task.Run(GetPatientIdentifier);

            // All three tasks must finish before their Result properties are read, so the reads
            // below do not block.
            Task.WaitAll(userTask, organisationTask, patientIdentifierTask);
            // Only failed calls are kept; when there are none the routine succeeds.
            var apiResults = new List<SystemProviderResult<Valvirel.Library.Extensions.Unit>>
            {
                _ToUnitResult(userTask),
                _ToUnitResult(organisationTask),
                _ToUnitResult(patientIdentifierTask),
            }.FilterToImmutableList(x => !x.Success);

            if (!apiResults.Any())
            {
                return RegistrationRoutineResult.Success;
            }

            // Two failing calls that map to the same type collapse to one entry. Calls that map to
            // null add nothing, so an all-null set leaves only the fallback types.
            var errorTypes = apiResults.Select(x => _MapApiFailureToErrorType(x.MessageType, x.Error));
            return RegistrationRoutineResult.FromPostRegisterApiCallsFailed(_FailedWithTypicalErrorPreference(_ToArrayOfValues(errorTypes)), apiResults);
        }

        /// <summary>
        /// Builds the failure with the caller's preferred types first, followed by the detection
        /// helper's type and OtherInternalProblem. Repeats are removed, so a preferred
        /// OtherInternalProblem is listed once. Example: [WrongPartnerKey] gives WrongPartnerKey,
        /// then the helper's type, then OtherInternalProblem.
        /// </summary>
        private InitialRegistrationResult _FailedWithTypicalErrorPreference(params InitialRegistrationResult.ErrorType[] preferenceTypes)
        {
            return InitialRegistrationResult.Failed(
                preferenceTypes
                    .ConcatItems(_altatecDetectionHelper.ErrorTypeForAltatecInstanceCount(), InitialRegistrationResult.ErrorType.OtherInternalProblem)
                    .Distinct()
                    .ToArray());
        }

        /// <summary>
        /// Maps a registration failure's message type to a registration error type. Null means no
        /// specific type applies; the caller drops it and relies on the fallback types.
        /// </summary>
        private static InitialRegistrationResult.ErrorType? _MapRegistrationFailureToErrorType(MessageType messageType, string error)
        {
            switch (messageType)
            {
                case MessageType.OdsCodeNotFound:
                case MessageType.OrganisationNotFound:
                    return InitialRegistrationResult.ErrorType.NotOdsCodeOfLicenceHolderInAltatec;
                case MessageType.PartnerNotRegistered:
                case MessageType.NotAuthorised:
                    return InitialRegistrationResult.ErrorType.WrongPartnerKey;
                case MessageType.UnknownError:
                    return InitialRegistrationResult.ErrorType.OtherInternalProblem;
                case MessageType.NotFound:
                    return InitialRegistrationResult.ErrorType.ProblemSendingRequestToAltatec;
                case MessageType.NoResponse:
                case MessageType.NotSet:
                    return null; // Issue with connecting to, or interpreting a response from, ALTATEC
                default:
                    // Unexpected types are logged with their error text and return null, the same
                    // as connection failures.
                    Log.Warning("Unexpected error type from PartnerApi Registration failure: {messageType}\n{error}", messageType, error);
                    return null;
            }
        }

        /// <summary>
        /// Maps failures from the user, organisation and patient-selection calls made after
        /// registration. The table differs from the registration one: here NotAuthorised means
        /// registered without API access, and NotFound gives no specific type.
        /// </summary>
        private static InitialRegistrationResult.ErrorType? _MapApiFailureToErrorType(MessageType messageType, string error)
        {
            switch (messageType)
            {
                case MessageType.AccessDisabled:
                case MessageType.NotAuthorised:
                    return InitialRegistrationResult.ErrorType.RegisteredButNoApiAccess;
                case MessageType.PartnerNotRegistered:
                case MessageType.LicenceExpired:
                    return InitialRegistrationResult.ErrorType.WrongPartnerKey;
                case MessageType.ExceptionThrown:
                case MessageType.Invalid:
                case MessageType.RequestFailed:
                case MessageType.NoResponse:
                    return InitialRegistrationResult.ErrorType.ProblemSendingRequestToAltatec;
                case MessageType.NotFound:
                case MessageType.MissingParamater:
                case MessageType.OrganisationNotFound:
                    return null; // Issue interpreting a response
                default:
                    Log.Warning("Unexpected error type from PartnerApi Get API failure: {messageType}\nWith error: {error}", messageType, error);
                    return null;
            }
        }

        /// <summary>
        /// Drops the cached user and organisation data and resets the pools, so WriteToRecord
        /// fetches both again under the new settings.
        /// </summary>
        public void ResetOnSettingsChange()
        {
            _pushCache.Clear();
            _providerPoolSet.ResetOnSettingsChange();
        }

        /// <summary>
        /// Hands the patient-change tick stream to the shared helper, passing the workflow service,
        /// scheduler, poll settings and token.
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token)
        {
            return PrincipalSystemHelpers.GeneratePatientChangeTicksWhenWorkflowActive(_workflowActiveService, _schedulerProvider, _pollSettings, token);
        }

        /// <summary>
        /// No process changes are signalled: the stream completes at once without emitting
        /// anything.
        /// </summary>
        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token)
        {
            return Observable.Empty<Unit>();
        }

        /// <summary>
        /// Public entry to the same registration the first-time routine uses, push cache clear
        /// included.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterAndGetResult()
        {
            return _RegisterAndGetResult();
        }

        /// <summary>
        /// Clears the push cache first, so no user or organisation data from before this
        /// registration outlives it. Registration always runs on the dynamic pool.
        /// </summary>
        private SystemProviderResult<RegistrationResult> _RegisterAndGetResult()
        {
            _pushCache.Clear();
            return _providerPoolSet.GetProviderPool(ProviderPoolType.DynamicPool).RegisterAndGetResult();
        }

        /// <summary>
        /// Fetches the user, caches its push data and unique id, and returns it as the interface
        /// type.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemUser> GetUser()
            => _GetAndCacheUser().MapProvider<IPrincipalSystemUser>(x => x);

        /// <summary>
        /// Fetches the organisation and caches its push data, which WriteToRecord sends with each
        /// write.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemOrganisation> GetOrganisation()
            => _GetAndCacheOrganisation().MapProvider<IPrincipalSystemOrganisation>(x => x);

        /// <summary>
        /// The poll and the one-off lookup both use the Dynamic pool. Both are
        /// unaudited, since polling would otherwise flood the audit log.
        /// </summary>
        public SystemProviderResult<PatientSelection> GetPatientIdentifierPoll()
            => _MapPatientSelection(_ApiProviderSafeCall(ProviderPoolType.DynamicPool, x => x.GetAltatecIdSelection(), AuditMethod.NoAudit));

        /// <summary>
        /// Same dynamic-pool, unaudited selection lookup as the poll.
        /// </summary>
        public SystemProviderResult<PatientSelection> GetPatientIdentifier()
            => _MapPatientSelection(_ApiProviderSafeCall(ProviderPoolType.DynamicPool, x => x.GetAltatecIdSelection(), AuditMethod.NoAudit));

        /// <summary>
        /// Unlike the other patient lookups, this runs on one fixed-pool wrapper, checks CDBs
        /// inline and needs an AltatecId that is already stored. Demographics and the coded record
        /// are fetched one after the other with separate audit events. A demographics failure
        /// returns before the coded record is requested.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            return _providerPoolSet.GetProviderPool(ProviderPoolType.FixedPool)
                .PerformOnPool(apiWrapper =>
                {
                    // The order of checks matters. The caller must supply a CDB, the pooled
                    // wrapper must have one, and the two must match before the patient's AltatecId
                    // for that CDB is looked up.
                    if (orgData.AltatecCdb == null)
                    {
                        return SystemProviderResult.Fail<IPatientDemographicsWithRegistration>(SystemProviderStateType.Error, "No CDB provided", MessageType.MissingParamater);
                    }

                    var cdb = apiWrapper.Cdb;
                    if (cdb == null)
                    {
                        return SystemProviderResult.Fail<IPatientDemographicsWithRegistration>(SystemProviderStateType.Error, "Empty CDB - cannot get AltatecId", MessageType.AddressInvalid);
                    }

                    if (cdb != orgData.AltatecCdb)
                    {
                        return SystemProviderResult.Fail<IPatientDemographicsWithRegistration>(SystemProviderStateType.Error, "Mismatched Organisation Cdb", MessageType.MissingParamater);
                    }

                    // There is no NHS-number search fallback here. If the identity has no AltatecId
                    // for this CDB, the call fails at once.
                    var altatecId = patientIdentifier.GetAltatecIdFor(cdb.Value);
                    if (altatecId == null)
                    {
                        return SystemProviderResult.Fail<IPatientDemographicsWithRegistration>(SystemProviderStateType.Error, "Could not get AltatecId for CDB", MessageType.AddressInvalid);
                    }

                    // Each call gets its own stopwatch, so the audited durations do not overlap.
                    var sw = _StartStopwach();
                    var patientDemographicsResult = apiWrapper.GetPatientDemographics(altatecId);
                    var auditMethod = AuditMethod.Create(MethodName.GetPatientDemographics, _CreateIdentityParamValue(altatecId));
                    _Audit(apiWrapper.Cdb, auditMethod, patientDemographicsResult, sw);
                    if (!patientDemographicsResult.Success)
                    {
                        return patientDemographicsResult.MapProviderFail<IPatientDemographicsWithRegistration>();
                    }

                    var patientDemographics = patientDemographicsResult.Result;

                    sw = _StartStopwach();
                    var codedRecordResult = apiWrapper.GetCodedRecord(altatecId);
                    var codedAuditMethod = AuditMethod.Create(MethodName.GetCodedRecord, _CreateIdentityParamValue(altatecId));
                    _Audit(apiWrapper.Cdb, codedAuditMethod, codedRecordResult, sw);

                    // Registration comes from the demographics and death from the coded record; a
                    // failed coded-record call fails the whole result.
                    return codedRecordResult.MapProvider<IPatientDemographicsWithRegistration>(
                        (codedRecord) =>
                        {
                            var isRegistered = patientDemographics.IsRegistered;
                            var isDead = codedRecord.IsDead;
                            
                            return new PartnerApiPatientDemographicsWithRegistration(patientDemographics, new PatientRegistration(isRegistered, isDead));
                        });
                });
        }
        
        /// <summary>
        /// Dynamic-pool demographics lookup with search fallback. No CDB match is required because
        /// no organisation is supplied.
        /// </summary>
        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity patientIdentifier)
        {
            return _ApiProviderSafeCall(ProviderPoolType.DynamicPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    (id) => apiWrapper.GetPatientDemographics(id).MapProvider<IPatientDemographics>(x => x),
                    (id) => AuditMethod.Create(MethodName.GetPatientDemographics, _CreateIdentityParamValue(id))));
        }

        /// <summary>
        /// Consent data comes from the coded record, and the audit event names the coded-record
        /// call.
        /// </summary>
        public SystemProviderResult<IConsentRecord> GetConsentRecord(PatientIdentity patientIdentifier)
        {
            return _ApiProviderSafeCall(ProviderPoolType.DynamicPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    altatecId => apiWrapper.GetCodedRecord(altatecId).MapProvider<IConsentRecord>(x => x),
                    (id) => AuditMethod.Create(MethodName.GetCodedRecord, _CreateIdentityParamValue(id))));
        }

        public SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            if (orgData.AltatecCdb == null)
            {
                return SystemProviderResult.Fail<IPatientDemographicsWithConsentRecord>(SystemProviderStateType.Error, "No CDB provided", MessageType.MissingParamater);
            }
            const ProviderPoolType poolType = ProviderPoolType.FixedPool;
            // Demographics and coded record are fetched in two separate pool calls. Each call
            // repeats the AltatecId resolution and any search fallback, so a lookup can cost up to
            // two searches.
            var patientDemographics = _ApiProviderSafeCall(poolType,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    (id) => apiWrapper.GetPatientDemographics(id).MapProvider<IPatientDemographics>(x => x),
                    (id) => AuditMethod.Create(MethodName.GetPatientDemographics, _CreateIdentityParamValue(id))),
                altatecCdbIfProvided: orgData.AltatecCdb);
            if (!patientDemographics.Success)
            {
                return patientDemographics.MapProviderFail<IPatientDemographicsWithConsentRecord>();
            }

            var consentRecord = _ApiProviderSafeCall(poolType,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    altatecId => apiWrapper.GetCodedRecord(altatecId).MapProvider<IConsentRecord>(x => x),
                    (id) => AuditMethod.Create(MethodName.GetCodedRecord, _CreateIdentityParamValue(id))),
                altatecCdbIfProvided: orgData.AltatecCdb);

            // Only the SMS and email consent from the coded record are combined with the
            // demographics.
            return consentRecord
                .MapProvider<IPatientDemographicsWithConsentRecord>(x => MedicalRecord.CreateWithConsentOnly(patientDemographics.Result, x.SmsConsent, x.EmailConsent));
        }

        /// <summary>
        /// Fixed-pool full-record lookup with search fallback and no CDB match.
        /// </summary>
        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(PatientIdentity patientIdentifier)
        {
            return _ApiProviderSafeCall(ProviderPoolType.FixedPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    altatecId => apiWrapper.GetMedicalRecord(altatecId).MapProvider<IMedicalRecord>(x => x),
                    (id) => AuditMethod.Create(MethodName.GetMedicalRecord, _CreateIdentityParamValue(id))));
        }

        /// <summary>
        /// Fetches the whole medical record and keeps only its active problems. The audit event is
        /// named for active problems, not for the record call.
        /// </summary>
        public SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(PatientIdentity patientIdentifier)
        {
            return _ApiProviderSafeCall(ProviderPoolType.FixedPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    altatecId => apiWrapper.GetMedicalRecord(altatecId).MapProvider(record => record.GetActiveProblems()),
                    (id) => AuditMethod.Create(MethodName.GetActiveProblems, _CreateIdentityParamValue(id))));
        }

        /// <summary>
        /// A null organisation skips the CDB match entirely, while an organisation without a CDB
        /// fails at once.
        /// </summary>
        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            if (orgData != null && orgData.AltatecCdb == null)
            {
                return SystemProviderResult.Fail<RawMedicalRecord>(SystemProviderStateType.Error, "No CDB provided", MessageType.MissingParamater);
            }

            return _ApiProviderSafeCall(ProviderPoolType.FixedPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    apiWrapper.GetMedicalRecordRaw,
                    (id) => AuditMethod.Create(MethodName.GetMedicalRecord, _CreateIdentityParamValue(id))),
                altatecCdbIfProvided: orgData?.AltatecCdb);
        }
        
        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier)
        {
            return SystemProviderResult.Fail<ImmutableArray<ProviderAttachmentMetadata>>(SystemProviderStateType.Valid, "GetAttachments not implemented for PartnerApi");
        }

        public SystemProviderResult<Attachment> GetAttachment(PatientIdentity patientIdentifier, string documentId)
        {
            return SystemProviderResult.Fail<Attachment>(SystemProviderStateType.Valid, "GetAttachment not implemented for PartnerApi");
        }

        /// <summary>
        /// Writes a consultation with the cached user and organisation push data, fetching either
        /// one first if it is missing. The fallback helper gets NoAudit for the write itself. Its
        /// audit comes from the wrapper's callback, with the password, data and temporary directory
        /// the wrapper reports. The CDB match applies only when the organisation has a CDB.
        /// </summary>
        public Result WriteToRecord(OrganisationData orgData, PatientIdentity patientId, CreateConsultation domainConsultation, bool isBackgroundProcess)
        {
            // Only background writes require the CDB. Interactive writes go ahead without it on
            // the dynamic pool.
            if (isBackgroundProcess && orgData?.AltatecCdb == null)
            {
                return Result.Fail("No CDB provided");
            }

            // A user cached by an earlier lookup is reused. If this lookup fails, the slot stays
            // empty and the write still runs with whatever the cache holds.
            if (_pushCache.GetUserData() == null)
            {
                _GetAndCacheUser();
            }

            if (_pushCache.GetOrganisationData() == null)
            {
                _GetAndCacheOrganisation();
            }

            return _ApiProviderSafeCall(ProviderPoolType.DynamicPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(
                    patientId,
                    apiWrapper,
                    altatecId =>
                    {
                        // The callback audits with this stopwatch, so the reported duration runs
                        // from here until the callback fires.
                        var sw = _StartStopwach();

                        return apiWrapper.WriteToRecord(
                            _pushCache.GetUserData(),
                            _pushCache.GetOrganisationData(),
                            altatecId,
                            domainConsultation,
                            (accessPassword, writeToRecordData, tempFileDirectory, result) =>
                            {
                                var auditMethod = AuditMethod.Create(MethodName.WriteToRecord,
                                    _CreateIdentityParamValue(altatecId),
                                    _CreateAuditIfHasValue(ClientAuditTypes.ParameterName.AccessPassword, accessPassword),
                                    _CreateAuditIfHasValue("WriteToRecordData", writeToRecordData),
                                    _CreateAuditIfHasValue(ClientAuditTypes.ParameterName.TempFileDirectory, tempFileDirectory));

                                _Audit(apiWrapper.Cdb, auditMethod, result, sw);
                            });
                    },
                    (_) => AuditMethod.NoAudit
                ),
                altatecCdbIfProvided: orgData?.AltatecCdb);
        }

        /// <summary>
        /// Switches the patient on the dynamic pool. A missing CDB or a missing AltatecId fails
        /// without any API call.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier)
        {
            // SwapPatient needs an AltatecId for the wrapper's CDB and never falls back to a search.
            return _ApiProviderSafeCallForPatientId(ProviderPoolType.DynamicPool, patientIdentifier,
                (x, id) => x.SwapPatient(id),
                (id) => AuditMethod.Create(MethodName.SwapPatient, _CreateIdentityParamValue(id)));
        }

        /// <summary>
        /// Only query-string searches are accepted. The query is sanitised before both the call and
        /// its audit, so the audit records the text that was actually sent.
        /// </summary>
        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams)
        {
            var searchParamQuery = searchParams as SearchParamsQuery;
            if (searchParamQuery == null)
            {
                return WrappedResult.Fail<ImmutableList<MatchedPatientDemographics>>("Unsupported search type");
            }

            var sanitQuery = AltatecPatientSearchHelper.SanitiseSearch(searchParamQuery.Query);

            return _ApiProviderSafeCall(ProviderPoolType.DynamicPool, x => x.SearchPatients(sanitQuery),
                auditMethod: AuditMethod.Create(MethodName.SearchPatients, _CreateAuditIfHasValue("SearchTerm", sanitQuery)));
        }

        public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity patientIdentifier)
        {
            return _ApiProviderSafeCall(ProviderPoolType.FixedPool,
                apiWrapper => _PerformOnAltatecIdWithSearchFallback(patientIdentifier,
                    apiWrapper,
                    (id) => apiWrapper.GetCodedRecord(id).MapProvider<ICodedRecord>(x => x),
                    (id) => AuditMethod.Create(MethodName.GetCodedRecord, _CreateIdentityParamValue(id))));
        }

        /// <summary>
        /// Fixed-pool call with no CDB match; the start date is audited in its default string form.
        /// </summary>
        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate)
        {
            return _ApiProviderSafeCall(ProviderPoolType.FixedPool,
                x => x.GetChangedPatientsDemographics(startFromDate),
                auditMethod: AuditMethod.Create(MethodName.GetChangedPatientsDemographics, _CreateAuditIfHasValue("StartFromDate", startFromDate.ToString())));
        }

        /// <summary>
        /// Same shape as the demographics change feed, on the medical-record change call.
        /// </summary>
        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate)
        {
            return _ApiProviderSafeCall(ProviderPoolType.FixedPool,
                x => x.GetChangedPatientsMedicalRecords(startFromDate),
                auditMethod: AuditMethod.Create(
                    MethodName.GetChangedPatientsMedicalRecords,
                    _CreateAuditIfHasValue("StartFromDate", startFromDate.ToString())));
        }

        /// <summary>
        /// Reads a run of patients that follows the given one. That patient must have an AltatecId
        /// for the wrapper's CDB, and the audit records its system id.
        /// </summary>
        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number)
        {
            return _ApiProviderSafeCallForPatientId(ProviderPoolType.FixedPool, lastPatient,
                (x, id) => x.GetPatientSequence(id, number),
                (id) => AuditMethod.Create(MethodName.GetPatientSequence, _CreateAuditIfHasValue("LastPatientId", id.SystemId.ToString())));
        }

        /// <summary>
        /// Builds booked slots for appointments in the window that have a patient attached. Booked
        /// appointments are fetched first; configuration, sessions and per-session slots are
        /// fetched only if any appointments remain. Each failure stops the method with that call's
        /// state, error and message type. Slot types come from each session's booked slots, and
        /// site and clinicians from the session data.
        /// </summary>
        public SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive)
        {
            var tracker = new ApiCallTracker();
            if (orgData.AltatecCdb == null)
            {
                return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(SystemProviderStateType.Error, "No CDB provided", MessageType.MissingParamater);
            }

            // The booked-patients call takes minute offsets from now, not dates. Example: now
            // 10:00 and a window of 09:30 to 12:00 give within 120 and before 30. The int cast
            // truncates fractions, and a start later than now makes before negative.
            var now = DateTime.Now;
            var within = (int)(endAtDateTimeExclusive - now).TotalMinutes;
            var before = (int)(now - startFromDateTimeInclusive).TotalMinutes;

            // Always fixed to use a single API wrapper for this app event scrape
            const ProviderPoolType providerPoolType = ProviderPoolType.FixedPool;

            var getBookedAppointments = tracker.Track(
                "GetBookedPatients",
                () => _ApiProviderSafeCall(providerPoolType, 
                    x => x.GetBookedPatients(within, before),
                    auditMethod: AuditMethod.Create(
                        MethodName.GetBookedPatients,
                        _CreateAuditIfHasValue("WithinMinutes", within.ToString()),
                        _CreateAuditIfHasValue("BeforeMinutes", before.ToString())),
                    altatecCdbIfProvided: orgData.AltatecCdb));

            if (!getBookedAppointments.Success)
            {
                return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(getBookedAppointments.StateType, getBookedAppointments.Error, getBookedAppointments.MessageType);
            }

            // The configuration and session calls take whole dates with an inclusive end, unlike
            // the window's exclusive end.
            var (inclusiveStartAtDate, inclusiveEndAtDate) = _GetInclusiveStartAndEndDate(startFromDateTimeInclusive, endAtDateTimeExclusive);

            // Applies the exact time window again and keeps only appointments with a patient; an
            // empty result skips every later API call.
            var appointments = _GetBookedAppointmentsForJustUnregisteredPatients(getBookedAppointments.Result, startFromDateTimeInclusive, endAtDateTimeExclusive);
            if (appointments.Length == 0)
            {
                return SystemProviderResult.Create(new AppointmentSlotsResult<BookedAppointmentSlot>(ImmutableList<BookedAppointmentSlot>.Empty, _principalSystemType));
            }

            // No altatecCdbIfProvided is passed on this call or the sessions call below, so they skip
            // the CDB match. Because the pool is Fixed, they still go through the same wrapper.
            var getAppointmentConfig = tracker.Track(
                "GetAppointmentConfiguration",
                () => _ApiProviderSafeCall(providerPoolType,
                    x => x.GetAppointmentConfiguration(inclusiveStartAtDate, inclusiveEndAtDate),
                    auditMethod: AuditMethod.Create(
                        MethodName.GetAppointmentConfiguration,
                        _CreateAuditIfHasValue("StartFromDateTime", inclusiveStartAtDate.ToString()),
                        _CreateAuditIfHasValue("EndAtDateTime", inclusiveEndAtDate.ToString()))));

            if (!getAppointmentConfig.Success)
            {
                return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(getAppointmentConfig.StateType, getAppointmentConfig.Error, getAppointmentConfig.MessageType);
            }

            // Keyed by slot type id, so each appointment's slot type id can be turned into a
            // display name.
            var slotTypesById = getAppointmentConfig.Result.SlotTypes.ToImmutableDictionary(x => x.Id, x => x);

            var getSessionConfig = tracker.Track(
                "GetAppointmentSessions",
                () => _ApiProviderSafeCall(providerPoolType,
                    x => x.GetAppointmentSessions(null, inclusiveStartAtDate, inclusiveEndAtDate),
                    auditMethod: AuditMethod.Create(
                        MethodName.GetAppointmentSessions,
                        _CreateAuditIfHasValue("StartFromDateTime", inclusiveStartAtDate.ToString()),
                        _CreateAuditIfHasValue("EndAtDateTime", inclusiveEndAtDate.ToString()))));

            if (!getSessionConfig.Success)
            {
                return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(getSessionConfig.StateType, getSessionConfig.Error, getSessionConfig.MessageType);
            }

            var sessions = getSessionConfig.Result;

            // Logs session ids that appear in appointments but not in the fetched sessions; those
            // appointments later get no site name or clinicians.
            _LogPartialData(sessions, appointments);

            // Session ids are widened to long to match the appointments' session ids used for
            // lookups.
            var sessionDetailsById = sessions.ToImmutableDictionary(
                x => (long)x.Id,
                x => new
                {
                    x.Name,
                    SiteName = x.Site?.Name,
                    Clinicians = x.Holders.ToImmutableArray(_MapSessionHolderToClinician)
                });

            // Makes one slot call per session and date pair; a failure in any of them fails the
            // whole scrape.
            var appointmentIdToSlotTypeId = _GetAppointmentIdToSlotTypeId(appointments,
                providerPoolType,
                orgData,
                tracker);

            if (!appointmentIdToSlotTypeId.Success)
            {
                return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(
                    appointmentIdToSlotTypeId.StateType,
                    appointmentIdToSlotTypeId.Error,
                    appointmentIdToSlotTypeId.MessageType);
            }

            // Appointments whose slot was not found in booked state are dropped here, so the
            // result can be shorter than the appointment list.
            var appointmentSlots = appointments
                .Where(appointment => appointmentIdToSlotTypeId.Result.ContainsKey(appointment.AppointmentId))
                .Select(appointment =>
                {
                    var slotType = slotTypesById.TryGet(appointmentIdToSlotTypeId.Result[appointment.AppointmentId]);
                    var session = sessionDetailsById.TryGet(appointment.SessionId);
                    // The cast truncates values outside int range, and comparing back detects
                    // that. Example: a session id of 3,000,000,000 truncates to a different int,
                    // so the comparison fails and the slot gets a null session id.
                    int? safeSessionId = (int?)appointment.SessionId;
                    if (safeSessionId != appointment.SessionId)
                    {
                        Log.Warning("Session aid Long->Int overflow. {appointmentId} - {sessionId}", appointment.AppointmentId, appointment.SessionId);
                        safeSessionId = null;
                    }

                    return new BookedAppointmentSlot(
                        appointment.AppointmentId,
                        safeSessionId,
                        appointment.Time,
                        slotType?.Display,
                        session?.SiteName,
                        appointment.Patient,
                        session?.Clinicians ?? ImmutableArray<Clinician>.Empty);
                })
                .ToImmutableList();

            // Logged once per scrape, after all calls, so the tracker holds the full count.
            if (_appSettings.IsFeatureEnabled(FeatureName.TrackAltatecApiCallsInDesktop))
            {
                Log.ForContext("Method", MethodName.AppointmentReminderScrape)
                    .ForContext(nameof(ApiCallTracker), tracker, destructureObjects: true)
                    .Information("Api count tracker");
            }

            return SystemProviderResult.Create(new AppointmentSlotsResult<BookedAppointmentSlot>(appointmentSlots, _principalSystemType));
        }

        /// <summary>
        /// Maps appointment ids to slot type ids. Appointments are grouped by session and calendar
        /// day, so each pair costs one slot call. Only slots in booked state are indexed, keyed by
        /// their id as text to match appointment ids. Example: three appointments in session 5 on
        /// one day cost one call. Appointments without a matching booked slot are left out.
        /// </summary>
        private SystemProviderResult<ImmutableDictionary<string, string>> _GetAppointmentIdToSlotTypeId(IEnumerable<ALTATECBookedAppointment> appointments, ProviderPoolType providerPoolType, OrganisationData orgData, ApiCallTracker tracker)
        {
            var mapAppointmentIdsToSlotTypeIds = ImmutableDictionary.CreateBuilder<string, string>();
            foreach (var sessionAndDateToBookedSlot in appointments.GroupBy(x => (x.SessionId, x.Time.Date)))
            {
                var getSlotsForSessionResult = tracker.Track("GetSlotsForSession", () =>
                    _ApiProviderSafeCall(providerPoolType,
                        x => x.GetSlotsForSession((int)sessionAndDateToBookedSlot.Key.SessionId, sessionAndDateToBookedSlot.Key.Date),
                        auditMethod: AuditMethod.Create(
                            MethodName.GetSlotsForSession,
                            _CreateAuditIfHasValue("AppointmentSessionId", sessionAndDateToBookedSlot.Key.SessionId.ToString()),
                            _CreateAuditIfHasValue("DateOfSession", sessionAndDateToBookedSlot.Key.Date.ToString())),
                        altatecCdbIfProvided: orgData.AltatecCdb));

                if (!getSlotsForSessionResult.Success)
                {
                    return SystemProviderResult.Fail<ImmutableDictionary<string, string>>(
                        getSlotsForSessionResult.StateType,
                        getSlotsForSessionResult.Error,
                        getSlotsForSessionResult.MessageType);
                }

                var allBookedSlotsById = getSlotsForSessionResult.Result
                    .Where(x => x.Status == SlotStatus.Booked)
                    .ToImmutableDictionary(x => $"{x.Id}");

                foreach (var appointment in sessionAndDateToBookedSlot)
                {
                    if (allBookedSlotsById.TryGetValue(appointment.AppointmentId, out var bookedSlot))
                    {
                        mapAppointmentIdsToSlotTypeIds.Add(appointment.AppointmentId, bookedSlot.SlotTypeId);
                    }
                }
            }
            return SystemProviderResult.Create(mapAppointmentIdsToSlotTypeIds.ToImmutable());
        }

        /// <summary>
        /// Wraps the scraped slots, and the ids of sessions whose slots could not be fetched, into
        /// the result.
        /// </summary>
        public SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive, ImmutableArray<string>? slotTypes)
        {
            return _DoGetBookableAppointmentSlots(orgData, startFromDateTimeInclusive, endAtDateTimeExclusive, slotTypes)
                .MapProvider((result) => new AppointmentSlotsResult<BookableAppointmentSlot>(result.Item1, _principalSystemType, result.Item2));
        }

        /// <summary>
        /// Scrapes available slots in the window. Configuration supplies the slot types, and the
        /// optional name list narrows them. Each session is checked for skip reasons before its
        /// slots are fetched. A failed slot fetch only adds the session id to the skipped list and
        /// moves on, while configuration or session failures end the scrape.
        /// </summary>
        private SystemProviderResult<(ImmutableList<BookableAppointmentSlot>, ImmutableArray<int>)> _DoGetBookableAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive, ImmutableArray<string>? slotTypes)
        {
            var tracker = new ApiCallTracker();
            if (orgData.AltatecCdb == null)
            {
                return SystemProviderResult.Fail<(ImmutableList<BookableAppointmentSlot>,ImmutableArray<int>)>(SystemProviderStateType.Error, "No CDB provided", MessageType.MissingParamater);
            }

            var (inclusiveStartAtDate, inclusiveEndAtDate) = _GetInclusiveStartAndEndDate(startFromDateTimeInclusive, endAtDateTimeExclusive);

            const ProviderPoolType providerPoolType = ProviderPoolType.FixedPool;
            var getAppointmentConfig = tracker.Track(
                "GetAppointmentConfiguration",
                () => _ApiProviderSafeCall(providerPoolType,
                    x => x.GetAppointmentConfiguration(inclusiveStartAtDate, inclusiveEndAtDate),
                    auditMethod: AuditMethod.Create(
                        MethodName.GetAppointmentConfiguration,
                        _CreateAuditIfHasValue("StartFromDateTime", inclusiveStartAtDate.ToString()),
                        _CreateAuditIfHasValue("EndAtDateTime", inclusiveEndAtDate.ToString())),
                    altatecCdbIfProvided: orgData.AltatecCdb));

            if (!getAppointmentConfig.Success)
            {
                return SystemProviderResult.Fail<(ImmutableList<BookableAppointmentSlot>,ImmutableArray<int>)>(getAppointmentConfig.StateType, getAppointmentConfig.Error, getAppointmentConfig.MessageType);
            }

            var organisationSlotTypes = getAppointmentConfig.Result.SlotTypes;
            var organisationSlotTypesById = getAppointmentConfig.Result.SlotTypes.ToDictionary(x => x.Id);
            // A null name list scrapes every slot type; otherwise only ids whose display name is
            // in the list pass.
            Predicate<string> shouldScrapeSlotTypeId =
                slotTypes != null
                    ? _SlotTypeNamesToPredicate(slotTypes.Value, organisationSlotTypes)
                    : (slotTypeId) => true;

            var getSessionsResult = tracker.Track(
                "GetAppointmentSessions",
                () => _ApiProviderSafeCall(providerPoolType,
                    x => x.GetAppointmentSessions(null, inclusiveStartAtDate, inclusiveEndAtDate),
                    auditMethod: AuditMethod.Create(
                        MethodName.GetAppointmentSessions,
                        _CreateAuditIfHasValue("StartFromDateTime", inclusiveStartAtDate.ToString()),
                        _CreateAuditIfHasValue("EndAtDateTime", inclusiveEndAtDate.ToString())),
                    altatecCdbIfProvided: orgData.AltatecCdb));

            if (!getSessionsResult.Success)
            {
                return SystemProviderResult.Fail<(ImmutableList<BookableAppointmentSlot>, ImmutableArray<int>)>(getSessionsResult.StateType, getSessionsResult.Error, getSessionsResult.MessageType);
            }

            // Site name per session id, looked up for each slot built below.
            var mapSiteNameBySessionId = getSessionsResult.Result
                .ToImmutableDictionary(x => x.Id, x => x.Site?.Name);

            var availableSlots = new List<BookableAppointmentSlot>();
            var sessionsSkippedBecauseMissingSlots = new List<int>();
            foreach (var session in getSessionsResult.Result)
            {
                // The skip checks use only the session's summary data, saving a slot call for
                // sessions that cannot yield a slot.
                var skipSessionScrapeReason = _ShouldSkipScrapingSessionSlots(organisationSlotTypesById, endAtDateTimeExclusive, shouldScrapeSlotTypeId, session);
                if (skipSessionScrapeReason != null)
                {
                    _LogSessionSkipScrapeReason(session, organisationSlotTypesById).Information("Skipping scraping session {sessionId}, {sessionName}, {reason}", session.Id, session.Name, skipSessionScrapeReason);
                    continue;
                }

                var getSlotsResult = tracker.Track(
                    "GetSlotsForSession",
                    () => _ApiProviderSafeCall(
                        providerPoolType,
                        x => x.GetSlotsForSession(session.Id, session.Start.Date),
                        auditMethod: AuditMethod.Create(
                            MethodName.GetSlotsForSession,
                            _CreateAuditIfHasValue("AppointmentSessionId", session.Id.ToString()),
                            _CreateAuditIfHasValue("DateOfSession", session.Start.Date.ToString())),
                        altatecCdbIfProvided: orgData.AltatecCdb));

                if (!getSlotsResult.Success)
                {
                    sessionsSkippedBecauseMissingSlots.Add(session.Id);
                    _LogSessionSkipScrapeReason(session, organisationSlotTypesById)
                        .Information(
                            "getSlotsResult.Success was false, skipping session {sessionId}, {sessionName}, {sessionSite} {sessionStart} {sessionEnd} - result: {stateType}, {error}, {messageType}",
                            session.Id, 
                            session.Name, 
                            session.Site?.Name, 
                            session.Start, 
                            session.End, 
                            getSlotsResult.StateType, 
                            getSlotsResult.Error, 
                            getSlotsResult.MessageType);
                    continue;
                }

                var clinicians = session.Holders.ToImmutableArray(x => x.Name);
                var structuredClinicians = session.Holders.ToImmutableArray(_MapSessionHolderToClinician);
                // Filters in order: wanted slot type, then unbooked and available, then a start
                // time inside the exact window, because slots are fetched per session day rather
                // than per window.
                var leftOverAvailableSlots = getSlotsResult.Result
                        .Where(x => shouldScrapeSlotTypeId(x.SlotTypeId)) // Noop if all slot types to be scraped
                        .Where(x => !x.IsBooked && x.Status == SlotStatus.SlotAvailable) // Apply the appointment slot filtering
                     .Select(slot =>
                     {
                         var siteName = mapSiteNameBySessionId.TryGet(session.Id);
                         var organisationSlotType = organisationSlotTypesById.TryGet(slot.SlotTypeId);
                         return new BookableAppointmentSlot(
                             slot.Id.ToString(),
                             session.Id,
                             slot.Start,
                             organisationSlotType?.Display,
                             siteName,
                             slot.Duration,
                             clinicians,
                             structuredClinicians);
                     })
                     .Where(x => x.Time >= startFromDateTimeInclusive && x.Time < endAtDateTimeExclusive) // Apply time filtering after the fact
                     .ToImmutableList();

                // Verbose log carrying per-type counts of the slots kept for this session.
                _LogSessionScrapeResults(session, organisationSlotTypesById, leftOverAvailableSlots).Verbose("Scraped session {sessionId}, {sessionName}", session.Id, session.Name);

                availableSlots.AddRange(leftOverAvailableSlots);
            }

            if (_appSettings.IsFeatureEnabled(FeatureName.TrackAltatecApiCallsInDesktop))
            {
                Log.ForContext("Method", MethodName.SelfBookScrape)
                    .ForContext(nameof(ApiCallTracker), tracker, destructureObjects: true)
                    .Information("Api count tracker");
            }

            return SystemProviderResult.Create((availableSlots.ToImmutableList(), sessionsSkippedBecauseMissingSlots.ToImmutableArray()));
        }

        /// <summary>
        /// Adds counts of the kept slots, grouped by display name, to the session logger. Example:
        /// two slots of one type and one of another log two entries, with counts 2 and 1.
        /// </summary>
        private static ILogger _LogSessionScrapeResults(valviRel.Domain.AppointmentSession session, Dictionary<string, valviRel.Domain.SlotType> organisationSlotTypesById, IEnumerable<BookableAppointmentSlot> availableSlots)
        {
            var slotTypeCounts = availableSlots
                .GroupBy(x => x.SlotType)
                .Select(x => new { SlotType = x.Key, Count = x.Count() })
                .ToImmutableArray();

            return _LogSessionSkipScrapeReason(session, organisationSlotTypesById)
                .ForContext("availableSlots", slotTypeCounts, destructureObjects: true);
        }

        /// <summary>
        /// Builds a logger carrying the session's times, id and name and its per-slot-type totals.
        /// Each type's bookable flag is looked up in the organisation's types, and unknown types
        /// log a null flag.
        /// </summary>
        private static ILogger _LogSessionSkipScrapeReason(valviRel.Domain.AppointmentSession session, Dictionary<string, valviRel.Domain.SlotType> organisationSlotTypesById)
        {
            var slotTypeCounts = session.SlotTypes
                .Select(x => new
                {
                    x.Description,
                    x.Total,
                    x.Booked,
                    x.Embargoed,
                    x.Blocked,
                    IsBookable = organisationSlotTypesById.TryGet(x.SlotTypeId)?.IsBookable,
                })
                .ToImmutableArray();

            return Log.ForContext("slotDetails", slotTypeCounts, destructureObjects: true)
                .ForContext("sessionStart", session.Start)
                .ForContext("sessionEnd", session.End)
                .ForContext("sessionId", session.Id)
                .ForContext("sessionName", session.Name);
        }
        
        /// <summary>
        /// Unpacks the session's start and slot type summaries for the checks below.
        /// </summary>
        private SkipSessionSlotScrapeReason? _ShouldSkipScrapingSessionSlots(Dictionary<string, valviRel.Domain.SlotType> organisationSlotTypesById, DateTime endAtDateTimeExclusive, Predicate<string> shouldScrapeSlotTypeId, valviRel.Domain.AppointmentSession session) => _ShouldSkipScrapingSessionSlots(organisationSlotTypesById, endAtDateTimeExclusive, shouldScrapeSlotTypeId, session.Start, session.SlotTypes);

        /// <summary>
        /// Returns the first skip reason that applies, or null to scrape the session. In order: it
        /// starts at or after the window end; none of its slot types is wanted; every slot type is
        /// known and unbookable; every slot type is fully used. The two slot-type checks run only
        /// when the session lists slot types. An empty list also fails the last check, so such a
        /// session is scraped unless it starts too late.
        /// </summary>
        private SkipSessionSlotScrapeReason? _ShouldSkipScrapingSessionSlots(Dictionary<string, valviRel.Domain.SlotType> organisationSlotTypesById, DateTime endAtDateTimeExclusive, Predicate<string> shouldScrapeSlotTypeId, DateTime sessionStart, ImmutableArray<SessionSlotType> sessionSlotTypes)
        {
            if (sessionStart >= endAtDateTimeExclusive)
            {
                return SkipSessionSlotScrapeReason.SessionStartsAfterScrapePeriodEnd;
            }

            if (sessionSlotTypes.Any())
            {
                if (sessionSlotTypes.None(x => shouldScrapeSlotTypeId(x.SlotTypeId)))
                {
                    return SkipSessionSlotScrapeReason.SessionDoesNotContainSlotTypeToScrape;
                }

                // A type missing from the organisation's list gives null, which fails the pattern,
                // so one unknown type is enough to keep the session.
                if (sessionSlotTypes.Select(x => x.SlotTypeId).Select(slotTypeId => organisationSlotTypesById.TryGet(slotTypeId)).All(slotType => slotType is { IsBookable: false }))
                {
                    return SkipSessionSlotScrapeReason.AllSessionSlotTypesUnBookable;
                }
            }

            if (_AllSessionIsAlreadyBooked(sessionSlotTypes))
            {
                return SkipSessionSlotScrapeReason.SessionDoesNotContainAnyAvailableSlots;
            }

            return null;
        }

        internal static bool _AllSessionIsAlreadyBooked(valviRel.Domain.AppointmentSession session) => _AllSessionIsAlreadyBooked(session.SlotTypes);
        /// <summary>
        /// True when each slot type's whole total is taken by exactly one nonzero count among
        /// blocked, embargoed and booked. Example: total 5 with booked 5 gives true; total 5 with
        /// booked 3 and blocked 2 has two nonzero counts and gives false; total 5 with booked 3
        /// gives false. A type with total 0 gives false, and so does an empty list.
        /// </summary>
        internal static bool _AllSessionIsAlreadyBooked(ImmutableArray<SessionSlotType> slotTypes)
        {
            if (!slotTypes.Any())
            {
                return false;
            }

            return slotTypes.All(x =>
            {
                var effectiveCount = new[] { x.Blocked, x.Embargoed, x.Booked }
                    .Where(count => count > 0)
                    .ToArray();

                return effectiveCount.Length == 1 &&
                       effectiveCount.Sum() == x.Total;
            });
        }
        
        /// <summary>
        /// Matches the requested names against slot type display names, ignoring case under the
        /// current culture, and returns a test on the matching ids. Names that match nothing add
        /// nothing, so if none match, every slot type is rejected.
        /// </summary>
        private Predicate<string> _SlotTypeNamesToPredicate(IEnumerable<string> slotTypeNames, IEnumerable<valviRel.Domain.SlotType> organisationSlotTypes)
        {
            var lowerCaseSlotTypeNames = new HashSet<string>(slotTypeNames, StringComparer.CurrentCultureIgnoreCase);
            var slotTypeIds = organisationSlotTypes
                .Where(x => lowerCaseSlotTypeNames.Contains(x.Display))
                .Select(x => x.Id)
                .ToImmutableHashSet();
            
            return (slotTypeId) => slotTypeIds.Contains(slotTypeId);
        }

        /// <summary>
        /// Turns the window into whole dates with an inclusive end by stepping back one tick from
        /// the exclusive end. Example: an end at the midnight that starts day D+1 becomes
        /// 23:59:59.9999999 on day D, so the end date is D and day D+1 is not requested. An end of
        /// 14:00 on D also gives D.
        /// </summary>
        private (DateTime, DateTime) _GetInclusiveStartAndEndDate(DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive)
        {
            var inclusiveStartAtDate = startFromDateTimeInclusive.Date;
            var endAtDateTimeInclusive = endAtDateTimeExclusive.AddTicks(-1);
            var inclusiveEndAtDate = endAtDateTimeInclusive.Date; // Expected AppointmentConfig endAt filter is also inclusive
            Log.Information("Ticking back end from {exclusiveEnd} to {inclusiveEndDateTime} and setting as date {inclusiveStartDate}-{inclusiveEndDate}",
                endAtDateTimeExclusive,
                endAtDateTimeInclusive,
                inclusiveStartAtDate,
                inclusiveEndAtDate);
            return (inclusiveStartAtDate, inclusiveEndAtDate);
        }

        /// <summary>
        /// Filters to the exact window and splits on whether a patient is attached. The
        /// appointments with a patient are returned; the rest are only counted in the log.
        /// </summary>
        private ImmutableArray<ALTATECBookedAppointment> _GetBookedAppointmentsForJustUnregisteredPatients(ImmutableList<ALTATECBookedAppointment> allBookedAppointments, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive)
        {
            var (unregisteredPatientAppointments, otherAppointments) = allBookedAppointments
                .Where(x => x.Time >= startFromDateTimeInclusive && x.Time < endAtDateTimeExclusive)
                .Partition(x => x.Patient != null);

            Log.Information("PartnerApi: Detected {unregisteredCount} unregistered / {totalAppointmentCount} appointments, from: {from}", 
                otherAppointments.Length, 
                otherAppointments.Length + unregisteredPatientAppointments.Length, 
                startFromDateTimeInclusive);

            return unregisteredPatientAppointments;
        }

        /// <summary>
        /// A feature flag gates the session detail dump; the check for appointment session ids
        /// without fetched session data always runs.
        /// </summary>
        private void _LogPartialData(ICollection<valviRel.Domain.AppointmentSession> sessionsToLog, ImmutableArray<ALTATECBookedAppointment> altatecBookedAppointments)
        {
            if (_appSettings.IsFeatureEnabled(FeatureName.EnhancedDesktopScrapeLogging))
            {
                var sessionDetails = sessionsToLog.Select(s => new
                {
                    s.Id,
                    s.Name,
                    SiteName = s.Site?.Name
                }).ToArray();

                Log.ForContext("sessions", sessionDetails, destructureObjects: true).Information("Scraped Appointment Session Details");
            }

            var sessionIdsWithReferenceData = sessionsToLog.Select(x => x.Id).ToImmutableHashSet();
            var sessionIdsWithoutReferenceData = altatecBookedAppointments.Select(x => x.SessionId).Distinct()
                .WhereNot(x => sessionIdsWithReferenceData.Contains((int)x))
                .ToArray();

            if (sessionIdsWithoutReferenceData.Any())
            {
                Log.ForContext("sessionIds", sessionIdsWithoutReferenceData, destructureObjects: true).Information("Scraped appointments for session ids where no session information fetched");
            }
        }

        /// <summary>
        /// The appointment identifier is the slot id and must parse as an int. The cancel runs on
        /// the dynamic pool with search fallback, and the organisation's CDB is enforced.
        /// </summary>
        public Result CancelAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, string appointmentIdentifier)
        {
            if (orgData.AltatecCdb == null)
            {
                return Result.Fail("No CDB provided");
            }

            var slotId = appointmentIdentifier.TryParseInt();
            if (slotId == null)
            {
                return Result.Fail("Invalid appointment identifier");
            }

            return _ApiProviderSafeCall(ProviderPoolType.DynamicPool,
                x => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    x,
                    (id) => x.CancelAppointment(slotId.Value, id),
                    (id) => AuditMethod.Create(MethodName.AppointmentCancel, _CreateIdentityParamValue(id), _CreateAuditIfHasValue("AppointmentId", appointmentIdentifier))),
                altatecCdbIfProvided: orgData.AltatecCdb);
        }

        /// <summary>
        /// Used by the booking pre-check and post-check to confirm a booked slot belongs to the
        /// patient being booked.
        /// </summary>
        private static bool _SlotContainsPatient(ALTATECSlot slot, AltatecId patientAltatecId)
        {
            // The comparison uses the slot patient's AltatecId for the same CDB as the patient being
            // checked. A slot with no identity never matches.
            var containsPatient = slot.PatientIdentity?.PatientIdentity != null &&
                                  slot.PatientIdentity.PatientIdentity.GetAltatecIdFor(patientAltatecId.Cdb)?.SystemId == patientAltatecId.SystemId;
            return containsPatient;
        }

        /// <summary>
        /// Resolves the patient's AltatecId once, rereads the session's slots, then books. A slot
        /// already booked for this patient returns success without booking again. After a reported
        /// booking the slot is reread to verify it, and a check that cannot run counts as passed.
        /// </summary>
        public Result BookAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, BookableAppointmentSlot slot, string bookingNote)
        {
            if (orgData.AltatecCdb == null)
            {
                return Result.Fail("No CDB provided");
            }

            var cdb = orgData.AltatecCdb.Value;
            var slotId = slot.AppointmentId.TryParseInt();
            if (slotId == null)
            {
                return WrappedResult.FailStruct(false, "Invalid appointment identifier");
            }

            if (slot.AltatecSessionId == null)
            {
                return WrappedResult.FailStruct(false, "No AltatecSessionId provided");
            }

            const ProviderPoolType providerPoolType = ProviderPoolType.DynamicPool;
            // The AltatecId is resolved first, with search fallback and no audit, so the same Id is
            // used for the pre-check, the booking and the post-check.
            var getAltatecIdSelection = _ApiProviderSafeCall(providerPoolType, (IApiWrapper apiWrapper) => _PerformOnAltatecIdWithSearchFallback(
                    patientIdentifier,
                    apiWrapper,
                    (altatecId) => SystemProviderResult.Create(altatecId),
                    (_) => AuditMethod.NoAudit),
                altatecCdbIfProvided: cdb);

            if (!getAltatecIdSelection.Success)
            {
                return getAltatecIdSelection.MapProviderFail<Unit>();
            }

            var altatecId = getAltatecIdSelection.Result;

            var getSlotsResult = _ApiProviderSafeCall(providerPoolType,
                x => x.GetSlotsForSession(slot.AltatecSessionId.Value, slot.Time.Date),
                auditMethod: AuditMethod.Create(
                    MethodName.GetSlotsForSession,
                    _CreateAuditIfHasValue("AppointmentSessionId", slot.AltatecSessionId.ToString()),
                    _CreateAuditIfHasValue("DateOfSession", slot.Time.Date.ToString())),
                altatecCdbIfProvided: orgData.AltatecCdb);

            if (!getSlotsResult.Success)
            {
                return getSlotsResult.MapProviderFail<Unit>();
            }

            // A slot must match on id, start time and slot type description, ignoring case.
            // Several may match, so the checks below look at all of them.
            var matchingSlots = getSlotsResult.Result.FilterToImmutableArray(x => x.Id == slotId && x.Start == slot.Time &&
                                                                                   string.Equals(x.SlotTypeDescription, slot.SlotType, StringComparison.CurrentCultureIgnoreCase));

            if (matchingSlots.IsEmpty)
            {
                return Result.Fail("Slot not found");
            }

            // No matching slot is free. The call succeeds only if one is booked for this same
            // patient, so a repeated request is not reported as a failure.
            if (matchingSlots.None(x => x.Status == SlotStatus.SlotAvailable))
            {
                if (!matchingSlots.Any(x => x.Status == SlotStatus.Booked && _SlotContainsPatient(x, altatecId)))
                {
                    return Result.Fail("Slot not available");
                }
                else
                {
                    Log.Information("BookAppointment - patient already booked in slot {slotType}, appointment id {apptId} and sessionId {altatecSessionId}", slot.SlotType, slot.AppointmentId, slot.AltatecSessionId);
                    return Result.Succeed();
                }
            }
            
            // The booking call reports whether it took the slot; a successful call that did not
            // book becomes a failure below.
            var bookResult = _ApiProviderSafeCall(providerPoolType,
                apiWrapper => apiWrapper.BookAppointment(null, slotId.Value, altatecId, null, bookingNote).MapProvider(x => x.DidBookSlot),
                auditMethod: AuditMethod.Create(
                    MethodName.AppointmentBook,
                    _CreateIdentityParamValue(altatecId),
                    _CreateAuditIfHasValue("AppointmentId", slot.AppointmentId)),
                altatecCdbIfProvided: cdb);

            if (!bookResult.Success)
            {
                return bookResult;
            }

            if (!bookResult.Result)
            {
                return Result.Fail("Slot already booked");
            }
            
            // One check runs first, then up to three more while the slot still reads as not
            // booked. The loop test sees 3, 2 and 1 and passes, then stops at 0, so there are at
            // most four checks and three pauses.
            var retriesLeft = 3;
            var slotCheckResult = _CheckPatientWasActuallyBooked(
                orgData,
                providerPoolType,
                altatecId,
                slotId.Value,
                slot.AltatecSessionId.Value,
                slot.Time.Date);

            while (retriesLeft-- > 0 && slotCheckResult == BookAppointmentPostCheckResult.SlotNotBooked)
            {
                // Pauses through the system-calls abstraction between checks, with a fixed
                // argument of 40000.
                _systemCalls.ThreadSleep(40000);
                slotCheckResult = _CheckPatientWasActuallyBooked(
                    orgData,
                    providerPoolType,
                    altatecId,
                    slotId.Value,
                    slot.AltatecSessionId.Value,
                    slot.Time.Date);
            }

            // Only a confirmed mismatch fails the booking. FailedToPerform returns the booking
            // result because the check could not run.
            switch (slotCheckResult)
            {
                case BookAppointmentPostCheckResult.FailedToPerform:
                case BookAppointmentPostCheckResult.Passed:
                    return bookResult;
                case BookAppointmentPostCheckResult.SlotNotFound:
                    return Result.Fail("BookAppointment succeeded, but slot not found in post check");
                case BookAppointmentPostCheckResult.SlotNotBooked:
                    return Result.Fail("BookAppointment succeeded, but slot not in booked state in post check");
                case BookAppointmentPostCheckResult.SlotBookedForDifferentPatient:
                    return Result.Fail("BookAppointment succeeded, but slot booked for different patient in post check");
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Rereads the session's slots and classifies the booked slot. In order: the read failed,
        /// the slot is missing, it has no patient or is not booked, it is booked for someone else,
        /// or the check passed. Because of that order, a slot without a patient identity reads as
        /// not booked.
        /// </summary>
        private BookAppointmentPostCheckResult _CheckPatientWasActuallyBooked(
            OrganisationData orgData,
            ProviderPoolType providerPoolType,
            AltatecId altatecId,
            int slotId,
            int sessionId,
            DateTime sessionDate)
        {
            var getSlotsResult = _ApiProviderSafeCall(providerPoolType,
                x => x.GetSlotsForSession(sessionId, sessionDate),
                auditMethod: AuditMethod.Create(MethodName.GetSlotsForSession, _CreateAuditIfHasValue("AppointmentSessionId", sessionId.ToString()), _CreateAuditIfHasValue("DateOfSession", sessionDate.ToString())),
                altatecCdbIfProvided: orgData.AltatecCdb);

            if (!getSlotsResult.Success)
            {
                Log.Information(
                    "Failed to perform post booking appointment check - assuming would have been successful");
                return BookAppointmentPostCheckResult.FailedToPerform;
            }

            // Matched by slot id only; the start time and slot type were checked before booking.
            var slotInformation = getSlotsResult.Result.FirstOrDefault(x => x.Id == slotId);
            if (slotInformation == null)
            {
                return BookAppointmentPostCheckResult.SlotNotFound;
            }

            if (slotInformation.PatientIdentity == null || !slotInformation.IsBooked)
            {
                Log.ForContext(_runbookUrl, _bookingFailedVerification)
                    .Information("BookAppointment succeeded, but slot not in booked state in post check, has state {status}", slotInformation.Status);
                return BookAppointmentPostCheckResult.SlotNotBooked;
            }

            if (!_SlotContainsPatient(slotInformation, altatecId))
            {
                return BookAppointmentPostCheckResult.SlotBookedForDifferentPatient;
            }

            return BookAppointmentPostCheckResult.Passed;
        }

        /// <summary>
        /// Drops null entries and repeats and unwraps the rest. Example: [null, WrongPartnerKey,
        /// WrongPartnerKey] gives [WrongPartnerKey]; all nulls give an empty array.
        /// </summary>
        private T[] _ToArrayOfValues<T>(IEnumerable<T?> items) where T : struct =>
            items
                .Where(x => x.HasValue)
                .Distinct()
                .ToArray(x => x.Value);

        /// <summary>
        /// Tries the stored AltatecId for the wrapper's CDB first, then falls back to an NHS-number
        /// search. The first failure's result is kept so the caller gets the most direct error
        /// rather than the search's.
        /// </summary>
        private SystemProviderResult<T> _PerformOnAltatecIdWithSearchFallback<T>(
            PatientIdentity patientIdentifier, IApiWrapper apiWrapper,
            Func<AltatecId, SystemProviderResult<T>> fnPerform,
            Func<AltatecId, AuditMethod> fnGetAuditMethod)
        {
            // Without a CDB no AltatecId can be chosen, so neither the call nor the search is
            // made.
            var cdb = apiWrapper.Cdb;
            if (cdb == null)
            {
                return SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Empty CDB - cannot get AltatecId", MessageType.AddressInvalid);
            }

            // Holds the first failure, whether from the stored Id or the searched one, and is
            // returned if nothing later succeeds.
            SystemProviderResult<T> performResult = null;

            var altatecId = patientIdentifier.GetAltatecIdFor(cdb.Value);
            if (altatecId != null)
            {
                var sw = _StartStopwach();
                var result = fnPerform(altatecId);
                var auditMethod = fnGetAuditMethod(altatecId);
                _Audit(cdb, auditMethod, result, sw);
                if (result.Success)
                {
                    return result;
                }

                performResult = result;
            }

            var nhs = patientIdentifier.GetNhsNumber();
            if (nhs != null)
            {
                var sw = _StartStopwach();
                var searchResult = apiWrapper.SearchPatients(nhs);
                var auditMethod = AuditMethod.Create(MethodName.SearchPatients, _CreateAuditIfHasValue("NHSNumber", nhs));
                _Audit(cdb, auditMethod, searchResult, sw);
                if (!searchResult.Success)
                {
                    return performResult ?? searchResult.MapProviderFail<T>();
                }

                // The search is by NHS number, but the returned records are filtered to exact
                // matches, and exactly one must remain. Example: two exact matches give a
                // multiple-match warning, unless an earlier failure is held, which is returned
                // instead.
                var demographicsWithSameNhs = searchResult.Result
                    .FilterToImmutableList(x => x.PatientIdentity.GetNhsNumber() == nhs);

                if (demographicsWithSameNhs.Count != 1)
                {
                    return performResult ?? (demographicsWithSameNhs.IsEmpty
                               ? SystemProviderResult.Fail<T>(SystemProviderStateType.Warning, "Could not find patient in Altatec", MessageType.NoRecord)
                               : SystemProviderResult.Fail<T>(SystemProviderStateType.Warning, "Multiple patients match NHSNumber", MessageType.NoRecord));
                }

                // A record without an AltatecId for this CDB ends the fallback with the held
                // failure or the no-identifier warning.
                var altatecIdFromSearch = demographicsWithSameNhs[0].PatientIdentity.GetAltatecIdFor(cdb.Value);
                if (altatecIdFromSearch != null)
                {
                    if (altatecId != null && !altatecIdFromSearch.EqualsSafe(altatecId))
                    {
                        Log.Information("PartnerApi: AltatecId for given cdb has changed after searching by NHSNumber. Cdb: {cdb}, OriginalId: {originalId}, SearchId: {searchId}", cdb, altatecId.SystemId, altatecIdFromSearch.SystemId);
                    }

                    // The call is rerun only with an Id that differs from the stored one, since
                    // repeating the same Id would repeat its failure. Example: stored Id 42 fails
                    // and the search finds 43, so the change is logged and the call reruns with
                    // 43.
                    if (!altatecIdFromSearch.EqualsSafe(altatecId))
                    {
                        var searchedStopwatch = _StartStopwach();
                        var searchedResult = fnPerform(altatecIdFromSearch);
                        var searchedAuditMethod = fnGetAuditMethod(altatecIdFromSearch);
                        _Audit(cdb, searchedAuditMethod, searchedResult, searchedStopwatch);
                        if (searchedResult.Success)
                        {
                            return searchedResult;
                        }

                        performResult = performResult ?? searchedResult;
                    }
                }
            }

            // Reached when nothing succeeded. The warning applies when no patient call ran: either
            // there was no NHS number, or the single match had no AltatecId for this CDB.
            return performResult ?? SystemProviderResult.Fail<T>(SystemProviderStateType.Warning, "No valid patient identifier provided", MessageType.NoRecord);
        }
        
        /// <summary>
        /// A null result, or one without an AltatecId, becomes none selected. The reason falls back to
        /// the enum's default value.
        /// </summary>
        private static SystemProviderResult<PatientSelection> _MapPatientSelection(SystemProviderResult<AltatecIdSelection> result)
            => result.MapProvider(result.Result?.AltatecId != null
                ? PatientSelection.CreateSelected(new PatientIdentity(result.Result.AltatecId))
                : PatientSelection.CreateNoneSelected(result.Result?.NoneSelectedReason ?? default(NoneSelectedReason)));

        /// <summary>
        /// Overwrites the cached user with whatever the call returned; SetUserData accepts null and
        /// then clears both user fields.
        /// </summary>
        private SystemProviderResult<PartnerApiUser> _GetAndCacheUser()
        {
            var userResult = _ApiProviderSafeCall(ProviderPoolType.DynamicPool, x => x.GetUser(), AuditMethod.Create(MethodName.GetUser));
            _pushCache.SetUserData(userResult.Result);
            return userResult;
        }

        /// <summary>
        /// Caches only the organisation's push data; a null result clears it.
        /// </summary>
        private SystemProviderResult<PartnerApiOrganisation> _GetAndCacheOrganisation()
        {
            var organisationResult = _ApiProviderSafeCall(ProviderPoolType.DynamicPool, x => x.GetOrganisation(), AuditMethod.Create(MethodName.GetOrganisation));
            _pushCache.SetOrganisationData(organisationResult.Result?.OrganisationPushData);
            return organisationResult;
        }

        /// <summary>
        /// Strict variant of the safe call. The AltatecId must already be stored for the wrapper's
        /// CDB, there is no search fallback and no organisation CDB match, and the audit uses the
        /// resolved Id.
        /// </summary>
        private SystemProviderResult<T> _ApiProviderSafeCallForPatientId<T>(ProviderPoolType poolType, PatientIdentity patient,
            Func<IApiWrapper, AltatecId, SystemProviderResult<T>> fnPerform, Func<AltatecId, AuditMethod> fnGetAuditMethod)
        {
            return _providerPoolSet
                .GetProviderPool(poolType)
                .PerformOnPool(x =>
                {
                    var cdb = x.Cdb;
                    if (cdb == null)
                    {
                        return SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Empty CDB - cannot get AltatecId", MessageType.AddressInvalid);
                    }

                    var altatecId = patient.GetAltatecIdFor(cdb.Value);
                    if (altatecId == null)
                    {
                        return SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Could not get AltatecId for CDB", MessageType.AddressInvalid);
                    }

                    var sw = _StartStopwach();
                    var result = fnPerform(x, altatecId);
                    var auditMethod = fnGetAuditMethod(altatecId);
                    _Audit(x.Cdb, auditMethod, result, sw);

                    return result;
                });
        }

        /// <summary>
        /// Runs one call on a pool wrapper with an optional CDB guard and one audit event. A
        /// mismatch returns a failure before the call and sends no audit; a null organisation CDB
        /// skips the guard.
        /// </summary>
        private SystemProviderResult<T> _ApiProviderSafeCall<T>(ProviderPoolType poolType, Func<IApiWrapper, SystemProviderResult<T>> fnPerform, AuditMethod auditMethod = null, int? altatecCdbIfProvided = null)
        {
            return _providerPoolSet.GetProviderPool(poolType)
                .PerformOnPool(x =>
                {
                    var sw = _StartStopwach();
                    if (altatecCdbIfProvided != null && altatecCdbIfProvided != x.Cdb)
                    {
                        Log.Information("Mismatched Organisation Cdb {Expected} {Actual}", altatecCdbIfProvided, x.Cdb);
                        return SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Mismatched Organisation Cdb", MessageType.MissingParamater);
                    }

                    var result = fnPerform(x);
                    _Audit(x.Cdb, auditMethod, result, sw);
                    return result;
                });
        }

        private static Stopwatch _StartStopwach() => Stopwatch.StartNew();

        /// <summary>
        /// Sends nothing for a null method or an empty event type. Failures carry their error text,
        /// and the user id comes from the push cache.
        /// </summary>
        private void _Audit(int? cdb, AuditMethod auditMethod, Result result, Stopwatch sw)
        {
            if (auditMethod == null || auditMethod.EventType.IsNullOrEmpty())
            {
                return;
            }

            var error = result.Success ? null : result.Error;
            _partnerApiAuditor.SendPartnerApiAuditEvent(cdb, _pushCache.UniqueUserId(), auditMethod.EventType, auditMethod.Parameters,
                result.Success, error, sw.Elapsed);
        }

        /// <summary>
        /// Audits the patient's system id under the InternalPatientNumber name.
        /// </summary>
        private NameValuePair _CreateIdentityParamValue(AltatecId altatecId)
        {
            return _CreateAuditIfHasValue("InternalPatientNumber", altatecId.SystemId.ToString());
        }

        private static NameValuePair _CreateAuditIfHasValue(string name, string value)
        {
            return NameValuePair.CreateIfHasValue(name, value);
        }

        /// <summary>
        /// A clinician's id is the holder's user id as text.
        /// </summary>
        private static Clinician _MapSessionHolderToClinician(AppointmentHolder holder)
        {
            return new Clinician($"{holder.UserId}", holder.Name);
        }

        /// <summary>
        /// Reads the task's Result, so it is meant for tasks already waited on, and turns it into a
        /// result without a payload.
        /// </summary>
        private static SystemProviderResult<Valvirel.Library.Extensions.Unit> _ToUnitResult<T>(Task<SystemProviderResult<T>> taskResult)
        {
            return taskResult.Result.ToUnitProvider();
        }

        /// <summary>
        /// Holds the user and organisation data sent with each record write and the user id stamped
        /// on audit events. Its fields are set separately, so the user part and the organisation
        /// part can be refreshed or missing on their own.
        /// </summary>
        private class WriteToRecordPushCache
        {
            private string _userUniqueId;
            private UserPushData _userPushData;
            private OrganisationPushData _organisationPushData;

            public UserPushData GetUserData() => _userPushData;
            public string UniqueUserId() => _userUniqueId;
            public OrganisationPushData GetOrganisationData() => _organisationPushData;
            public void SetUserData(PartnerApiUser user)
            {
                _userPushData = user?.UserPushData;
                _userUniqueId = user?.UniqueId;
            }
            public void SetOrganisationData(OrganisationPushData organisationPushData) => _organisationPushData = organisationPushData;
            public void Clear()
            {
                _userUniqueId = null;
                _userPushData = null;
                _organisationPushData = null;
            }
        }
        
        /// <summary>
        /// Pairs demographics with the registration and death flags built from the coded record;
        /// both are fixed at construction.
        /// </summary>
        private class PartnerApiPatientDemographicsWithRegistration : IPatientDemographicsWithRegistration
        {
            public PartnerApiPatientDemographicsWithRegistration(IPatientDemographics patientDemographics, PatientRegistration patientRegistration)
            {
                PatientDemographics = patientDemographics;
                PatientRegistration = patientRegistration;
            }

            public IPatientDemographics PatientDemographics { get; }

            public PatientRegistration PatientRegistration { get; }
        }
        
        /// <summary>
        /// Outcomes of the post-booking slot check; only the three mismatch outcomes turn a booking
        /// into a failure.
        /// </summary>
        private enum BookAppointmentPostCheckResult
        {
            FailedToPerform,
            SlotNotFound,
            SlotNotBooked,
            SlotBookedForDifferentPatient,
            Passed
        }

        /// <summary>
        /// Reasons logged when a session's slot fetch is skipped.
        /// </summary>
        private enum SkipSessionSlotScrapeReason
        {
            AllSessionSlotTypesUnBookable,
            SessionDoesNotContainSlotTypeToScrape,
            SessionStartsAfterScrapePeriodEnd,
            SessionDoesNotContainAnyAvailableSlots,
        }
    }
}
