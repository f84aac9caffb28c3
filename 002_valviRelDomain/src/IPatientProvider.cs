/*
 * Declares the patient-facing contract of the domain layer. It covers reading demographics,
 * consent, medical and coded records and attachments for a PatientIdentity, writing consultations,
 * booking or cancelling appointments, searching patients and tracking recently seen ones. Reads
 * return WrappedResult and writes return Result rather than bare values, so callers check for
 * failure on each call. Operations that take OrganisationData are tied to an organisation context.
 * Recent patients go in through RegisterRecentPatient and come out through
 * GetObservableRecentPatients.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.Domain
{
    public interface IPatientProvider
    {
        WrappedResult<IPatientDemographics> GetPatientDemographics(PatientIdentity identity);

        WrappedResult<IConsentRecord> GetConsentRecord(PatientIdentity identifier);

        WrappedResult<IPatientDemographicsWithConsentRecord> GetPatientDemographicsWithConsentRecord(OrganisationData orgData, PatientIdentity identifier);

        WrappedResult<IMedicalRecord> GetMedicalRecord(PatientIdentity identifier);

        WrappedResult<RawMedicalRecord> GetMedicalRecordRaw(OrganisationData orgData, PatientIdentity identifier);

        /// <summary>
        /// The consultation content travels in CreateConsultation, and the bool lets the caller
        /// mark the write as coming from a background process.
        /// </summary>
        Result WriteToRecord(OrganisationData orgData, PatientIdentity patientId, CreateConsultation consultation, bool isBackgroundProcess);

        Result CancelAppointment(OrganisationData orgData, PatientIdentity patientId, string appointmentId);

        Result BookAppointment(OrganisationData orgData, PatientIdentity patientId, BookableAppointmentSlot slot, string bookingNote);

        void RegisterRecentPatient(IPatientDemographics patientDemographics);

        void OnPatientWorkflowFinished(PatientIdentity identity);

        WrappedResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(SearchParams query);

        WrappedResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(OrganisationData orgData, PatientIdentity identity);

        IObservable<ImmutableList<IPatientDemographics>> GetObservableRecentPatients(bool includeInitial);

        WrappedResult<ICodedRecord> GetCodedRecord(PatientIdentity identity);

        WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate);

        WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate);

        /// <summary>
        /// Takes the last patient already seen and a count, which lets a caller walk through
        /// patients in batches.
        /// </summary>
        WrappedResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(PatientIdentity lastPatient, int number);

        /// <summary>
        /// Returns a feature state rather than a bool, so callers can check it before calling
        /// GetAttachments or GetAttachment.
        /// </summary>
        PrincipalSystemFeatureState CanGetAttachments(PatientIdentity patientIdentity);

        WrappedResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity identity);

        WrappedResult<Attachment> GetAttachment(PatientIdentity identity, string documentId);

    }
}
