/*
 * Carries the working context: user, organisation, principal system instances, save-to-record
 * ability, patient demographics, the consent record, the advice signature and clinician
 * preferences. Most values are fixed at construction. Only demographics and the consent record can
 * change, and they change together through UpdateFromDemographicsAndMessagingConsent.
 */
using System;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using Valvirel.Library.Extensions;

namespace valviRel.Domain
{
    public class SystemContext : ISystemContext
    {
        public SystemContext(
            UserIdentity user, 
            OrganisationIdentity organisation, 
            IPrincipalSystemInstances principalSystemInstances,
            bool clinicalSystemCanSaveToRecord,
            IPatientDemographics demographics, 
            Lazy<IConsentRecord> lazyConsentRecord, 
            string patientAdviceSignature,
            ClinicianPreferences clinicianPreferences)
        {
            User = user;
            Organisation = organisation;
            PrincipalSystemInstances = principalSystemInstances;
            ClinicalSystemCanSaveToRecord = clinicalSystemCanSaveToRecord;
            Demographics = demographics;
            _lazyConsentRecord = lazyConsentRecord;
            PatientAdviceSignature = patientAdviceSignature;
            ClinicianPreferences = clinicianPreferences;
        }

        public UserIdentity User { get; }
        public OrganisationIdentity Organisation { get; }

        public IPrincipalSystemInstances PrincipalSystemInstances { get; }

        public bool ClinicalSystemCanSaveToRecord { get; }

        public IPatientDemographics Demographics { get; private set; }
        /// <summary>
        /// Reads the lazy value, so the consent record passed to the constructor is produced only
        /// on the first call.
        /// </summary>
        public IConsentRecord GetConsentPair() => _lazyConsentRecord.Value;
        public string PatientAdviceSignature { get; }
        public ClinicianPreferences ClinicianPreferences { get; }

        public void UpdateFromDemographicsAndMessagingConsent(IPatientDemographics demographics,
            IConsentRecord consentRecord)
        {
            Demographics = demographics;
            // Replaces the lazy holder, so later GetConsentPair calls return this record instead
            // of going through the holder given to the constructor.
            _lazyConsentRecord = LazyHelper.CreateEager(consentRecord);
        }

        private Lazy<IConsentRecord> _lazyConsentRecord;
    }
}
