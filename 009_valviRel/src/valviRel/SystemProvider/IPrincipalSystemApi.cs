using valviRel.Domain;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Threading;

namespace valviRel.SystemProvider
{
    /// <summary>
    /// One connection to a single clinical system; callers check optional features before calling
    /// feature-specific methods.
    /// </summary>
    public interface IPrincipalSystemApi
    {
        PrincipalSystemApiType Type { get; }

        /// <summary>
        /// This overload answers for a given patient; the one without a patient answers for the
        /// system as a whole.
        /// </summary>
        PrincipalSystemFeatureState IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature, PatientIdentity patientIdentity);

        PrincipalSystemFeatureSupportType IsOptionalFeatureSupported(PrincipalSystemOptionalFeature feature);

        SearchType GetSupportedSearch();

        // The Vision System Provider require's Server to be open to work correctly. This meant
        // the original design of a single first time register call (that had The calling SP performing 
        // the additional operations) failed. 
        // In order to resolve this, the CSP 
        // performs a two stage registration. The initial register call remains the responseibility
        // of the calling SP to open up the backend clinical system (Vision). The CSP then required
        // a second call to complete the registration process.
        RegistrationRoutineResult PerformFirstTimeRegisterRoutine();

        /// <summary>
        /// Used to signify that the users settings that would affect the Clinical system API have changed.
        /// This could mean that the API should preform a connection or system restart on next poll
        /// </summary>
        void ResetOnSettingsChange();

        /// <summary>
        /// The stream stops when the token is cancelled.
        /// </summary>
        IObservable<bool> GetObservablePatientChanges(CancellationToken token);
        IObservable<Unit> GetObservablePrincipalSystemProcessChanged(CancellationToken token);

        SystemProviderResult<RegistrationResult> RegisterAndGetResult();
        SystemProviderResult<IPrincipalSystemUser> GetUser();
        SystemProviderResult<IPrincipalSystemOrganisation> GetOrganisation();
        
        /// <summary>
        /// Poll form of patient lookup, meant for repeated background calls.
        /// </summary>
        SystemProviderResult<PatientSelection> GetPatientIdentifierPoll();
        
        // As well as returning the patient guid, Get certain details about patient.
        // This definition will need to be extended for other PAS systems with different requirements. 
        SystemProviderResult<PatientSelection> GetPatientIdentifier();
        /// <summary>
        /// Results combine demographics with registration details for the given organisation.
        /// </summary>
        SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity patientIdentifier);
        SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity patientIdentifier);
        SystemProviderResult<IConsentRecord> GetConsentRecord(PatientIdentity patientIdentifier);
        SystemProviderResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity patientIdentifier);
        /// <summary>
        /// This returns a WrappedResult rather than a SystemProviderResult, so its failures carry
        /// no system provider state.
        /// </summary>
        WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity patientIdentifier);
        SystemProviderResult<IMedicalRecord> GetMedicalRecord(PatientIdentity patientIdentifier);
        SystemProviderResult<ImmutableArray<Problem>> GetActiveProblems(PatientIdentity patientIdentifier);
        SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity patientIdentifier);
        /// <summary>
        /// Returns metadata only; fetch content with GetAttachment using the document id.
        /// </summary>
        SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier);
        SystemProviderResult<Attachment> GetAttachment(PatientIdentity patientIdentifier, string documentId);

        /// <summary>
        /// isBackgroundProcess marks writes that no user started directly.
        /// </summary>
        Result WriteToRecord(OrganisationData orgData, PatientIdentity patientId, CreateConsultation domainConsultation, bool isBackgroundProcess);
        SystemProviderResult<SwapPatientState> SwapPatient(PatientIdentity patientIdentifier);
        
        WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams searchParams);
        WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate);
        WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate);
        /// <summary>
        /// Returns up to number patients after lastPatient, so callers can page through all
        /// patients.
        /// </summary>
        WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number);
        
        /// <summary>
        /// The start time is included and the end time is excluded, so adjacent ranges do not
        /// overlap.
        /// </summary>
        SystemProviderResult<AppointmentSlotsResult<BookedAppointmentSlot>> GetBookedAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive);
        /// <summary>
        /// When slotTypes is null, the slot types are not restricted.
        /// </summary>
        SystemProviderResult<AppointmentSlotsResult<BookableAppointmentSlot>> GetBookableAppointmentSlots(OrganisationData orgData, DateTime startFromDateTimeInclusive, DateTime endAtDateTimeExclusive, ImmutableArray<string>? slotTypes = null);
        Result CancelAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, string appointmentIdentifier);
        Result BookAppointment(OrganisationData orgData, PatientIdentity patientIdentifier, BookableAppointmentSlot slot, string bookingNote);
    }
}
