/*
 * Immutable aggregate of one patient's record: demographics, registration, the clinical
 * collections, consent per channel, usual GP and death status. The static factories build records
 * that carry only demographics and consent. In those records every collection is set to its Empty
 * value, registration is PatientRegistration.Empty, and the GP and death status are null.
 */
using System;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalRecord
{
    public class MedicalRecord : IMedicalRecord, ICodedRecordWithDeathStatus
    {
        /// <summary>
        /// Shorthand for a consent-only record whose SMS and email consent are both
        /// EmptyCouldNotLoad.
        /// </summary>
        public static IMedicalRecord CreateEmptyCouldNotLoad(IPatientDemographics patientDemographics) => CreateWithConsentOnly(patientDemographics, CommunicationConsent.EmptyCouldNotLoad, CommunicationConsent.EmptyCouldNotLoad);

        /// <summary>
        /// Unpacks the consent record into its SMS and email parts; consentRecord must not be null.
        /// </summary>
        public static IMedicalRecord CreateWithConsentOnly(IPatientDemographics patientDemographics, IConsentRecord consentRecord) => CreateWithConsentOnly(patientDemographics, consentRecord.SmsConsent, consentRecord.EmailConsent);
        /// <summary>
        /// The retrieval time is the local time of this call, not the time of any data load.
        /// </summary>
        public static IMedicalRecord CreateWithConsentOnly(IPatientDemographics patientDemographics, CommunicationConsent smsConsent, CommunicationConsent emailConsent) => new MedicalRecord(
            DateTime.Now,
            patientDemographics,
            PatientRegistration.Empty,
            ImmutableArray<Consultation>.Empty,
            ImmutableArray<Medication>.Empty,
            ImmutableArray<Problem>.Empty,
            ImmutableArray<Allergy>.Empty,
            ImmutableArray<Issue>.Empty,
            ImmutableArray<FamilyHistory>.Empty,
            ImmutableArray<Immunisation>.Empty,
            ImmutableArray<Investigation>.Empty,
            smsConsent,
            emailConsent,
            usualGp: null,
            isDead: null);

        /// <summary>
        /// The parameter order differs from the assignment order below, and callers match by
        /// position, so consultations come before medications and problems here.
        /// </summary>
        public MedicalRecord(
            DateTime recordRetrievalTime,
            IPatientDemographics patientDemographics,
            PatientRegistration patientRegistration,
            ImmutableArray<Consultation> consultations,
            ImmutableArray<Medication> medications,
            ImmutableArray<Problem> problems,
            ImmutableArray<Allergy> allergies,
            ImmutableArray<Issue> issues,
            ImmutableArray<FamilyHistory> familyHistory,
            ImmutableArray<Immunisation> immunisations,
            ImmutableArray<Investigation> investigations,
            CommunicationConsent smsConsent,
            CommunicationConsent emailConsent,
            Gp usualGp,
            bool? isDead
            )
        {
            RecordRetrievalTime = recordRetrievalTime;
            PatientDemographics = patientDemographics;
            PatientRegistration = patientRegistration;
            Problems = problems;
            Allergies = allergies;
            Issues = issues;
            FamilyHistory = familyHistory;
            Immunisations = immunisations;
            Investigations = investigations;
            Medications = medications;
            Consultations = consultations;
            SmsConsent = smsConsent;
            EmailConsent = emailConsent;
            UsualGp = usualGp;
            IsDead = isDead;
        }

        /// <summary>
        /// Has to be stored as we filter events over time and don't want Active alertType to be used without going back to data
        /// </summary>
        public DateTime RecordRetrievalTime { get; }
        public IPatientDemographics PatientDemographics { get; }
        public PatientRegistration PatientRegistration { get; }
        public ImmutableArray<Problem> Problems { get; }
        public ImmutableArray<Consultation> Consultations { get; }
        public ImmutableArray<Medication> Medications { get; }
        public ImmutableArray<Issue> Issues { get; }
        public ImmutableArray<Allergy> Allergies { get; }
        public ImmutableArray<FamilyHistory> FamilyHistory { get; }
        public ImmutableArray<Immunisation> Immunisations { get; }
        public ImmutableArray<Investigation> Investigations { get; }
        public CommunicationConsent SmsConsent { get; }
        public CommunicationConsent EmailConsent { get; }
        public Gp UsualGp { get; }
        /// <summary>
        /// Keeps problems whose Status is Active and that have a coded term, so a problem marked
        /// Active but without a CodedTerm is left out. It works off Problems, so a consent-only
        /// record yields an empty result.
        /// </summary>
        public ImmutableArray<Problem> GetActiveProblems() => Problems.FilterToImmutableArray(x => x.Status == ProblemStatus.Active && x.CodedTerm != null);

        /// <summary>
        /// Held apart from the death flag stored privately inside PatientRegistration. The
        /// consent-only factories set this to null.
        /// </summary>
        public bool? IsDead { get; }
    }
}
