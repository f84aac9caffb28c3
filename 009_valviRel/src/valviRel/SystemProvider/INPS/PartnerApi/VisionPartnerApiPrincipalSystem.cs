/*
 * Adapts the Vision clinical system to the principal-system interface by combining two back ends:
 * a partner API wrapper that needs a per-organisation login, and a legacy API principal system
 * that answers user, organisation, patient selection, consent and swap calls directly. Every
 * partner call goes through _PerformWithRegistration, which takes _apiLock, lazily builds
 * registration data from the legacy organisation and user, and logs in once, caching success in a
 * flag. It then runs the caller's callback and retries it once after an AuthenticationException.
 * The lock guards the registration data, login flag and per-patient attachment list cache.
 * GetAttachment reads only that cache, so GetAttachments must run first for the same patient, and
 * ResetOnSettingsChange discards all of it so the next call registers and logs in again.
 */
namespace valviRel.SystemProvider.INPS.PartnerApi
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Runtime.CompilerServices;
    using System.Security.Authentication;
    using System.Threading;
    using valviRel.Domain;
    using valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.ServiceLayer.Services;
    using valviRel.Shared;
    using valviRel.Shared.Attachments;
    using valviRel.Shared.Constants;
    using valviRel.Shared.MedicalRecord;
    using valviRel.Shared.Patient;
    using Valvirel.Library.Extensions;
    using Serilog;
    using Unit = Valvirel.Library.Extensions.Unit;

    public class VisionPartnerApiPrincipalSystem : IVisionPartnerApiPrincipalSystem
    {
        public PrincipalSystemApiType Type { get; } = PrincipalSystemApiType.Vision;

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IVisionPollSettings _pollSettings;
        private readonly IMutableAppSettings _appSettings;
        private readonly ILocalPersistence _localPersistence;
        private readonly IVisionPartnerApiWrapper _visionPartnerApiWrapper;
        private readonly ApiWrapper.IVisionApiPrincipalSystem _visionApiPrincipalSystem;

        /// <summary>
        /// Null until the first locked call builds it, after a failed legacy organisation or user
        /// lookup, and after ResetOnSettingsChange; a null value is rebuilt on the next call.
        /// </summary>
        private ApiWrapper.RegistrationData _registrationResult;

        /// <summary>
        /// Set only by a successful Login in _LoginToProxy; cleared by reset and by an
        /// AuthenticationException, so the next call logs in again.
        /// </summary>
        private bool _partnerApiLoginSuccess;
        /// <summary>
        /// Serialises registration, login, every partner wrapper call made through
        /// _PerformWithRegistration and all access to _attachmentsCache.
        /// </summary>
        private readonly object _apiLock = new object();

        /// <summary>
        /// Keyed with PatientIdentity.EqualityComparer; GetAttachments stores each successful list,
        /// GetAttachment reads it, and reset clears it.
        /// </summary>
        private readonly Dictionary<PatientIdentity, ImmutableArray<ProviderAttachmentMetadata>> _attachmentsCache =
            new Dictionary<PatientIdentity, ImmutableArray<ProviderAttachmentMetadata>>(PatientIdentity.EqualityComparer);

        public VisionPartnerApiPrincipalSystem(ISchedulerProvider schedulerProvider, IVisionPollSettings pollSettings,
            IMutableAppSettings appSettings, ILocalPersistence localPersistence,
            IVisionPartnerApiWrapper visionPartnerApiWrapper,
            ApiWrapper.IVisionApiPrincipalSystem visionApiPrincipalSystem)
        {
            _schedulerProvider = schedulerProvider;
            _pollSettings = pollSettings;
            _appSettings = appSettings;
            _localPersistence = localPersistence;
            _visionPartnerApiWrapper = visionPartnerApiWrapper;
            _visionApiPrincipalSystem = visionApiPrincipalSystem;
        }

        /// <summary>
        /// The patient identity is not consulted: both attachment features are reported Enabled for
        /// every patient, and every other feature UnSupported.
        /// </summary>
        public PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature,
            PatientIdentity patientIdentity)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                    return PrincipalSystemFeatureState.Enabled;
                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureState.Enabled;
                default:
                    return PrincipalSystemFeatureState.UnSupported;
            }
        }

        /// <summary>
        /// Without a patient, the attachment features are reported as needing an NHS number; all
        /// others are NotSupported.
        /// </summary>
        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureSupportType.SupportedWithNhsNumber;
                default:
                    return PrincipalSystemFeatureSupportType.NotSupported;
            }
        }

        public SearchType GetSupportedSearch() => SearchType.Structured;

        /// <summary>
        /// The callback ignores its arguments and returns the shared Ready result, so this only
        /// checks that registration data can be built and that the partner login succeeds.
        /// </summary>
        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine()
        {
            var registrationResult = _PerformWithRegistration(
                (_, _) => _registerSuccess,
                caller: nameof(PerformFirstTimeRegisterRoutine));

            // When registration has no data or login fails, Result is not read. NotYetRegistered
            // here comes from a failed login and is reported as VisionLoginError. Any other
            // failure is reported as InvalidPartnerSystemState.
            if (!registrationResult.Success || !registrationResult.Result.CanUseApi)
            {
                return RegistrationRoutineResult.FromRegistrationFailed(
                    registrationResult.MessageType == MessageType.NotYetRegistered
                        ? InitialRegistrationResult.Failed(InitialRegistrationResult.ErrorType.VisionLoginError)
                        : InitialRegistrationResult.Failed(InitialRegistrationResult.ErrorType
                            .InvalidPartnerSystemState),
                    registrationResult);
            }

            // Reached only when registration and login succeeded and the Ready result allows API
            // use.
            return RegistrationRoutineResult.Success;
        }

        public void ResetOnSettingsChange()
        {
            // The legacy system is reset every time, even when this class has nothing registered
            // yet.
            _visionApiPrincipalSystem.ResetOnSettingsChange();

            // Unlocked early exit when nothing is registered; the null test is repeated inside the
            // lock because another thread may have reset in between.
            if (_registrationResult == null)
            {
                return;
            }

            lock (_apiLock)
            {
                if (_registrationResult == null)
                {
                    return;
                }

                // Cleared so that GetAttachment cannot serve metadata listed before the settings
                // change.
                _attachmentsCache.Clear();

                // Logout and clearing the flag go together so the next _LoginToProxy calls Login
                // again rather than trusting the old session.
                _visionPartnerApiWrapper.Logout();
                _partnerApiLoginSuccess = false;

                // Null forces _GetRegistrationData to query the legacy organisation and user again
                // on the next partner call.
                _registrationResult = null;
            }

            Log.Verbose("Finished resetting VisionPartnerApiPrincipalSystem");
        }

        /// <summary>
        /// Does a tick at the given increment of a demographic change of any patient
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token) =>
            PrincipalSystemHelpers.GeneratePatientChangeTicks(_schedulerProvider, _pollSettings, token)
                .Select(_ => true);

        /// <summary>
        /// No process-change events are produced; the returned observable completes immediately
        /// without a value.
        /// </summary>
        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token) =>
            Observable.Empty<Unit>();

        /// <summary>
        /// Same check as PerformFirstTimeRegisterRoutine, but the raw result is returned: Ready on
        /// success, otherwise the registration or login failure.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterAndGetResult() => _PerformWithRegistration(
            (regResult, _) =>
                _registerSuccess,
            caller: nameof(RegisterAndGetResult)
        );

        /// <summary>
        /// The user, organisation and patient selection calls below go straight to the legacy
        /// system, without the lock or a partner login.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemUser>
            GetUser() => _visionApiPrincipalSystem.GetUser();

        public SystemProviderResult<IPrincipalSystemOrganisation>
            GetOrganisation() => _visionApiPrincipalSystem.GetOrganisation();

        public SystemProviderResult<PatientSelection> GetPatientIdentifierPoll() =>
            _visionApiPrincipalSystem.GetPatientIdentifierPoll();

        public SystemProviderResult<PatientSelection> GetPatientIdentifier() =>
            _visionApiPrincipalSystem.GetPatientIdentifier();

        /// <summary>
        /// The partner call always runs first. When legacy demographics are preferred, only the
        /// demographics part is replaced: the legacy lookup uses the identity from the partner
        /// result and falls back to the partner demographics if it fails, while the registration is
        /// always taken from the partner.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(
            OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _PerformWithRegistration(
                (reg, partnerApiWrapper) =>
                {
                    var partnerResult = partnerApiWrapper.GetPatientDemographicsWithRegistration(patientIdentifier);
                    if (_PreferLegacyDemographics())
                    {
                        return partnerResult.MapProvider<IPatientDemographicsWithRegistration>(x =>
                        {
                            // This legacy call runs inside the callback, so it also runs while
                            // _apiLock is held.
                            var legacyResult =
                                _visionApiPrincipalSystem.GetPatientDemographics(x.PatientDemographics
                                    .PatientIdentity);
                            return new PatientDemographicsWithRegistration(
                                legacyResult.Success
                                    ? legacyResult.Result
                                    : x.PatientDemographics,
                                x.PatientRegistration);
                        });
                    }

                    return partnerResult;
                },
                caller: nameof(GetPatientDemographicsWithRegistration));

        /// <summary>Temporary method to allow mixed-mode usage where the partner api does not return things correctly for private code in custom codes e.g. 'attended status'</summary>
        private bool _PreferLegacyDemographics() =>
            !_appSettings.UseMockPrincipalSystem
            && _appSettings.IsFeatureEnabled(FeatureName.VisionPreferLegacyApiForDemographics);

        /// <summary>
        /// On the legacy path the identifier is first given a Vision id for the registered
        /// organisation's national code, which may cost a partner search, and then the legacy
        /// system answers. Otherwise the partner wrapper answers.
        /// </summary>
        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(
            PatientIdentity patientIdentifier) =>
            _PerformWithRegistration((reg, x) =>
                {
                    if (_PreferLegacyDemographics())
                    {
                        var fixedIdentifier = _GetPatientIdentifierWithVisionId(reg.OrganisationNationalCode,
                            patientIdentifier);
                        return _visionApiPrincipalSystem.GetPatientDemographics(fixedIdentifier);
                    }

                    return x.GetPatientDemographics(patientIdentifier);
                }, caller: nameof(GetPatientDemographics)
            );

        /// <summary>Get the consent record from legacy instead of Partner API
        /// Patient identifiers from partner api are missing lrid which means they don't match and can cause mixed mode unsafe
        /// </summary>
        public SystemProviderResult<IConsentRecord> GetConsentRecord(
            PatientIdentity patientIdentifier) =>
            _visionApiPrincipalSystem.GetConsentRecord(patientIdentifier);

        public SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(
            OrganisationData orgData, PatientIdentity patientIdentifier)
        {
            // Unlike _PreferLegacyDemographics, this check does not exclude the mock principal
            // system. Only the identifier fix-up, which calls the partner wrapper, runs logged in
            // and under _apiLock; when it cannot, the identifier passed in is used unchanged.
            if (_appSettings.IsFeatureEnabled(FeatureName.VisionPreferLegacyApiForDemographics))
            {
                // This is a temporary hack to allow rolling out vision partner api whilst still support custom codes
                var fixedIdentifier = _PerformWithRegistration(
                    (_, _) => SystemProviderResult.Create(_GetPatientIdentifierWithVisionId(orgData.NationalCode, patientIdentifier)),
                    caller: nameof(GetPatientDemographicsWithConsentRecord));
                // If registration or login failed, the fix-up result is not successful and the
                // caller's identifier goes to the legacy call unchanged.
                return _visionApiPrincipalSystem.GetPatientDemographicsWithConsentRecord(orgData,
                    fixedIdentifier.Success ? fixedIdentifier.Result : patientIdentifier);
            }

            // Vision demographics endpoints don't provide consent data, so need to combine with the consent call
            var demographics = _PerformWithRegistration(
                (reg, x) => x.GetPatientDemographics(patientIdentifier),
                caller: nameof(GetPatientDemographicsWithConsentRecord));

            // Any failure, including a registration or login failure, is returned re-typed without
            // calling the consent lookup.
            if (!demographics.Success)
            {
                return demographics.MapProviderFail<IPatientDemographicsWithConsentRecord>();
            }

            // Consent is looked up with the identity returned by the partner demographics, not the
            // one passed in, and outside the lock.
            var consentRecordResult =
                _visionApiPrincipalSystem.GetConsentRecord(demographics.Result.PatientIdentity);

            if (!consentRecordResult.Success)
            {
                return consentRecordResult.MapProviderFail<IPatientDemographicsWithConsentRecord>();
            }

            // Only demographics and consent are combined; no other parts of the medical record are
            // filled.
            return SystemProviderResult.Create<IPatientDemographicsWithConsentRecord>(
                MedicalRecord.CreateWithConsentOnly(demographics.Result, consentRecordResult.Result));
        }

        /// <summary>
        /// Three outcomes. If the identity already holds a Vision id for the national code, it is
        /// returned unchanged. If it has no NHS number, it is also unchanged. Otherwise the partner
        /// wrapper is searched by NHS number alone, and the identity is merged with the single
        /// match.
        /// </summary>
        private PatientIdentity _GetPatientIdentifierWithVisionId(string nationalCode,
            PatientIdentity patientIdentifier)
        {
            if (patientIdentifier.GetVisionIdFor(nationalCode) != null)
            {
                return patientIdentifier;
            }

            // Service User search will find the demographic identifiers
            var nhsNumber = patientIdentifier.GetNhsNumber();
            if (nhsNumber == null)
            {
                return patientIdentifier;
            }

            // Callers run this inside _PerformWithRegistration, which logs in and holds the lock.
            // A failed search gives a null Result and falls through to the unchanged identifier.
            var searchResult = _visionPartnerApiWrapper.PatientSearch(
                new SearchParamsStructured(nhsNumber, null, null));

            // Exactly one match is merged with Combine; for example, zero or two matches leave the
            // caller's identity as it was.
            return searchResult.Result?.Count == 1
                ? patientIdentifier.Combine(searchResult.Result.Single().PatientIdentity)
                : patientIdentifier;
        }

        /// <summary>
        /// isBackgroundProcess only adds a log line; background and interactive writes take the
        /// same locked, logged-in partner path.
        /// </summary>
        public Result WriteToRecord(OrganisationData orgData, PatientIdentity patientIdentifier,
            CreateConsultation domainConsultation, bool isBackgroundProcess)
        {
            if (isBackgroundProcess)
            {
                Log.Verbose("Background process write to record running for VisionPartnerApi");
            }

            return _PerformWithRegistration(
                (_, x) => x.WriteToRecord(patientIdentifier, domainConsultation),
                caller: nameof(WriteToRecord)
            );
        }

        /// <summary>
        /// Swapping the selected patient is handled entirely by the legacy system.
        /// </summary>
        public SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier) =>
            _visionApiPrincipalSystem.SwapPatient(patientIdentifier);

        /// <summary>
        /// Only structured searches reach the partner wrapper. Any other search type is logged as
        /// an error and answered with a successful empty list rather than a failure.
        /// </summary>
        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams) =>
            _PerformWithRegistration(
                (_, partnerApiWrapper) =>
                {
                    if (searchParams is not SearchParamsStructured)
                    {
                        Log.Error("Vision SearchPatients: Unexpected SearchType of {type}", searchParams.Type);
                        return SystemProviderResult.Create(ImmutableList<MatchedPatientDemographics>.Empty);
                    }

                    return partnerApiWrapper.PatientSearch((SearchParamsStructured) searchParams);
                }, caller: nameof(SearchPatients)
            );

        /// <summary>
        /// A successful list replaces any earlier entry for that patient in the cache. A failure
        /// keeps the wrapper's error text but is reported as CheckDetailsAndRetry, and leaves the
        /// cache as it was.
        /// </summary>
        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(
            PatientIdentity patientIdentifier) =>
            _PerformWithRegistration(
                (_, wrapper) =>
                {
                    var result = wrapper.GetAttachments(patientIdentifier);
                    if (result.Success)
                    {
                        _attachmentsCache[patientIdentifier] = result.Result;
                        return SystemProviderResult.Create(result.Result);
                    }

                    return SystemProviderResult.Error<ImmutableArray<ProviderAttachmentMetadata>>(result.Error,
                        MessageType.CheckDetailsAndRetry);
                }, caller: nameof(GetAttachments)
            );

        /// <summary>
        /// Two checks run before the fetch: the patient must have a cached list from GetAttachments
        /// under the same identity comparer, and documentId must be in it. SingleOrDefault throws
        /// if the id appears more than once, and either failed check returns an error without
        /// calling the wrapper.
        /// </summary>
        public SystemProviderResult<Attachment> GetAttachment(PatientIdentity patientIdentifier, string documentId) =>
            _PerformWithRegistration(
                (_, wrapper) =>
                {
                    if (!_attachmentsCache.TryGetValue(patientIdentifier, out var attachments))
                    {
                        return SystemProviderResult.Error<Attachment>("Vision attachments list not loaded",
                            MessageType.CheckDetailsAndRetry);
                    }

                    var attachmentMetadata = attachments.SingleOrDefault(x => x.DocumentId == documentId);
                    if (attachmentMetadata == null)
                    {
                        return SystemProviderResult.Error<Attachment>(
                            "Vision attachments list does not contain selected document",
                            MessageType.CheckDetailsAndRetry);
                    }

                    // The contents come from this fetch, while the file name and added time come
                    // from the cached metadata, so the two sources must describe the same document
                    // id.
                    var result = wrapper.GetAttachment(patientIdentifier, documentId);
                    if (result.Success)
                    {
                        var contents = result.Result.Contents;
                        return SystemProviderResult.Create(Attachment.CreateWithLoadedAttachments(
                            AttachmentSourceType.MedicalRecord,
                            documentId,
                            attachmentMetadata.FileName,
                            contents,
                            attachmentMetadata.AddedAt
                        ));
                    }

                    return SystemProviderResult.Error<Attachment>(result.Error, MessageType.CheckDetailsAndRetry);
                }, caller: nameof(GetAttachment)
            );

        public SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(PatientIdentity patientIdentifier) =>
            SystemProviderResult.Fail<ImmutableArray<Problem>>(SystemProviderStateType.Valid,
                "GetActiveProblems not implemented", MessageType.CheckDetailsAndRetry);

        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(PatientIdentity patientIdentifier) =>
            SystemProviderResult.Fail<IMedicalRecord>(SystemProviderStateType.Valid,
                "GetMedicalRecord not implemented", MessageType.CheckDetailsAndRetry);

        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData,
            PatientIdentity patientIdentifier) =>
            SystemProviderResult.Fail<RawMedicalRecord>(SystemProviderStateType.Valid,
                "GetMedicalRecordRaw not implemented", MessageType.CheckDetailsAndRetry);

        public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity patientIdentifier) =>
            SystemProviderResult.Fail<ICodedRecord>(SystemProviderStateType.Valid,
                "GetCodedRecord not implemented", MessageType.CheckDetailsAndRetry);

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(
            DateTime startFromDate) =>
            WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(
            DateTime startFromDate) =>
            WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(
            PatientIdentity lastPatient, int number) =>
            WrappedResult.Create(ImmutableList<IPatientDemographicsRegistration>.Empty);

        public SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(
            OrganisationData orgData,
            DateTime startFromDateTimeInclusive,
            DateTime endAtDateTimeExclusive)
        {
            Log.Warning("Vision: GetBookedAppointmentSlots not implemented for Vision");
            return SystemProviderResult.Fail<AppointmentSlotsResult<BookedAppointmentSlot>>(
                SystemProviderStateType.Valid,
                "GetBookedAppointmentSlots not implemented for Vision");
        }

        public SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(
            OrganisationData orgData,
            DateTime startFromDateTimeInclusive,
            DateTime endAtDateTimeExclusive,
            ImmutableArray<string>? slotTypes)
        {
            Log.Warning("Vision: GetBookableAppointmentSlots not implemented for Vision");
            return SystemProviderResult.Fail<AppointmentSlotsResult<BookableAppointmentSlot>>(
                SystemProviderStateType.Valid,
                "GetBookableAppointmentSlots not implemented for Vision");
        }

        public Result CancelAppointment(OrganisationData orgData, PatientIdentity patientIdentifier,
            string appointmentIdentifier)
        {
            Log.Warning("Vision: CancelAppointment not implemented for Vision");
            return Result.Fail("CancelAppointment not implemented for Vision");
        }

        public Result BookAppointment(OrganisationData orgData, PatientIdentity patientIdentifier,
            BookableAppointmentSlot slot, string bookingNote)
        {
            Log.Warning("Vision: BookAppointment not implemented for Vision");
            return Result.Fail("BookAppointment not implemented for Vision");
        }

        /// <summary>
        /// The lock is held across registration, login and the callback, so all partner calls made
        /// this way run one at a time. Registration data is built at most once until reset. A null
        /// build returns Failed Registration with CheckDetailsAndRetry and is tried again on the
        /// next call. A national code that differs from the registered one is only logged, and the
        /// call still proceeds.
        /// </summary>
        private SystemProviderResult<T> _PerformWithRegistration<T>(
            Func<ApiWrapper.RegistrationData, IVisionPartnerApiWrapper, SystemProviderResult<T>> fnPerform,
            string nationalCodeIfSpecified = null,
            [CallerMemberName] string caller = null
        )
        {
            lock (_apiLock)
            {
                // Regenerate registration data if it is missing
                _registrationResult ??= _GetRegistrationData();

                // The callback receives this local copy, not the field.
                var registrationResult = _registrationResult;

                // Fail if registration data is unavailable
                if (registrationResult == null)
                {
                    return _GetFailedRegistrationResult<T>();
                }

                if (nationalCodeIfSpecified != null
                    && registrationResult.OrganisationNationalCode != nationalCodeIfSpecified)
                {
                    Log.Warning(
                        "_PerformWithRegistration:{Caller} Mismatched organisation national code {Expected} {Actual}",
                        caller, nationalCodeIfSpecified, registrationResult.Organisation.NationalCode);
                }

                return _PerformWithRegistration(fnPerform, caller, registrationResult);
            }
        }

        /// <summary>
        /// A failed login returns NotYetRegistered, which PerformFirstTimeRegisterRoutine maps to a
        /// login error. A failed callback result is logged and returned unchanged. An
        /// AuthenticationException, whether from Login or the callback, clears the login flag and
        /// retries once with canRetry false, forcing a fresh Login. A second one returns
        /// NotYetRegistered with the exception message, and other exception types are not caught
        /// here.
        /// </summary>
        private SystemProviderResult<T> _PerformWithRegistration<T>(
            Func<ApiWrapper.RegistrationData, IVisionPartnerApiWrapper, SystemProviderResult<T>> fnPerform,
            string caller, ApiWrapper.RegistrationData data, bool canRetry = true)
        {
            try
            {
                // Login before trying to perform the call
                if (!_LoginToProxy(data))
                {
                    Log.Warning("_PerformWithRegistration:{Caller} Failed login to partner api", caller);
                    return SystemProviderResult.Fail<T>(SystemProviderStateType.Error,
                        "Failed log into vision partner API", MessageType.NotYetRegistered);
                }

                var performResult = fnPerform.Invoke(data, _visionPartnerApiWrapper);
                if (!performResult.Success)
                {
                    Log.Verbose("_PerformWithRegistration:{Caller} fnPerform failed {MessageType}, {Error}", caller,
                        performResult.MessageType, performResult.Error);
                }

                return performResult;
            }
            catch (AuthenticationException ex)
            {
                // Assume the error was due to expired token and regenerate it
                _partnerApiLoginSuccess = false;
                if (canRetry) return _PerformWithRegistration(fnPerform, caller, data, false);

                Log.Warning(
                    "_PerformWithRegistration:{Caller} fnPerform failed with authentication error",
                    caller);
                return SystemProviderResult.Fail<T>(SystemProviderStateType.Error, ex.Message,
                    MessageType.NotYetRegistered);
            }
        }

        /// <summary>
        /// Returns true immediately while the flag is set. Otherwise it logs in with the registered
        /// national code and the region from settings. A region reported back by the login is
        /// parsed ignoring letter case and stored in both settings and local persistence. One that
        /// does not parse leaves both unchanged, but the login still counts as successful.
        /// </summary>
        private bool _LoginToProxy(ApiWrapper.RegistrationData data)
        {
            if (_partnerApiLoginSuccess) return true;

            // Region should be set by now
            var regionString = _appSettings.VisionRegion.ToStringForApi();

            var loginResult = _visionPartnerApiWrapper.Login(data.OrganisationNationalCode, regionString);

            if (loginResult.Success)
            {
                if (Enum.TryParse(loginResult.Result.VisionRegion, true,
                        out VisionRegion parsedVisionRegion))
                {
                    _appSettings.UpdateVisionRegion(parsedVisionRegion, true);
                    _localPersistence.SetVisionRegion(parsedVisionRegion);
                }

                _partnerApiLoginSuccess = true;
            }

            return loginResult.Success;
        }

        private ApiWrapper.RegistrationData _GetRegistrationData()
        {
            // Both legacy lookups are made even when the first fails; either failure yields null,
            // which _PerformWithRegistration reports as a failed registration.
            var serviceUserResult = _visionApiPrincipalSystem.GetOrganisation();
            var consultantUserResult = _visionApiPrincipalSystem.GetUser();

            if (!serviceUserResult.Success || !consultantUserResult.Success)
            {
                return null;
            }

            return new ApiWrapper.RegistrationData(serviceUserResult.Result, consultantUserResult.Result);
        }


        /// <summary>
        /// Shared failure for missing registration data; only the default CheckDetailsAndRetry
        /// message type is used in this class.
        /// </summary>
        private SystemProviderResult<T> _GetFailedRegistrationResult<T>(
            MessageType type = MessageType.CheckDetailsAndRetry) =>
            SystemProviderResult.Fail<T>(SystemProviderStateType.Error,
                "Failed Registration", type);


        /// <summary>
        /// One static Ready result reused by both registration entry points, whose callbacks ignore
        /// the registration data and the wrapper.
        /// </summary>
        private static readonly SystemProviderResult<RegistrationResult> _registerSuccess =
            SystemProviderResult.Create(RegistrationResult.Ready);

        /// <summary>
        /// Holds the pair built when legacy demographics replace the partner ones in
        /// GetPatientDemographicsWithRegistration.
        /// </summary>
        private class PatientDemographicsWithRegistration : IPatientDemographicsWithRegistration
        {
            public PatientDemographicsWithRegistration(IPatientDemographics patientDemographics,
                PatientRegistration patientRegistration)
            {
                PatientDemographics = patientDemographics;
                PatientRegistration = patientRegistration;
            }

            public IPatientDemographics PatientDemographics { get; }

            public PatientRegistration PatientRegistration { get; }
        }
    }
}
