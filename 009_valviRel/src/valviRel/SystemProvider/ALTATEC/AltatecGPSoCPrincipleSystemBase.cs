/*
 * Registers a session with ALTATEC through the GPSoC transaction interface, then uses it to read
 * demographics, attachments and active problems, search patients and write consultations. Calls
 * such as GetUser, GetAttachments and WriteToRecord pass through _PerformLogged and then
 * _PerformWithRegistrationDataAndFail. That method uses the cached RegistrationResultData, or runs
 * the derived class's registration routine under a lock, and passes the national code, CDB and
 * logon name on to the request. _PerformWithMapping sends each request through the entry
 * transaction and turns the XML reply into a domain result. NHS-number-to-system-id pairs
 * remembered during demographics lookups let a successful write refresh the patient shown in the
 * frame message. Many interface members return fixed access-denied or not-implemented failures.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.MedicalRecord.ALTATEC;
using valviRel.Shared.Xml;
using valviRel.Shared.Xml.Altatec;
using valviRel.SystemProvider.ALTATEC.GPSoC;
using Serilog;
using MedicalRecord = valviRel.Shared.MedicalRecord;
using Patient = valviRel.Shared.Patient;

namespace valviRel.SystemProvider.ALTATEC
{
    /// <summary>
    /// Derived classes supply the registration routine and the current-patient check, and the rest
    /// is shared. Registration state is guarded by _lockInitialise and the NHS-to-id map is a
    /// ConcurrentDictionary, so members may be reached from more than one thread.
    /// </summary>
    public abstract class AltatecGPSoCPrincipleSystemBase
    {
        protected readonly ISchedulerProvider _schedulerProvider;
        protected readonly GPSoC.IStandardTransactionIm _standardTransaction;
        /// <summary>
        /// Every ALTATEC request built in this class, from demographics lookups to record writes,
        /// is sent through this entry transaction.
        /// </summary>
        protected readonly GPSoC.IEntryTransactionIm _entryTransactionIm;
        protected readonly GPSoC.IAltatecSystemOrganisationLookup _organisationLookup;
        protected readonly IMedicalCodeProvider _medicalCodeProvider;
        protected readonly IDrugProvider _drugProvider;
        protected readonly ISystemCalls _systemCalls;
        protected readonly IReadAppSettings _appSettings;
        protected readonly GPSoC.IAltatecGPSoCLogger _logger;
        protected readonly IAltatecPollSettings _pollSettings;
        /// <summary>
        /// Used only when building failure suggestions, to add an error type based on the ALTATEC
        /// instance count it reports.
        /// </summary>
        protected readonly AltatecDetectionHelper _altatecDetectionHelper;
        protected readonly GPSoC.FrameMessageHelper _frameMessageHelper;

        /// <summary>
        /// One shared success value, returned whenever registration succeeds or another thread has
        /// just completed it. It carries no session data, so callers take the data from the
        /// returned tuple or from _registrationData.
        /// </summary>
        protected static readonly SystemProviderResult<RegistrationResult> _registerSuccess = SystemProviderResult.Create(RegistrationResult.Ready);

        /// <summary>
        /// Cached session details, where null means no usable registration. Fast paths read it
        /// without the lock. It is set only inside _PerformRegisterLocked and cleared by
        /// ResetOnSettingsChange, so the next call that needs a session registers again.
        /// </summary>
        protected RegistrationResultData _registrationData;

        /// <summary>
        /// Serialises registration so that only one _PerformRegistrationRoutine call runs at a
        /// time.
        /// </summary>
        private readonly object _lockInitialise = new object();

        /// <summary>
        /// Maps an NHS number to the ALTATEC DBID from its latest successful NHS-number
        /// demographics lookup. After a write, _MarkPatientRecordStaleFrameMessage uses it to tell
        /// whether the frame message shows the patient just written. Entries are overwritten but
        /// never removed.
        /// </summary>
        protected readonly ConcurrentDictionary<string, int> _mapFrameMessageNhsToSysId = new ConcurrentDictionary<string, int>();

        public PrincipalSystemApiType Type { get; } = PrincipalSystemApiType.AltatecGPSoC;

        protected AltatecGPSoCPrincipleSystemBase(
            ISchedulerProvider schedulerProvider,
            GPSoC.IStandardTransactionIm standardTransaction,
            GPSoC.IEntryTransactionIm entryTransactionIm,
            GPSoC.IAltatecSystemOrganisationLookup organisationLookup,
            IMedicalCodeProvider medicalCodeProvider,
            IDrugProvider drugProvider,
            ISystemCalls systemCalls,
            GPSoC.IAltatecGPSoCCredentialsProvider altatecGPSoCCredentialsProvider,
            IReadAppSettings appSettings,
            IAltatecPollSettings pollSettings,
            GPSoC.IAltatecGPSoCLogger logger)
        {
            _schedulerProvider = schedulerProvider;
            _standardTransaction = standardTransaction;
            _entryTransactionIm = entryTransactionIm;
            _organisationLookup = organisationLookup;
            _medicalCodeProvider = medicalCodeProvider;
            _drugProvider = drugProvider;
            _systemCalls = systemCalls;
            _appSettings = appSettings;
            _logger = logger;
            _pollSettings = pollSettings;
            _altatecDetectionHelper = new AltatecDetectionHelper(systemCalls);

            // The credentials provider is kept only by the frame-message helper; the class itself
            // holds no reference to it.
            _frameMessageHelper = new GPSoC.FrameMessageHelper(altatecGPSoCCredentialsProvider);
        }

        /// <summary>
        /// Per-patient feature check. Only GetAttachments depends on the connection: it needs an
        /// NHS number and a working registration, and it may start a registration when nothing is
        /// cached. SaveAttachments is always enabled, and every other feature is unsupported.
        /// </summary>
        public PrincipalSystemFeatureState IsOptionalFeatureSupported(
            PrincipalSystemOptionalFeature feature,
            Patient.PatientIdentity patientIdentity)
        {
            string nhsNumber = patientIdentity.GetNhsNumber();

            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                {
                    // Only a null NHS number is rejected here; an empty one passes on to the
                    // registration check and is refused later by _GetAttachments.
                    if (nhsNumber == null)
                    {
                        return PrincipalSystemFeatureState.Disabled("Patient must have an NHS Number to get attachments");
                    }

                    return _EnsureRegisteredSuccessfully(
                        ifRegistered: PrincipalSystemFeatureState.Enabled,
                        ifError: PrincipalSystemFeatureState.Disabled("Could not connect to ALTATEC GPSoC to get attachments")
                    );
                }

                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureState.Enabled;

                default:
                    return PrincipalSystemFeatureState.UnSupported;
            }
        }

        /// <summary>
        /// Patient-free form of the same check, answering with support types instead of feature
        /// states.
        /// </summary>
        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature)
        {
            switch (feature)
            {
                case PrincipalSystemOptionalFeature.GetAttachments:
                    return _EnsureRegisteredSuccessfully(
                        ifRegistered: PrincipalSystemFeatureSupportType.Supported,
                        ifError: PrincipalSystemFeatureSupportType.NotSupported);

                case PrincipalSystemOptionalFeature.SaveAttachments:
                    return PrincipalSystemFeatureSupportType.Supported;

                default:
                    return PrincipalSystemFeatureSupportType.NotSupported;
            }
        }

        /// <summary>
        /// Registers only when nothing is cached. Once _registrationData is set, this returns
        /// ifRegistered without contacting ALTATEC and keeps doing so until the cache is cleared.
        /// </summary>
        private T _EnsureRegisteredSuccessfully<T>(T ifRegistered, T ifError)
        {
            if (this._registrationData == null)
            {
                var (_, registrationSuccess) = _PerformRegisterLocked();

                if (registrationSuccess.Success == false)
                {
                    return ifError;
                }
            }

            return ifRegistered;
        }

        public SearchType GetSupportedSearch() => SearchType.QueryString;

        /// <summary>
        /// Runs in two stages. First comes a registration through _PerformRegisterLocked, which
        /// re-registers even when data is already cached. Then comes a trial call to the derived
        /// _GetCurrentPatient with the new CDB. A failure at either stage is mapped to an ErrorType
        /// and widened by _FailedWithTypicalErrorPreference into an ordered list of suggestions.
        /// </summary>
        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine()
        {
            var registrationAttempt = _PerformLogged(() => _PerformRegisterLocked().providerResult, nameof(PerformFirstTimeRegisterRoutine));
            // A successful call whose RegistrationResult says the API cannot be used also counts
            // as a registration failure.
            if (registrationAttempt.Success == false || registrationAttempt.Result.CanUseApi == false)
            {
                var errorType = _MapRegistrationFailureToErrorType(registrationAttempt.MessageType, registrationAttempt.Error);

                return RegistrationRoutineResult.FromRegistrationFailed(
                    _FailedWithTypicalErrorPreference(errorType),
                    registrationAttempt);
            }

            // The trial call goes through _PerformWithRegistration, so it uses the data stored by
            // the registration just above, and it is logged under this method's name.
            var apiTest = _PerformLogged(
                () => _PerformWithRegistration((nacs, cdb, username) => _GetCurrentPatient(cdb)),
                nameof(PerformFirstTimeRegisterRoutine));

            if (apiTest.Success == false)
            {
                var errorType = _MapApiFailureToErrorType(apiTest.MessageType, apiTest.Error);

                // The failed trial result is re-typed to Unit so it can sit in the list of
                // post-registration failures.
                return RegistrationRoutineResult.FromPostRegisterApiCallsFailed(
                    _FailedWithTypicalErrorPreference(errorType),
                    ImmutableList.Create(apiTest.MapProviderFail<Unit>()));
            }

            return RegistrationRoutineResult.Success;
        }

        /// <summary>
        /// Only drops the cached session, so the next call needing registration runs the routine
        /// again. Entries in _mapFrameMessageNhsToSysId are kept.
        /// </summary>
        public void ResetOnSettingsChange()
        {
            this._registrationData = null;
        }

        /// <summary>
        /// Forces a fresh registration, as described at _PerformRegisterLocked, and logs the
        /// outcome.
        /// </summary>
        public SystemProviderResult<RegistrationResult> RegisterAndGetResult()
        {
            return _PerformLogged(() => _PerformRegisterLocked().providerResult, nameof(RegisterAndGetResult));
        }

        /// <summary>
        /// Builds the user from cached or newly fetched registration data. The display name is
        /// reshaped by _DisplayNameFromAltatecFormat, and the raw logon and display names are kept
        /// alongside it. A local pipe connection is reported whenever the data did not come from
        /// the server cache.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemUser> GetUser()
        {
            return _PerformLogged(() =>
            {
                return this._PerformWithRegistrationData(data =>
                {
                    return SystemProviderResult.Create(
                        (IPrincipalSystemUser) new GPSoCUser(
                            displayName: _DisplayNameFromAltatecFormat(data.UserDisplayName),
                            altatecLogonName: data.UserLogOnName,
                            altatecDisplayName: data.UserDisplayName,
                            hasLocalPipeConnection: data.UsedServerCachedData == false));
                });
            }, nameof(GetUser));
        }

        /// <summary>
        /// A registration with a null or empty national code is reported as an error instead of an
        /// organisation.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemOrganisation> GetOrganisation()
        {
            return _PerformLogged(() =>
            {
                return this._PerformWithRegistrationData(data =>
                {
                    if (data.NationalCode.IsNullOrEmpty())
                        return SystemProviderResult.Fail<IPrincipalSystemOrganisation>(
                            SystemProviderStateType.Error, "Unknown National Code", MessageType.GeneralError);

                    return SystemProviderResult.Create(
                        (IPrincipalSystemOrganisation) new GPSoCOrganisation(
                            nationalCode: data.NationalCode,
                            cdb: data.CDB,
                            hasLocalSystemConnection: data.UsedServerCachedData == false));
                });
            }, nameof(GetOrganisation));
        }

        /// <summary>
        /// Read-only organisation built from registration data. Address is Address.Empty and Users
        /// is empty, while NationalCode, CDB and HasLocalSystemConnection come from the
        /// constructor.
        /// </summary>
        private class GPSoCOrganisation : IAltatecSystemOrganisation
        {
            public PrincipalSystemConnectionType ConnectionType { get; }
                = PrincipalSystemConnectionType.AltatecGPSoC;

            public Address Address { get; } = Address.Empty;

            public ImmutableArray<IPrincipalSystemUser> Users { get; }
                = ImmutableArray<IPrincipalSystemUser>.Empty;

            public GPSoCOrganisation(string nationalCode, int cdb, bool hasLocalSystemConnection)
            {
                this.NationalCode = nationalCode;
                this.CDB = cdb;
                this.HasLocalSystemConnection = hasLocalSystemConnection;
            }

            public string NationalCode { get; }
            public int CDB { get; }
            public string Name { get; }
            public string PhoneNumber { get; }
            public bool HasLocalSystemConnection { get; }
        }

        /// <summary>
        /// UniqueId is taken from the ALTATEC logon name rather than from a numeric id.
        /// </summary>
        private class GPSoCUser : IAltatecGPSoCSystemUser
        {
            public PrincipalSystemConnectionType ConnectionType { get; }
                = PrincipalSystemConnectionType.AltatecGPSoC;

            public GPSoCUser(string displayName, string altatecLogonName, string altatecDisplayName, bool hasLocalPipeConnection)
            {
                this.DisplayName = displayName;
                this.AltatecLogonName = altatecLogonName;
                this.AltatecDisplayName = altatecDisplayName;
                this.HasLocalPipeConnection = hasLocalPipeConnection;
            }

            // Fixed values
            public int? Id { get; }
            public string DisplayName { get; }
            public string AltatecLogonName { get; }
            public string AltatecDisplayName { get; }
            public bool HasLocalPipeConnection { get; }

            // Extra Information
            public string UniqueId => AltatecLogonName;
            public UserRole Role { get; }
        }

        /// <summary>
        /// This member and the others returning _AccessDenied are not served over this connection:
        /// callers always receive the same APIAuthenticationFail error.
        /// </summary>
        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(
            OrganisationData orgData,
            Patient.PatientIdentity patientIdentifier)
        {
            return _AccessDenied<IPatientDemographicsWithRegistration>();
        }

        /// <summary>
        /// Tries the NHS number first and then each ALTATEC id held for the current CDB. The bool in
        /// the result is false for an NHS-number hit and true for an id search hit. If both are
        /// tried and both fail, the NHS-number failure is returned in preference.
        /// </summary>
        protected SystemProviderResult<(IPatientDemographics, bool isFromCdb)> _GetPatientDemographics(
            Patient.PatientIdentity patientIdentifier,
            [CallerMemberName] string callerName = null)
        {
            return _PerformLogged(() =>
            {
                // Stays null until one of the two identifier routes is tried and fails.
                SystemProviderResult<(IPatientDemographics, bool isFromCdb)> failResult = null;

                string nhsNumber = patientIdentifier.GetNhsNumber();
                if (nhsNumber != null)
                {
                    var gotPatientDemographics =
                        _PerformWithMapping(
                            GPSoC.ApiType.GetPatientDemographics,
                            GPSoC.ApiParameter.NhsNumber(nhsNumber),
                            (int cdb, MedicalRecordType patientDemographic) =>
                            {
                                // The Registration element carries both the identity fields and
                                // the DBID recorded below.
                                var patientMatchesPatient = patientDemographic.Registration;

                                // Recording the DBID lets a later WriteToRecord refresh the frame
                                // message for this patient. For example, a DBID of "1234" stores
                                // 1234 against the NHS number. A DBID that does not parse as an
                                // int is skipped, and any earlier entry for that number stays as
                                // it was.
                                var rememberCdbSystemId = patientMatchesPatient.DBID.TryParseInt();
                                if (rememberCdbSystemId.HasValue)
                                {
                                    this._mapFrameMessageNhsToSysId[nhsNumber] = rememberCdbSystemId.Value;
                                }

                                return MedicalRecordMapper.BuildPatientDemographics(
                                    patientMatchesPatient,
                                    patientDemographic.RegistrationStatus?.CurrentStatus,
                                    cdb,
                                    patientIdentifier);
                            },
                            () => _DemographicsFail("Empty xml", MessageType.GeneralError))
                        .MapProvider<(IPatientDemographics, bool)>(x => (x, isFromCdb: false));

                    if (gotPatientDemographics.Success)
                        return gotPatientDemographics;
                    failResult = gotPatientDemographics;
                }

                // Reached when there is no NHS number or the NHS-number lookup failed.
                var altatecIds = patientIdentifier.GetAllAltatecIds();
                if (altatecIds.Any())
                {
                    var searchById =
                        _PerformWithRegistration<IPatientDemographics>(
                            (nacs, cdb, userData) =>
                            {
                                // ALTATEC ids belong to a CDB, so only ids for the CDB this session
                                // registered against can be searched.
                                var cdbIds = altatecIds.FilterToImmutableList(x => x.Cdb == cdb);
                                // When none of the patient's ids belong to the registered CDB, no
                                // search is made.
                                if (cdbIds.IsEmpty)
                                {
                                    return _DemographicsFail(
                                        "Could not find patient id for current cdb",
                                        MessageType.CouldNotGetGPDetails);
                                }

                                // Each id is searched in turn as free text through
                                // _SearchPatients, so that method's three-character minimum
                                // applies to the id's text. Each hit is rebuilt as demographics
                                // without a source identity so it can be compared with the
                                // caller's identity.
                                foreach (var cdbId in cdbIds)
                                {
                                    var searchResult = _SearchPatients(
                                        cdbId.SystemId.ToString(),
                                        (innerCdb, x) =>
                                            MedicalRecordMapper.BuildPatientDemographics(
                                                x,
                                                x.CurrentStatus,
                                                innerCdb,
                                                null));

                                    // Only results that IdentifiesSamePatient with the requested
                                    // identity count; a null search result gives an empty list.
                                    var matches = searchResult?.Result
                                               ?.FilterToImmutableList(x =>
                                                   x.PatientIdentity.IdentifiesSamePatient(patientIdentifier)) ??
                                            ImmutableList<PatientDemographics>.Empty;

                                    // Exactly one match wins. With none, the next id is tried.
                                    // With several, a warning is logged and the break leaves only
                                    // the switch, so the loop still moves on to the next id. If no
                                    // id yields a single match, the failure after the loop is
                                    // returned.
                                    switch (matches.Count)
                                    {
                                        case 0:
                                            continue;

                                        case 1:
                                            return SystemProviderResult.Create<IPatientDemographics>(matches[0]);

                                        default:
                                            Log.Warning(
                                                "Search for patient id returned many results. CDB {cdb}, PatientId {id}",
                                                cdb, cdbId.SystemId);
                                            break;
                                    }
                                }

                                return _DemographicsFail("Could not find Patient by Altatec Id", MessageType.GeneralError);
                            })
                        .MapProvider<(IPatientDemographics, bool)>(x => (x, isFromCdb: true));

                    if (searchById.Success)
                        return searchById;

                    // Keeps the NHS-number failure when there was one; otherwise the id-search
                    // failure is reported.
                    failResult = failResult ?? searchById;
                }

                // Reached with no failResult only when the identity has neither an NHS number nor
                // any ALTATEC id.
                return failResult ?? _DemographicsWithSourceFail("No Patient Identifiers", MessageType.CouldNotGetGPDetails);
            }, callerName);
        }

        public SystemProviderResult<IConsentRecord> GetConsentRecord(Patient.PatientIdentity patientIdentifier)
        {
            return _AccessDenied<IConsentRecord>();
        }

        public SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(
            OrganisationData orgData,
            Patient.PatientIdentity patientIdentifier)
        {
            return _AccessDenied<IPatientDemographicsWithConsentRecord>();
        }

        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(
            Patient.PatientIdentity patientIdentifier)
        {
            return _AccessDenied<IMedicalRecord>();
        }

        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(
            OrganisationData orgData,
            Patient.PatientIdentity patientIdentifier)
        {
            return _AccessDenied<RawMedicalRecord>();
        }

        /// <summary>
        /// Fetches the whole medical record by NHS number and keeps only its active problems. The
        /// outer _PerformWithRegistrationData ensures registration first, so the inner
        /// _PerformWithMapping finds the data already cached unless it was cleared in between. A
        /// null mapped record becomes an empty array rather than a failure.
        /// </summary>
        protected SystemProviderResult<ImmutableArray<Problem>> _GetActiveProblems(
            Patient.PatientIdentity patientIdentifier)
        {
            return _PerformWithRegistrationData(registrationData =>
            {
                return _PerformWithMapping<MedicalRecord.MedicalRecord, MedicalRecordType>(
                        GPSoC.ApiType.GetMedicalRecord,
                        GPSoC.ApiParameter.NhsNumber(patientIdentifier.GetNhsNumber()),
                        (cdb, xml) => MedicalRecordMapper.GetMedicalRecord(
                            record: xml,
                            drugProvider: _drugProvider,
                            cdb: cdb,
                            patientIdentity: patientIdentifier),
                        () => SystemProviderResult.Fail<MedicalRecord.MedicalRecord>(
                            SystemProviderStateType.Error,
                            "Failed to retrieve active problems from medical record",
                            MessageType.GeneralError))
                    .MapProvider(record => record?.GetActiveProblems() ?? ImmutableArray<Problem>.Empty);
            });
        }

        /// <summary>
        /// Logged wrapper. The NHS number is required, and the list is empty when the record has no
        /// attachment list.
        /// </summary>
        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(
            Patient.PatientIdentity patientIdentifier)
        {
            return _PerformLogged(() =>
            {
                return _GetAttachments(patientIdentifier);

            }, nameof(GetAttachments));
        }

        /// <summary>
        /// The list travels as ImmutableArrayRef because _PerformWithMapping requires a reference
        /// type for its result and ImmutableArray is a struct. It is unwrapped at the end, and a
        /// null wrapper becomes an empty array.
        /// </summary>
        private SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> _GetAttachments(
            Patient.PatientIdentity myPatientIdentity)
        {
            string nhsNumber = myPatientIdentity.GetNhsNumber();
            if (nhsNumber.IsNullOrEmpty())
            {
                return SystemProviderResult.Fail<ImmutableArray<ProviderAttachmentMetadata>>(
                    SystemProviderStateType.Error,
                    "Cannot get Attachments without NHS Number",
                    MessageType.NoNationalCode);
            }

            return _PerformWithMapping<ImmutableArrayRef<ProviderAttachmentMetadata>, MedicalRecordType>(
                    GPSoC.ApiType.GetAttachments,
                    GPSoC.ApiParameter.NhsNumber(nhsNumber),
                    (_, medRec) => _GetAttachments(medRec),
                    () => SystemProviderResult.Fail<ImmutableArrayRef<ProviderAttachmentMetadata>>(
                        SystemProviderStateType.Error,
                        "Empty xml",
                        MessageType.GeneralError))
                .MapProvider(result => result?.Array ?? ImmutableArray<ProviderAttachmentMetadata>.Empty);
        }

        /// <summary>
        /// Returns null for a missing record or attachment list, which the caller turns into an
        /// empty array. Attachments that _MapAttachment rejects are dropped, so the result can be
        /// shorter than the source list.
        /// </summary>
        private static ImmutableArrayRef<ProviderAttachmentMetadata> _GetAttachments(
            MedicalRecordType altatecRecord)
        {
            if (altatecRecord == null)
                return null;

            var attachments = altatecRecord.AttachmentList;
            if (attachments == null)
            {
                return null;
            }

            return attachments
                .Select(_MapAttachment)
                .FilterNotNullImmutableArray()
                .ToRef();
        }

        private static ProviderAttachmentMetadata _MapAttachment(AttachmentType attachment)
        {
            // Date and time are parsed from UK-format strings. A missing or unparseable time
            // leaves the date at midnight, so a date with no time gives 00:00. A missing or
            // unparseable date gives no timestamp at all, even when a time is present.
            DateTime? date = attachment?.AssignedDate?.TryParseUKDate();
            TimeSpan? time = attachment?.AssignedTime?.TryParseUKTime();

            var dateTimeComposed = date?.Add(time ?? TimeSpan.Zero);

            // An attachment lacking its GUID, title or descriptive text is discarded rather than
            // returned half-filled.
            if (attachment?.GUID == null ||
                attachment.DescriptiveText == null ||
                attachment.Title == null)
            {
                return null;
            }

            return new ProviderAttachmentMetadata(
                documentId: attachment.GUID,
                fileName: attachment.Title,
                descriptiveText: attachment.DescriptiveText,
                addedAt: dateTimeComposed);
        }

        /// <summary>
        /// Fetches one attachment's content, identified by the NHS number and a document id as
        /// listed by GetAttachments.
        /// </summary>
        public SystemProviderResult<Attachment> GetAttachment(Patient.PatientIdentity patientIdentifier, string documentId)
        {
            return _PerformLogged(() =>
            {
                return _GetAttachment(patientIdentifier, documentId)
                    .MapProvider(y => y);
            }, nameof(GetAttachment));
        }

        private SystemProviderResult<Attachment> _GetAttachment(
            Patient.PatientIdentity patientIdentifier,
            string documentId)
        {
            string nhsNumber = patientIdentifier.GetNhsNumber();
            if (nhsNumber.IsNullOrEmpty())
            {
                return SystemProviderResult.Fail<Attachment>(
                    SystemProviderStateType.Error,
                    "Cannot get Attachment without NHS Number",
                    MessageType.SaveAttachment);
            }

            if (documentId.IsNullOrEmpty())
            {
                return SystemProviderResult.Fail<Attachment>(
                    SystemProviderStateType.Error,
                    "Cannot get Attachment without Document ID",
                    MessageType.SaveAttachment);
            }

            // Both parameters go in one request, and the reply is parsed as PayloadRoot, which
            // holds the file name and the Base64 file data.
            var commands = new[]
            {
                GPSoC.ApiParameter.NhsNumber(nhsNumber),
                GPSoC.ApiParameter.DocumentId(documentId)
            };

            return _PerformWithMapping<Attachment, PayloadRoot>(
                GPSoC.ApiType.GetAttachmentData,
                commands,
                (_, attachmentType) => _MapAttachmentData(attachmentType, documentId),
                () => SystemProviderResult.Fail<Attachment>(
                    SystemProviderStateType.Error,
                    "Empty xml",
                    MessageType.GeneralError));
        }

        /// <summary>
        /// Returns null when the file name or data is missing. PerformSafe wraps the Base64 decode
        /// with an Error-level log message, and a null from it also ends the mapping with null.
        /// </summary>
        private static Attachment _MapAttachmentData(PayloadRoot attachment, string documentId)
        {
            if (attachment?.FileData == null ||
                attachment.FileName == null)
            {
                return null;
            }

            var attachmentData = PerformSafe.Perform(
                fnPerform: () => Convert.FromBase64String(attachment.FileData),
                message: "AltatecGPSoC::GetAttachment: Convert from Base64 string to byte[]",
                level: Serilog.Events.LogEventLevel.Error);

            if (attachmentData == null)
                return null;

            // The caller's document id becomes the attachment id, and no file creation time is
            // set.
            return Attachment.CreateWithLoadedAttachments(
                AttachmentSourceType.MedicalRecord,
                id: documentId,
                fileName: attachment.FileName,
                contents: attachmentData, fileCreatedAt: null);
        }

        /// <summary>
        /// Builds a consultation document from the domain consultation, serialises it to XML and
        /// sends it through the WriteToRecord transaction with the patient's NHS number. Any
        /// earlier step that yields nothing stops with an ApiMissingData failure before ALTATEC is
        /// contacted. On an OK reply, the patient shown in the frame message may be refreshed.
        /// </summary>
        public Result WriteToRecord(
            OrganisationData orgData,
            Patient.PatientIdentity patientIdentity,
            CreateConsultation domainConsultation,
            bool isBackgroundProcess)
        {
            return _PerformLogged<Result>(() =>
            {
                // Both reference codes are fixed at "1", and both GUIDs are the empty GUID in
                // upper case, 00000000-0000-0000-0000-000000000000. Only the location description
                // depends on the consultation type.
                var pushData = new MedicalRecordPushData(
                    gpReferenceCode: "1",
                    gpReferenceGuid: Guid.Empty.ToString().ToUpper(),
                    locationTypeId: "1",
                    locationTypeGuid: Guid.Empty.ToString().ToUpper(),
                    locationTypeDescription: _MapConsultationTypeToDescription(domainConsultation.ConsultationType));

                string nhsNumber = patientIdentity.GetNhsNumber();
                // Only a null NHS number is caught here.
                if (nhsNumber == null)
                {
                    return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "No NHS number",
                        MessageType.ApiMissingData);
                }

                // The asynchronous consultation builder is run through _systemCalls and waited on,
                // so this method blocks until the record is built.
                var record = _systemCalls.TaskRunTask(() =>
                        MedicalRecordCreator.GetNewConsultation(
                            _medicalCodeProvider,
                            nhsNumber,
                            pushData,
                            domainConsultation))
                    .GetAwaiterResult();

                if (record == null)
                {
                    return SystemProviderResult.FailEmpty(SystemProviderStateType.Error, "Mapping failed",
                        MessageType.ApiMissingData);
                }

                string xmlRecord = record.GetStringFromClass();
                if (xmlRecord.IsNullOrEmpty())
                {
                    return SystemProviderResult.FailEmpty(SystemProviderStateType.Error,
                        "Converting record to string failed",
                        MessageType.ApiMissingData);
                }

                // When no session can be obtained, the x => x mapping passes the registration
                // failure itself back as the Result.
                return _PerformWithRegistrationDataAndFail(
                    rd =>
                    {
                        var sent = _entryTransactionIm.Send(
                            nationalCode: rd.NationalCode,
                            username: rd.UserLogOnName,
                            command: GPSoC.ApiType.WriteToRecord,
                            commands: new[]
                            {
                                GPSoC.ApiParameter.NhsNumber(nhsNumber),
                                GPSoC.ApiParameter.WriteToRecordXml(xmlRecord)
                            });

                        if (sent.Success == false)
                        {
                            // Access denials are checked before the failure type, and each returns
                            // its own message.
                            switch (sent.Access)
                            {
                                case AltatecGPSoCWebCallResult.AccessType.SystemAccessDenied:
                                    return Result.Fail("Access Denied to write to record");

                                case AltatecGPSoCWebCallResult.AccessType.UserAccessDenied:
                                    return Result.Fail("User Access Denied to write to record");
                            }

                            switch (sent.GetFailType())
                            {
                                // A consultation that already exists is treated as a successful
                                // write, and the frame message is not refreshed in that case.
                                case AltatecGPSoCWebCallResult.FailType.ConsultationAlreadyExists:
                                    Log.Information(
                                        "ALTATEC GPSoC WriteToRecord: Consultation already exists - consider success");
                                    return Result.Succeed();
                                // These two cases only log the error text. Any failure type not
                                // listed falls through without logging, and all of them end in the
                                // generic failure below.
                                case AltatecGPSoCWebCallResult.FailType.AmendmentCannotBeCreatedPerformedPreviously:
                                case null:
                                    Log.Information("ALTATEC GPSoC WriteToRecord unknown error: {errorText}",
                                        sent.TryGetErrorTextFromDocument());
                                    break;
                            }

                            return Result.Fail("Could not write to record");
                        }

                        // Transport-level success is not enough: only the plain response text "OK"
                        // counts as written.
                        var responseValue = sent.TryGetSimpleMessageResponse();
                        if (responseValue == "OK")
                        {
                            // Refreshes the frame message only when it shows the same patient; see
                            // _MarkPatientRecordStaleFrameMessage.
                            this._MarkPatientRecordStaleFrameMessage(patientIdentity);
                            return Result.Succeed();
                        }

                        Log.Information("ALTATEC GPSoC no error detected but non-OK response: {errorText}",
                            sent.TryGetErrorTextFromDocument());
                        return Result.Fail("Failed to Write to Record");
                    },
                    x => x);
            }, nameof(WriteToRecord));
        }

        /// <summary>
        /// Only query-string searches are accepted, matching GetSupportedSearch. The query is
        /// sanitised by AltatecPatientSearchHelper before searching, other search parameters are
        /// ignored, and matches whose demographics cannot be built are left out.
        /// </summary>
        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams)
        {
            return _PerformLogged(() =>
            {
                if (searchParams is SearchParamsQuery queryParams == false)
                    return WrappedResult.Fail<ImmutableList<MatchedPatientDemographics>>(
                        "Unsupported search type");

                return _SearchPatients(
                    AltatecPatientSearchHelper.SanitiseSearch(queryParams.Query), // Ignore secondary search params...
                    (cdb, x) =>
                    {
                        var patientDemographics = MedicalRecordMapper.BuildPatientDemographics(
                            x,
                            x.CurrentStatus,
                            cdb,
                            null);
                        return patientDemographics == null
                            ? null
                            : MatchedPatientDemographics.FromPatientDemographics(patientDemographics);
                    });
            }, nameof(SearchPatients));
        }

       

        /// <summary>
        /// Shared by SearchPatients and the id route of _GetPatientDemographics. Queries under
        /// three characters, counting whitespace, are rejected before any registration: "ab" fails
        /// while " ab" passes the check. A reply with no matches gives a successful empty list, and
        /// so does the empty-reply fallback passed below.
        /// </summary>
        private WrappedResult<ImmutableList<T>> _SearchPatients<T>(
            string query,
            Func<int, PatientMatchesPatient, T> fnMap)
            where T : class
        {
            return _PerformLogged(() =>
            {
                if (query.IsNullEmptyOrWhiteSpace() || query.Length < 3)
                {
                    return SystemProviderResult.Error<ImmutableList<T>>(
                        "Search term must not be null, empty or whitespace and must contain at least 3 characters.",
                        MessageType.GeneralError);
                }

                return _PerformWithMapping(
                        GPSoC.ApiType.SearchPatients,
                        GPSoC.ApiParameter.SearchTerm(query),
                        (int cdb, PatientMatches patientMatches) =>
                        {
                            if (patientMatches.PatientList == null ||
                                patientMatches.PatientList.None())
                            {
                                return ImmutableList<T>.Empty;
                            }

                            // Null entries are skipped before mapping and null mapped values
                            // afterwards, so every item handed on is non-null.
                            return patientMatches
                                .PatientList
                                .WhereNotNull()
                                .Select(x => fnMap(cdb, x))
                                .FilterNotNullImmutableList();
                        },
                        () => SystemProviderResult.Create(ImmutableList<T>.Empty));
            }, nameof(_SearchPatients));
        }

        /// <summary>
        /// This member and the ones after it that call _FailNotImplemented return the same Not
        /// Implemented failure for every input.
        /// </summary>
        public WrappedResult<ICodedRecord> GetCodedRecord(Patient.PatientIdentity patientIdentifier)
        {
            return _FailNotImplemented<ICodedRecord>();
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(
            DateTime startFromDate)
        {
            return _FailNotImplemented<ImmutableList<IPatientDemographicsRegistration>>();
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(
            DateTime startFromDate)
        {
            return _FailNotImplemented<ImmutableList<IPatientDemographicsRegistration>>();
        }

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(
            Patient.PatientIdentity lastPatient,
            int number)
        {
            return _FailNotImplemented<ImmutableList<IPatientDemographicsRegistration>>();
        }

        #region Appointments...

        public SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(
            OrganisationData orgData,
            DateTime startFromDateTime,
            DateTime endAtDateTime)
        {
            return _FailNotImplemented<AppointmentSlotsResult<BookedAppointmentSlot>>();
        }

        public SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(
            OrganisationData orgData,
            DateTime startFromDateTime,
            DateTime endAtDateTime,
            ImmutableArray<string>? slotTypes)
        {
            return _FailNotImplemented<AppointmentSlotsResult<BookableAppointmentSlot>>();
        }

        public Result CancelAppointment(
            OrganisationData orgData,
            Patient.PatientIdentity patientIdentifier,
            string appointmentIdentifier)
        {
            return _FailNotImplemented<Unit>();
        }

        public Result BookAppointment(
            OrganisationData orgData,
            Patient.PatientIdentity patientIdentifier,
            BookableAppointmentSlot slot,
            string bookingNote)
        {
            return _FailNotImplemented<Unit>();
        }

        #endregion

        /// <summary>
        /// Shared failure for calls not offered over this connection, tagged APIAuthenticationFail.
        /// </summary>
        protected static SystemProviderResult<T> _AccessDenied<T>()
        {
            return SystemProviderResult.Fail<T>(
                SystemProviderStateType.Error, "ALTATEC GPSoC call cannot be made from Desktop Client",
                MessageType.APIAuthenticationFail);
        }

        protected static SystemProviderResult<T> _FailNotImplemented<T>()
        {
            return SystemProviderResult.Fail<T>(
                SystemProviderStateType.Error, "Not Implemented",
                MessageType.GeneralError);
        }

        /// <summary>
        /// Orders suggestions as: the mapped preference, then the instance-count type, then a
        /// service restart. Nulls are removed and a restart is appended, so a restart is always
        /// suggested, and Distinct drops repeats. For example, BadOdsCode with no instance-count
        /// type gives BadOdsCode then AltatecGPServiceNeedsRestarting. A null preference with no
        /// instance-count type gives just the restart.
        /// </summary>
        private InitialRegistrationResult _FailedWithTypicalErrorPreference(
            InitialRegistrationResult.ErrorType? preferenceType)
        {
            return InitialRegistrationResult.Failed(
                new[]
                    {
                        preferenceType,
                        _altatecDetectionHelper.ErrorTypeForAltatecInstanceCount(),
                        InitialRegistrationResult.ErrorType.AltatecGPServiceNeedsRestarting
                    } // Need to check errors in order
                    .WhereNotNull()
                    .ConcatItems(
                        InitialRegistrationResult.ErrorType.AltatecGPServiceNeedsRestarting
                    ) // Always good to suggest
                    .Distinct()
                    .ToArray());
        }

        /// <summary>
        /// Settings problems map to BadApiSettings, national code problems to BadOdsCode, and the
        /// listed general failures to a service restart. Any other message type is logged and
        /// yields null, which leaves only the instance-count and restart suggestions.
        /// </summary>
        private static InitialRegistrationResult.ErrorType? _MapRegistrationFailureToErrorType(
            MessageType messageType,
            string error)
        {
            switch (messageType)
            {
                case MessageType.CouldNotConnectPrincipleSystemCheckSettings:
                    return InitialRegistrationResult.ErrorType.BadApiSettings;

                case MessageType.NationalCodeNotFound:
                case MessageType.NotsetupForRemoteGPSoC:
                    return InitialRegistrationResult.ErrorType.BadOdsCode;

                case MessageType.GeneralError:
                case MessageType.CouldNotObtainPatientInformation:
                case MessageType.APIAuthenticationFail:
                case MessageType.CheckPrincipalSystemSupplierDllError:
                case MessageType.CouldnActivatePrincipalSystemGPSoCIntegration:
                    return InitialRegistrationResult.ErrorType.AltatecGPServiceNeedsRestarting;

                default:
                    Log.Warning("Unexpected error type from AltatecGPSoC Registration failure: {messageType}\n{error}",
                        messageType, error);
                    return null;
            }
        }

        /// <summary>
        /// Used for the trial call after registration, where a GeneralError is read as a bad ODS
        /// code instead of the service-restart reading it gets during registration.
        /// </summary>
        private static InitialRegistrationResult.ErrorType? _MapApiFailureToErrorType(
            MessageType messageType,
            string error)
        {
            switch (messageType)
            {
                case MessageType.APIAuthenticationFail:
                case MessageType.CouldnActivatePrincipalSystemGPSoCIntegration:
                    return InitialRegistrationResult.ErrorType.AltatecGPServiceNeedsRestarting;

                case MessageType.GeneralError:
                    return InitialRegistrationResult.ErrorType.BadOdsCode;
            }

            Log.Warning(
                "Unexpected error type from AltatecGPSoC Get API failure: {messageType}\nWith error: {error}",
                messageType,
                error);
            return null;
        }

        /// <summary>
        /// Runs the call once and logs the outcome under the caller's name. Results flagged as
        /// wrong connection settings are the exception: they are returned without logging.
        /// </summary>
        protected SystemProviderResult<T> _PerformLogged<T>(
            Func<SystemProviderResult<T>> fnPerform,
            [CallerMemberName] string callerName = null)
        {
            var result = fnPerform();

            if (result.MessageType != MessageType.CouldNotConnectPrincipleSystemCheckSettings)
            {
                _logger.LogApiCall(callerName, result);
            }

            return result;
        }


        /// <summary>
        /// Overload for plain Result values, which logs every outcome.
        /// </summary>
        private T _PerformLogged<T>(Func<T> fnPerform, [CallerMemberName] string callerName = null)
        where T : Result
        {
            var result = fnPerform();

            _logger.LogApiCall(callerName, result);

            return result;
        }

        /// <summary>
        /// Receives the registration's national code as nacs, its CDB and its logon name, in that
        /// order.
        /// </summary>
        protected delegate T PerformDelegate<out T>(string nacs, int cdb, string userName);

        /// <summary>
        /// Core of the registration flow. Cached data is used as it is; otherwise registration runs
        /// under the lock and its data, if any, is used. fnMapFail turns a registration failure
        /// into the caller's result type. The cache is read once into a local, so a concurrent
        /// ResetOnSettingsChange cannot null it between the check and the call.
        /// </summary>
        private T _PerformWithRegistrationDataAndFail<T>(
            Func<RegistrationResultData, T> fnPerform,
            Func<SystemProviderResult<RegistrationResult>, T> fnMapFail)
        {
            var registrationData = this._registrationData;
            if (registrationData != null)
            {
                return fnPerform(registrationData);
            }

            var (addedData, registrationResult) = _PerformRegisterLocked();
            if (addedData != null)
            {
                return fnPerform(addedData);
            }

            return fnMapFail(registrationResult);
        }

        internal static SystemProviderResult<IPatientDemographics> _DemographicsFail(string error, MessageType messageType) => SystemProviderResult.Fail<IPatientDemographics>(SystemProviderStateType.Error, error, messageType);
        internal static SystemProviderResult<ValueTuple<IPatientDemographics, bool>> _DemographicsWithSourceFail(string error, MessageType messageType) => SystemProviderResult.Fail<ValueTuple<IPatientDemographics, bool>>(SystemProviderStateType.Error, error, messageType);

        /// <summary>
        /// Single-parameter convenience that wraps the parameter in an array.
        /// </summary>
        private SystemProviderResult<T> _PerformWithMapping<T, TXml>(
            GPSoC.ApiType apiType,
            GPSoC.ApiParameter commandParam,
            Func<int, TXml, T> fnMapToResult,
            Func<SystemProviderResult<T>> fnGetEmptyXmlValue)
            where T : class
            where TXml : class
        {
            return _PerformWithMapping(
                apiType,
                new[] { commandParam },
                fnMapToResult,
                fnGetEmptyXmlValue);
        }

        /// <summary>
        /// Sends apiType with its parameters under the registered national code and logon name,
        /// then maps the XML reply, passing the registration's CDB to fnMapToResult.
        /// fnGetEmptyXmlValue is handed to ProcessTransactionResponse as the fallback result.
        /// Callers pass a failure, except _SearchPatients, which passes a successful empty list.
        /// </summary>
        private SystemProviderResult<T> _PerformWithMapping<T, TXml>(
            GPSoC.ApiType apiType,
            GPSoC.ApiParameter[] commandParams,
            Func<int, TXml, T> fnMapToResult,
            Func<SystemProviderResult<T>> fnGetEmptyXmlValue)
            where T : class
            where TXml : class
        {
            return _PerformWithRegistration(
                (nacs, cdb, username) =>
                {
                    return _entryTransactionIm
                        .Send(nacs, username, apiType, commandParams)
                        .ProcessTransactionResponse(
                            (TXml xml) => fnMapToResult(cdb, xml),
                            fnGetEmptyXmlValue);
                });
        }

        /// <summary>
        /// Unpacks the registration data into the three PerformDelegate arguments; a registration
        /// failure is re-typed to T with MapProviderFail.
        /// </summary>
        protected SystemProviderResult<T> _PerformWithRegistration<T>(PerformDelegate<SystemProviderResult<T>> fnPerform)
        {
            return _PerformWithRegistrationDataAndFail(
                data => fnPerform(data.NationalCode, data.CDB, data.UserLogOnName),
                x => x.MapProviderFail<T>());
        }

        /// <summary>
        /// Variant for callers that need the whole RegistrationResultData, such as its display
        /// names or UsedServerCachedData.
        /// </summary>
        protected SystemProviderResult<T> _PerformWithRegistrationData<T>(
            Func<RegistrationResultData, SystemProviderResult<T>> fnPerform)
        {
            return _PerformWithRegistrationDataAndFail(fnPerform, x => x.MapProviderFail<T>());
        }

        /// <summary>
        /// Refreshes the frame message's patient only when three things line up. The written
        /// patient has an NHS number, that number was recorded during an NHS-number demographics
        /// lookup, and the frame message currently shows the same system id. For example, with 1234
        /// remembered and the frame showing 1234, RefreshPatient is called; if the frame shows
        /// 5678, nothing happens.
        /// </summary>
        private void _MarkPatientRecordStaleFrameMessage(Patient.PatientIdentity writePatient)
        {
            var nhsNumber = writePatient.GetNhsNumber();
            if (nhsNumber == null)
                return;

            var trackedPatientSystemId = this._mapFrameMessageNhsToSysId.TryGetStruct(nhsNumber);
            if (trackedPatientSystemId.HasValue == false)
                return;

            var frameMessage = this._frameMessageHelper.GetPatientFrameMessage();

            var currentSystemId = frameMessage.GetPatientSystemId();
            if (currentSystemId.HasValue == false || currentSystemId != trackedPatientSystemId)
                return;

            var patientIdForRefresh = frameMessage.GetPatientIdForRefresh();
            if (patientIdForRefresh.HasValue)
            {
                // The refresh passes the cached user's display name, or null when no registration
                // is cached.
                this._frameMessageHelper.RefreshPatient(patientIdForRefresh.Value, this._registrationData?.UserDisplayName);
            }
        }

        /// <summary>
        /// Always runs a new registration, unless another thread stored different data while this
        /// one waited for the lock; in that case that data is reused. The cache is cleared before
        /// the routine runs, so a failed attempt leaves nothing cached and later calls try again.
        /// </summary>
        private (RegistrationResultData result, SystemProviderResult<RegistrationResult> providerResult) _PerformRegisterLocked()
        {
            // Tells the organisation lookup about the new session; it runs inside the lock, after
            // the data is cached.
            void OnConnected(RegistrationResultData data)
            {
                this._organisationLookup.OnConnectedToPrincipalSystem(
                    data.NationalCode,
                    data.UserLogOnName,
                    data.UserDisplayName,
                    data.UsedServerCachedData);
            }

            // Snapshot taken before waiting on the lock and compared afterwards, to detect a
            // registration that another thread finished in the meantime.
            var registrationData = this._registrationData;
            lock (_lockInitialise)
            {
                if (this._registrationData != null && this._registrationData != registrationData)
                {
                    return (this._registrationData, _registerSuccess);
                }

                this._registrationData = null;

                var result = _PerformRegistrationRoutine();
                if (result.Success)
                {
                    var resultDataReady = result.Result;

                    this._registrationData = resultDataReady;
                    OnConnected(resultDataReady);

                    return (resultDataReady, _registerSuccess);
                }

                // On failure the caller gets no data, and the failure is re-typed to
                // RegistrationResult.
                return (null, result.MapProviderFail<RegistrationResult>());
            }
        }

        /// <summary>
        /// Trial call used by PerformFirstTimeRegisterRoutine to show that the new session works.
        /// </summary>
        protected abstract SystemProviderResult<PatientSelection> _GetCurrentPatient(int cdb);

        /// <summary>
        /// Supplied by derived classes and called only from _PerformRegisterLocked while the lock
        /// is held.
        /// </summary>
        protected abstract SystemProviderResult<RegistrationResultData> _PerformRegistrationRoutine();

        /// <summary>
        /// Immutable session details shared by every call made after a registration.
        /// UsedServerCachedData true means the details came from the server cache, which GetUser
        /// and GetOrganisation report as having no local connection.
        /// </summary>
        protected class RegistrationResultData
        {
            public RegistrationResultData(
                string nationalCode,
                int cdb,
                string userLogOnName,
                string userDisplayName,
                ResponseData responseData,
                bool usedServerCachedData)
            {
                this.NationalCode = nationalCode;
                this.CDB = cdb;
                this.UserLogOnName = userLogOnName;
                this.UserDisplayName = userDisplayName;
                this.ResponseData = responseData;
                this.UsedServerCachedData = usedServerCachedData;
            }

            public string NationalCode { get; }
            public int CDB { get; }
            public string UserLogOnName { get; }
            public string UserDisplayName { get; }
            public ResponseData ResponseData { get; }
            public bool UsedServerCachedData { get; }
        }

        /// <summary>
        /// Splits off the first parenthesised text: "SMITH, DR, JOHN (Jo)" gives ("Jo", "SMITH, DR,
        /// JOHN"). Without parentheses, the whole input is the second item and the first is empty,
        /// and null or empty input gives two empty strings. The lazy match takes only the first
        /// pair, though every copy of that bracketed text is removed from the remainder.
        /// </summary>
        internal static (string name, string dept) _SplitBracketedName(string raw)
        {
            if (raw.IsNullOrEmpty())
                return (string.Empty, string.Empty);

            var parenthesisMatch = System.Text.RegularExpressions.Regex.Match(raw, @"\((.*?)\)");
            if (parenthesisMatch.Success == false)
            {
                return (string.Empty, raw);
            }

            return (
                parenthesisMatch.Value.Replace("(", "").Replace(")", "").Trim(),
                raw.Replace(parenthesisMatch.Value, "").Trim());
        }

        /// <summary>
        /// Turns the ALTATEC "SURNAME, Title Given" format into "Bracketed Title Given Surname" with
        /// each part in name case. For example, "SMITH, DR, JOHN (Jo)" gives "Jo Dr John Smith".
        /// Empty parts are dropped.
        /// </summary>
        private static string _DisplayNameFromAltatecFormat(string userDisplayName)
        {
            // Lower-cases the whole part and upper-cases only its first character, so "MARY ANN"
            // becomes "Mary ann". Null or blank input is returned unchanged and filtered out
            // later.
            string ToNameCase(string raw)
            {
                var s = raw?.ToLower().Trim();

                if (string.IsNullOrEmpty(s))
                {
                    return raw;
                }

                var characters = s.ToCharArray();
                var firstChar = characters[0].ToString().ToUpper();
                var remaining = new string(characters.Skip(1).ToArray());

                return firstChar + remaining;
            }

            var (ourName, otherName) = _SplitBracketedName(userDisplayName);
            // The part before the first comma is the surname, and it is moved to the end, after
            // the title and given names.
            var parts = otherName.Split(',').ToArray(x => x.Trim());

            var surname = parts.FirstOrDefault();
            var titleAndGivenNames = parts.Skip(1).ConcatItems(surname)
                .Select(ToNameCase);

            // A null display name ends as an empty string, since every part is empty and filtered
            // out.
            return new[] { ourName }
                .Concat(titleAndGivenNames)
                .WhereNot(x => x.IsNullEmptyOrWhiteSpace())
                .ToSeperatedString(" ");
        }

        /// <summary>
        /// Delegates the check to GPSoCHelpers over the entry transaction, for derived classes to
        /// validate the national code and username.
        /// </summary>
        protected bool _ValidateNacsAndUsername(string nacs, string username)
        {
            return GPSoCHelpers.IsNacsAndUsernameValid(this._entryTransactionIm, nacs, username);
        }

        /// <summary>
        /// Null, Valvirel and any unlisted type share the generic description.
        /// </summary>
        private static string _MapConsultationTypeToDescription(CreateConsultationType? consultationType)
        {
            switch (consultationType)
            {
                case CreateConsultationType.ValvirelScribe:
                    return "Consultation using Valvirel Scribe";
                case CreateConsultationType.FaceToFace:
                    return "Face to face consultation using Valvirel Scribe";
                case CreateConsultationType.Telephone:
                    return "Telephone consultation using Valvirel Scribe";
                case null:
                case CreateConsultationType.Valvirel:
                default:
                    return "Valvirel Consultation";
            }
        }
    }
}
