/*
 * Serves as the principal-system API for a server setting, where the organisation and user are
 * fixed objects supplied at construction rather than read from a live clinical system. Only
 * patient demographics and patient search do real work, both through the PDS demographics client,
 * and search is offered only while a feature flag is on. Registration reports success at once, no
 * patient is ever selected and the change streams never emit. Record, consent, attachment,
 * appointment, write and swap operations all return one shared failure built by _Fail.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared;
using valviRel.Shared.Attachments;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Unit = Valvirel.Library.Extensions.Unit;

namespace valviRel.SystemProvider
{
    public class FixedOrganisationPrincipalSystemApi : IPrincipalSystemApi
    {
        /// <summary>
        /// Used only by GetPatientDemographics and SearchPatients.
        /// </summary>
        private readonly IPdsDemographicsClient _demographicsClient;
        /// <summary>
        /// Handed back as is by GetOrganisation, so every caller sees the same instance.
        /// </summary>
        private readonly IPrincipalSystemOrganisation _sysOrg;
        private readonly IPrincipalSystemUser         _sysUser;
        /// <summary>
        /// Consulted only in GetSupportedSearch, to read the PDS search feature flag.
        /// </summary>
        private readonly IReadAppSettings             _appSettings;
        /// <summary>
        /// Fixed at Server for the lifetime of the instance.
        /// </summary>
        public PrincipalSystemApiType Type { get; } = PrincipalSystemApiType.Server;

        public FixedOrganisationPrincipalSystemApi(IPdsDemographicsClient demographicsClient,
                                                   IPrincipalSystemOrganisation organisation,
                                                   IPrincipalSystemUser user,
                                                   IReadAppSettings appSettings)
        {
            _demographicsClient = demographicsClient;
            _sysOrg             = organisation;
            _sysUser            = user;
            _appSettings        = appSettings;
        }

        #region Optional Features Support

        /// <summary>
        /// Returns UnSupported for every feature and patient; neither argument is read.
        /// </summary>
        public PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity)
        {
            return PrincipalSystemFeatureState.UnSupported;
        }

        /// <summary>
        /// Returns NotSupported for every feature.
        /// </summary>
        public PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature)
        {
            return PrincipalSystemFeatureSupportType.NotSupported;
        }

        public SearchType GetSupportedSearch()
        {
            // The flag is checked on every call rather than cached here, so the answer follows
            // whatever the settings reader reports at the time of the call.
            if (_appSettings.IsFeatureEnabled(FeatureName.PdsSearchDemographicsForDesktopClient))
                return SearchType.Pds;
            else
                return SearchType.None;
        }

        #endregion

        /// <summary>
        /// There are no first-time registration steps, so success is reported straight away.
        /// </summary>
        public RegistrationRoutineResult PerformFirstTimeRegisterRoutine() => RegistrationRoutineResult.Success;

        /// <summary>
        /// Left empty because the only setting read, the search flag, is never cached.
        /// </summary>
        public void ResetOnSettingsChange()
        {
        }

        /// <summary>
        /// Observable.Empty completes at once without emitting, so subscribers never see a patient
        /// change; the token is not read.
        /// </summary>
        public IObservable<bool> GetObservablePatientChanges(CancellationToken token) => Observable.Empty<bool>();

        public IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token) => Observable.Empty<Unit>();

        public SystemProviderResult<RegistrationResult> RegisterAndGetResult() =>
            SystemProviderResult.Create(RegistrationResult.Ready);

        /// <summary>
        /// Wraps the user given to the constructor; nothing is fetched.
        /// </summary>
        public SystemProviderResult<IPrincipalSystemUser> GetUser() => SystemProviderResult.Create(_sysUser);

        public SystemProviderResult<IPrincipalSystemOrganisation> GetOrganisation() => SystemProviderResult.Create(_sysOrg);

        /// <summary>
        /// Polling and direct lookup both report that no patient is selected.
        /// </summary>
        public SystemProviderResult<PatientSelection> GetPatientIdentifierPoll() =>
            SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));

        public SystemProviderResult<PatientSelection> GetPatientIdentifier() =>
            SystemProviderResult.Create(PatientSelection.CreateNoneSelected(NoneSelectedReason.NoPatientSelected));

        public SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _Fail<IPatientDemographicsWithRegistration>();

        public SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity patientIdentifier)
        {
            // On failure the client's own error text is passed through, tagged with
            // PdsDemographicsNotDownloaded so callers can tell it apart from the generic server
            // failure.
            var demographics = _demographicsClient.GetPreviouslySearchedDemographics(patientIdentifier);
            if (!demographics.Success)
            {
                return SystemProviderResult.Fail<IPatientDemographics>(SystemProviderStateType.Error, demographics.Error, MessageType.PdsDemographicsNotDownloaded);
            }

            // The explicit type argument wraps the client's result as IPatientDemographics.
            return SystemProviderResult.Create<IPatientDemographics>(demographics.Result);
        }

        public SystemProviderResult<IConsentRecord> GetConsentRecord(PatientIdentity patientIdentifier) => _Fail<IConsentRecord>();

        public SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _Fail<IPatientDemographicsWithConsentRecord>();
        
        public SystemProviderResult<IMedicalRecord> GetMedicalRecord(PatientIdentity patientIdentifier) => _Fail<IMedicalRecord>();

        public SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity patientIdentifier) =>
            _Fail<RawMedicalRecord>();

        public SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier) =>
            _Fail<ImmutableArray<ProviderAttachmentMetadata>>();

        public SystemProviderResult<Attachment> GetAttachment(PatientIdentity patientIdentifier, string documentId) =>
            _Fail<Attachment>();

        /// <summary>
        /// Writing consultations is not supported, so the shared failure is returned for every
        /// input.
        /// </summary>
        public Result WriteToRecord(OrganisationData    orgData,
                                    PatientIdentity      patientId,
                                    CreateConsultation domainConsultation, bool isBackgroundProcess) => _Fail<Unit>();

        public SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier) => _Fail<SwapPatientState>();

        public WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams)
        {
            switch (searchParams.Type)
            {
                case SearchType.Pds:
                    // A Pds type is taken to mean the object is SearchParamsPds; any other runtime
                    // type makes this cast throw InvalidCastException.
                    var pdsSearchParams = (SearchParamsPds) searchParams;

                    // Only the NHS number and date of birth are passed to the search.
                    var patients = _demographicsClient.SearchForDemographics(pdsSearchParams.NHSNumber, pdsSearchParams.DateOfBirth).Result;
                    // A successful search gives a one-element list, and a failed one gives an
                    // empty list that is still wrapped as a success, so callers see "no matches"
                    // rather than an error.
                    return WrappedResult.Create(patients.Success
                        ? ImmutableList.Create(MatchedPatientDemographics.FromPatientDemographics(patients.Result))
                        : ImmutableList<MatchedPatientDemographics>.Empty);
                // Every type other than Pds, None included, gets the shared failure.
                default:
                    return _Fail<ImmutableList<MatchedPatientDemographics>>();
            }
        }

        public WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity patientIdentifier) => _Fail<ICodedRecord>();

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate) =>
            _Fail<ImmutableList<IPatientDemographicsRegistration>>();

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate) =>
            _Fail<ImmutableList<IPatientDemographicsRegistration>>();

        public WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number) =>
            _Fail<ImmutableList<IPatientDemographicsRegistration>>();

        /// <summary>
        /// Both appointment queries fail whatever range is given, so the inclusive and exclusive
        /// bounds are not checked.
        /// </summary>
        public SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive) =>
            _Fail<AppointmentSlotsResult<BookedAppointmentSlot>>();

        public SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive,
            ImmutableArray<string>? slotTypes) =>
            _Fail<AppointmentSlotsResult<BookableAppointmentSlot>>();

        public Result CancelAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, string appointmentIdentifier) => _Fail<Unit>();

        public Result BookAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, BookableAppointmentSlot slot, string bookingNote) => _Fail<Unit>();

        /// <summary>
        /// Every unsupported operation returns this same Error state, "Server System" text and
        /// message type, so a caller cannot tell from the result which method was called.
        /// </summary>
        private static SystemProviderResult<T> _Fail<T>() =>
            SystemProviderResult.Fail<T>(SystemProviderStateType.Error, "Server System", MessageType.ServerProviderIncompatibleMetho);

        /// <summary>
        /// Active problems are not supported either and return the shared failure.
        /// </summary>
        public SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(PatientIdentity patientIdentifier) => _Fail<ImmutableArray<Problem>>();
    }
}
