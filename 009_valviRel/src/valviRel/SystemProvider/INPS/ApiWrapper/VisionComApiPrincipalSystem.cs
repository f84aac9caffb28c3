/*
 * Adapts the Vision COM API wrapper to the principal-system interface. Each operation that reaches
 * the wrapper goes through _PerformWithRegistration. Under one lock, it registers lazily, caches
 * the registration data, runs the operation and may send a GPSoC audit event.
 * ResetOnSettingsChange drops the cached registration and closes the connection, so the next call
 * registers again. Appointments, attachments, search and active problems return fixed failures or
 * empty lists without calling the wrapper. WriteToRecord tries a SNOMED-mapped write first when a
 * feature flag is on, and falls back to an unmapped write if that fails.
 */
using System;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using static valviRel.GpClinicalSystem.PublicDto.ClientAuditData;
using valviRel.Shared;
using valviRel.Shared.Attachments;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using Serilog;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    public class VisionComApiPrincipalSystem : IVisionApiPrincipalSystem
    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IVisionPollSettings _pollSettings;
        private readonly IVisionComApiWrapper _visionApiWrapper;
        private readonly IGPSoCAuditor _auditor;
        private readonly IReadAppSettings _appSettings;

        /// <summary>
        /// Cached registration from the wrapper. Null means either that nothing has registered yet,
        /// that the last attempt returned no data, or that a settings reset cleared it. Apart from
        /// the unlocked fast check in ResetOnSettingsChange, it is only read or written while
        /// _apiLock is held.
        /// </summary>
        private RegistrationData _registrationResult;

        /// <summary>
        /// Shared result returned by the registration checks. It is reached only after
        /// _PerformWithRegistration has found non-null registration data, so returning it means
        /// registration is in place.
        /// </summary>
        private static readonly SystemProviderResult<RegistrationResult> _registerSuccess =
            SystemProviderResult.Create(RegistrationResult.Ready);

        public PrincipalSystemApiType Type { get; } = PrincipalSystemApiType.Vision;

        /// <summary>
        /// Serialises registration, every wrapper call and the clearing of the cached registration.
        /// </summary>
        private readonly object _apiLock = new object();

        public VisionComApiPrincipalSystem
        (
            ISchedulerProvider schedulerProvider,
            IVisionPollSettings pollSettings,
            IVisionComApiWrapper visionApiWrapper,
            IGPSoCAuditor auditor,
            IReadAppSettings appSettings
        )
        {
            _schedulerProvider = schedulerProvider;
            _pollSettings = pollSettings;
            _visionApiWrapper = visionApiWrapper;
            _auditor = auditor;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Reports every optional feature as unsupported, whatever the patient.
        /// </summary>
        public PrincipalSystemFeatureState IsOptionalFeatureSupported
            (PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity) =>
            PrincipalSystemFeatureState.UnSupported;

        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported
            (PrincipalSystemOptionalFeature feature) =>
            PrincipalSystemFeatureSupportType.NotSupported;

        public SearchType GetSupportedSearch() => SearchType.QueryString;

        /// <summary>
        /// Registration goes through the same path as every other call, with no audit event. A
        /// failed registration comes back as the shared "Failed Registration" result rather than
        /// _registerSuccess.
        /// </summary>
        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine()
        {
            var api =
                _PerformWithRegistration<RegistrationResult>
                (
                    (regResult, _) => _registerSuccess,
                    _NoAudit
                );


            // Both a failed registration and a result whose CanUseApi is false are reported as an
            // initial registration failure, with the raw result attached.
            if (!api.Success || !api.Result.CanUseApi)
            {
                var errorType = InitialRegistrationResult.ErrorType.InitialRegistrationFailure;
                return RegistrationRoutineResult.FromRegistrationFailed
                (
                    InitialRegistrationResult.Failed(errorType),
                    api
                );
            }

            // Confirm demographic endpoints are working, by making some simple safe calls
            var getPatientNumber = _GetPatientIdentifier();
            // This call reuses the registration just cached, so it does not register again. Its
            // failure is mapped to a Unit result so it fits the list of post-registration
            // failures.
            if (!getPatientNumber.Success)
            {
                var errorType = InitialRegistrationResult.ErrorType.InitialRegistrationFailure;
                var failedResult = InitialRegistrationResult.Failed(errorType);
                var postApiFailedResults = new[]
                {
                    getPatientNumber.MapProviderFail<Unit>(),
                }.ToImmutableList();

                return RegistrationRoutineResult.FromPostRegisterApiCallsFailed(failedResult, postApiFailedResults);
            }

            return RegistrationRoutineResult.Success;
        }

        /// <summary>
        /// The unlocked null check avoids taking the lock when nothing is cached.
        /// </summary>
        public void ResetOnSettingsChange()
        {
            // Ensure that we can see all results with the next 'registration check'.
            if (this._registrationResult == null)
            {
                return;
            }

            lock (_apiLock)
            {
                // The value is checked again under the lock, because another thread may have
                // cleared it between the first check and taking the lock.
                if (this._registrationResult == null)
                    return;

                this._registrationResult = null;
                // The connection is closed while the lock is held, so the close cannot interleave
                // with an operation running inside _PerformWithRegistration.
                _visionApiWrapper.CloseConnection();
            }
        }

        /// <summary>
        /// No change detection happens here. Every poll tick from the shared helper is reported as
        /// true, that is, as a possible patient change.
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token) =>
            PrincipalSystemHelpers
                .GeneratePatientChangeTicks(_schedulerProvider, _pollSettings, token)
                .Select(_ => true);

        /// <summary>
        /// Empty completes at once without emitting, so no process-change notifications ever
        /// arrive.
        /// </summary>
        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token) => Observable.Empty<Unit>();

        /// <summary>
        /// Triggers registration if nothing is cached and reports Ready when registration data
        /// exists.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterAndGetResult() =>
            _PerformWithRegistration<RegistrationResult>
            (
                (regReult, _) => _registerSuccess,
                _NoAudit
            );


        /// <summary>
        /// Returns the user from the cached registration without a further wrapper call. An audit
        /// is sent only if the created audit method has a non-empty event type.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemUser> GetUser() =>
            _PerformWithRegistration
            (
                regData => SystemProviderResult.Create<IPrincipalSystemUser>(regData.User),
                arg => new AuditParams(
                    arg.User,
                    arg.Organisation,
                    AuditMethod.Create(nameof(GetUser)))
            );

        public SystemProviderResult<IPrincipalSystemOrganisation> GetOrganisation() =>
            _PerformWithRegistration
            (
                regData => SystemProviderResult.Create<IPrincipalSystemOrganisation>(regData.Organisation),
                arg => new AuditParams(
                    arg.User,
                    arg.Organisation,
                    AuditMethod.Create(nameof(GetOrganisation)))
            );

        /// <summary>
        /// Polling and direct lookups share one implementation, so both take the lock and may
        /// register.
        /// </summary>
        public SystemProviderResult<PatientSelection> GetPatientIdentifierPoll() => _GetPatientIdentifier();

        public SystemProviderResult<PatientSelection> GetPatientIdentifier() => _GetPatientIdentifier();

        private SystemProviderResult<PatientSelection> _GetPatientIdentifier() =>
            _PerformWithRegistration<PatientSelection>
            (
                (regData, api) =>
                {
                    // Asks the wrapper for the currently selected patient within the registered
                    // organisation, not any organisation passed by a caller.
                    var result = api.GetVisionIdSelection(regData.OrganisationNationalCode);

                    // A missing result or missing VisionId is treated as no selection. When the
                    // whole result is null, the reason falls back to default(NoneSelectedReason).
                    var identifierResult = result.Result?.VisionId != null
                        ? PatientSelection.CreateSelected(new PatientIdentity(result.Result.VisionId))
                        : PatientSelection.CreateNoneSelected(result.Result?.NoneSelectedReason ?? default(NoneSelectedReason));

                    // The built selection is returned through the wrapper's result via MapProvider
                    // rather than as a fresh success.
                    return result.MapProvider(identifierResult);
                },
                _NoAudit
            );

        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            // Logs a warning and returns an error at once, without taking the lock or registering.
            _LogWarning($"{nameof(VisionComApiPrincipalSystem)}: {nameof(GetPatientDemographicsWithRegistration)}: Should not have Pathways enabled for Vision practices");

            return SystemProviderResult.Error<IPatientDemographicsWithRegistration>($"{nameof(GetPatientDemographicsWithRegistration)} not supported on Vision API", MessageType.ProviderPrincipalSystemCallException);
        }

        /// <summary>
        /// The audit carries one patient parameter: the Vision internal number if known, otherwise
        /// the NHS number.
        /// </summary>
        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity patientIdentifier) =>
            _PerformWithRegistration<IPatientDemographics>
            (
                (reg, x) => x.GetPatientDemographics(reg.OrganisationNationalCode, patientIdentifier),
                x => new AuditParams(
                    x.User,
                    x.Organisation,
                    AuditMethod.Create(
                        nameof(GetPatientDemographics),
                        _CreateIdentityParamValue(x, patientIdentifier)
                    )
                )
            );

        /// <summary>
        /// Passing null for the organisation skips the national-code mismatch check. The cast
        /// throws InvalidCastException if the record does not implement IConsentRecord.
        /// </summary>
        public SystemProviderResult<IConsentRecord> GetConsentRecord(PatientIdentity patientIdentifier) =>
            _GetMedicalRecord(null, patientIdentifier).MapProvider(x => (IConsentRecord)x);

        public SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _GetMedicalRecord(orgData, patientIdentifier).MapProvider(x => (IPatientDemographicsWithConsentRecord)x);

        public SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(PatientIdentity patientIdentifier)
        {
            return SystemProviderResult.Fail<ImmutableArray<Problem>>(SystemProviderStateType.Valid, $"{nameof(GetActiveProblems)} not implemented", MessageType.ProviderPrincipalSystemCallException);
        }

        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(PatientIdentity patientIdentifier)
        {
            _LogWarning($"VisionPrincipalSystem: {nameof(GetMedicalRecord)} Should not be used in production code path - not fully implemented");
            return _GetMedicalRecord(null, patientIdentifier);
        }

        /// <summary>
        /// The organisation code is used only for the mismatch log. The read always runs against
        /// the registered organisation.
        /// </summary>
        private SystemProviderResult<IMedicalRecord> _GetMedicalRecord(OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _PerformWithRegistration<IMedicalRecord>
            (
                (reg, x) => x.GetMedicalRecord(reg.OrganisationNationalCode, patientIdentifier).MapProvider(y => (IMedicalRecord)y),
                x => new AuditParams(
                    x.User,
                    x.Organisation,
                    AuditMethod.Create(
                        nameof(GetMedicalRecord),
                        _CreateIdentityParamValue(x, patientIdentifier)
                    )
                ),
                orgData?.NationalCode
            );

        /// <summary>
        /// Audited under the event name GetMedicalRecord, the same name the structured read uses.
        /// </summary>
        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _PerformWithRegistration<RawMedicalRecord>
            (
                (reg, x) => x.GetMedicalRecordRaw(reg.OrganisationNationalCode, patientIdentifier).MapProvider(y => (RawMedicalRecord)y),
                x => new AuditParams(
                    x.User,
                    x.Organisation,
                    AuditMethod.Create(
                        nameof(GetMedicalRecord),
                        _CreateIdentityParamValue(x, patientIdentifier)
                    )
                ),
                orgData?.NationalCode
            );

        /// <summary>
        /// Unlike the other patient reads, the audit for this call carries no patient parameter.
        /// </summary>
        public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity patientIdentifier) =>
            _PerformWithRegistration(
                (reg, x) => x.GetCodedRecord(
                    reg.OrganisationNationalCode,
                    patientIdentifier
                ),
                x => new AuditParams(
                    x.User,
                    x.Organisation,
                    AuditMethod.Create(
                        nameof(GetCodedRecord)
                    )
                )
            );

        public Result WriteToRecord(OrganisationData orgData, PatientIdentity patientIdentifier, CreateConsultation domainConsultation, bool isBackgroundProcess)
        {
            // Each call of this local function takes the lock separately and produces its own
            // audit event. The audit data is built by the wrapper with the same mapping flag as
            // the write, then serialised into the audit parameters.
            SystemProviderResult<Unit> _Write(bool useSnomedCodeMapping) =>
                _PerformWithRegistration
                (
                    (reg, x) => x.WriteToRecord(reg.OrganisationNationalCode,
                        patientIdentifier,
                        domainConsultation,
                        useSnomedCodeMapping),
                    x => new AuditParams(
                        x.User,
                        x.Organisation,
                        AuditMethod.Create(
                            nameof(WriteToRecord),
                            _CreateIdentityParamValue(x, patientIdentifier),
                            _CreateAuditIfHasValue("WriteToRecordData", _visionApiWrapper.CreateWriteToRecordAuditData(x.OrganisationNationalCode, patientIdentifier, domainConsultation, useSnomedCodeMapping).SerializeSimple())
                        )
                    ),
                    orgData?.NationalCode);

            // A background write is only logged; the write still goes ahead below.
            if (isBackgroundProcess) { _LogWarning($"Writing to Vision medical record as a background process is not supported."); }

            // Master is disabled
            if (!_appSettings.IsFeatureEnabled(FeatureName.VisionIntegrationImprovement))
            {
                // With the flag off, exactly one unmapped write is made.
                return _Write(false);
            }

            // With the flag on, a failed mapped write is retried unmapped, giving two audit
            // events. For example, if the mapped write fails and the unmapped one succeeds, the
            // caller sees success while the audit holds one failed and one successful
            // WriteToRecord event.
            var withArchitectureRead = _Write(true);
            if (!withArchitectureRead.Success)
            {
                return _Write(false);
            }

            return withArchitectureRead;
        }

        /// <summary>
        /// Swaps the patient in the registered organisation and audits it with the patient
        /// parameter.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier) =>
            _PerformWithRegistration
            (
                (reg, x) => x.SwapPatient(reg.OrganisationNationalCode, patientIdentifier),
                x => new AuditParams(
                    x.User,
                    x.Organisation,
                    AuditMethod.Create(
                        nameof(SwapPatient),
                        _CreateIdentityParamValue(x, patientIdentifier)
                    )
                )
            );

        /// <summary>
        /// Search always fails without touching the wrapper or registration.
        /// </summary>
        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams) => WrappedResult.Fail<ImmutableList<MatchedPatientDemographics>>($"{nameof(GetPatientDemographicsWithRegistration)} not supported on Vision COM API");

        /// <summary>
        /// Returns an empty success, so callers see no changed patients. The next two methods
        /// behave the same way.
        /// </summary>
        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate) => WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate) => WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number) => WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);

        /// <summary>
        /// Fails with state Valid and MessageType.None, unlike GetActiveProblems, which uses
        /// ProviderPrincipalSystemCallException. The later appointment and attachment methods
        /// follow the same pattern.
        /// </summary>
        public SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive)
        {
            _LogWarning($"Vision: {nameof(GetBookedAppointmentSlots)} not implemented for Vision");

            return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(SystemProviderStateType.Valid, $"{nameof(GetBookedAppointmentSlots)} not implemented for Vision", MessageType.None);
        }

        public SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(OrganisationData orgData,
            DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive, ImmutableArray<string>? slotTypes = null)
        {
            _LogWarning($"Vision: {nameof(GetBookableAppointmentSlots)} not implemented for Vision");

            return SystemProviderResult.Fail<AppointmentSlotsResult<BookableAppointmentSlot>>(SystemProviderStateType.Valid, $"{nameof(GetBookableAppointmentSlots)} not implemented for Vision", MessageType.None);
        }

        public Result CancelAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, string appointmentIdentifier)
        {
            _LogWarning($"Vision: {nameof(CancelAppointment)} not implemented for Vision");

            return Result.Fail($"{nameof(CancelAppointment)} not implemented for Vision");
        }

        public Result BookAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, BookableAppointmentSlot slot, string bookingNote)
        {
            _LogWarning($"Vision: {nameof(BookAppointment)} not implemented for Vision");

            return Result.Fail($"{nameof(BookAppointment)} not implemented for Vision");
        }

        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier)
        {
            _LogWarning($"Vision: {nameof(GetAttachments)} not implemented for Vision");

            return SystemProviderResult.Fail<ImmutableArray<ProviderAttachmentMetadata>>(SystemProviderStateType.Valid, $"{nameof(GetAttachments)} not implemented for Vision", MessageType.None);
        }

        public SystemProviderResult<Attachment> GetAttachment(PatientIdentity patientIdentifier, string documentId)
        {
            _LogWarning($"Vision: {nameof(GetAttachment)} not implemented for Vision");

            return SystemProviderResult.Fail<Attachment>(SystemProviderStateType.Valid, $"{nameof(GetAttachment)} not implemented for Vision", MessageType.None);
        }

        /// <summary>
        /// Every warning from this class is tagged with the Vision integration alert route.
        /// </summary>
        private static void _LogWarning(string messageTemplate) =>
            LogWith.SentryRouteTagWarning(DesktopSentryAlertRoute.VisionIntegration, messageTemplate);

        /// <summary>
        /// Adapts operations that need only the registration data to the full overload, which
        /// ignores the wrapper argument in that case.
        /// </summary>
        private SystemProviderResult<T> _PerformWithRegistration<T>
        (
            Func<RegistrationData, SystemProviderResult<T>> fnPerform,
            Func<RegistrationData, AuditParams> fnGetAudit
        ) => _PerformWithRegistration((reg, x) => fnPerform(reg), fnGetAudit);

        private SystemProviderResult<T> _PerformWithRegistration<T>
        (
            Func<RegistrationData, IVisionComApiWrapper, SystemProviderResult<T>> fnPerform,
            Func<RegistrationData, AuditParams> fnGetAudit,
            string nationalCodeIfSpecified = null
        )
        {
            // The lock covers registration, the operation and sending the audit, so concurrent
            // callers wait for a whole wrapper call to finish.
            lock (_apiLock)
            {
                if (_registrationResult == null)
                {
                    // Registration runs only when nothing is cached. If Register yields no data,
                    // the cache stays null and the next call tries again.
                    var registerResult = _visionApiWrapper.Register();
                    _registrationResult = registerResult.Result;
                }

                // Success is false if registration fails.
                var registration = _registrationResult;
                if (registration == null)
                {
                    // The operation and auditing are skipped entirely when there is no
                    // registration.
                    return _GetFailedRegistrationResult<T>();
                }

                // Check if the organisation national code as expected
                if (nationalCodeIfSpecified != null && registration.OrganisationNationalCode != nationalCodeIfSpecified)
                {
                    Log.Information("Mismatched organisation national code {Expected} {Actual}", nationalCodeIfSpecified, registration.Organisation.NationalCode);
                    // can not explicitly change org while here
                }

                // Timing starts before the operation, so the elapsed time covers the wrapper call
                // and building the audit parameters.
                var timer = Stopwatch.StartNew();
                var result = fnPerform(registration, _visionApiWrapper);
                // A null fnGetAudit yields null parameters, so no audit is sent.
                var auditParams = fnGetAudit?.Invoke(registration);

                var methodApiAudit = auditParams?.Method;
                // No audit is sent when the method is null or its event type is null or empty.
                if (methodApiAudit != null && !methodApiAudit.EventType.IsNullOrEmpty())
                {
                    // The error text is passed only for failed results.
                    string auditError = result.Success ? null : result.Error;
                    _auditor.SendGpSocAuditEvent(
                        "Vision",
                        auditParams.Organisation?.NationalCode,
                        auditParams.User?.UniqueId,
                        methodApiAudit.EventType,
                        methodApiAudit.Parameters,
                        result.Success,
                        auditError,
                        timer.Elapsed
                    );
                }

                return result;
            }
        }

        /// <summary>
        /// Unlike the feature failures, which use state Valid, a failed registration uses state
        /// Error.
        /// </summary>
        private SystemProviderResult<T> _GetFailedRegistrationResult<T>() => SystemProviderResult.Fail<T>(
            SystemProviderStateType.Error, "Failed Registration", MessageType.ProviderPrincipalSystemCallException);

        /// <summary>
        /// Supplies user and organisation with AuditMethod.NoAudit for operations that still need
        /// an audit-parameter factory.
        /// </summary>
        private AuditParams _NoAudit(RegistrationData arg) =>
            new AuditParams(
                arg.User,
                arg.Organisation,
                AuditMethod.NoAudit
            );

        /// <summary>
        /// Picks one identifying audit value: the Vision patient number for the registered
        /// organisation first, then the NHS number. It returns null when neither is available.
        /// </summary>
        private NameValuePair _CreateIdentityParamValue(RegistrationData registrationData, PatientIdentity patientIdentifier)
        {
            var visionIdentifier = _GetVisionIdentifier(registrationData, patientIdentifier);
            if (visionIdentifier?.PatientId != null)
            {
                return _CreateAuditIfHasValue("InternalPatientNumber", visionIdentifier?.PatientId.ToString());
            }

            // Reached when no Vision id exists for the registered organisation, or that id has no
            // PatientId.
            var nhsNumber = patientIdentifier.GetNhsNumber();
            if (!nhsNumber.IsNullOrEmpty())
            {
                return _CreateAuditIfHasValue("NHSNumber", nhsNumber);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Looks up the patient's id under the registered organisation's code, not under any
        /// organisation passed to the public method.
        /// </summary>
        private VisionId _GetVisionIdentifier(RegistrationData registrationData, PatientIdentity patientIdentifier) =>
            patientIdentifier.GetVisionIdFor(registrationData.OrganisationNationalCode);

        private static NameValuePair _CreateAuditIfHasValue(string name, string value)
        {
            return NameValuePair.CreateIfHasValue(name, value);
        }
    }
}
