using System;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// The patient a thread belongs to: its key, and the demographics known for it, either from
    /// the server (with when they were last refreshed) or from the principal system.
    /// </summary>
    public sealed class PatientThreadPatient
    {
        private PatientThreadPatient(PatientKey key, PatientInfo patientInfo, DateTimeOffset? serverDemographicsLastRefreshed,
            IPatientDemographicsBasic sourceDemographics, bool havePushedDemographics = false)
        {
            Key = key;
            PatientInfo = patientInfo;
            ServerDemographicsLastRefreshed = serverDemographicsLastRefreshed;
            SourceDemographics = sourceDemographics;
            HavePushedDemographics = havePushedDemographics;
        }

        public static PatientThreadPatient CreateEmptyFromKey(PatientKey key) => new PatientThreadPatient(key, null, null, null);

        public static PatientThreadPatient Create(PatientKey key, PatientInfo patientInfo) => new PatientThreadPatient(key, patientInfo, null, null);

        public static PatientThreadPatient CreateFull(PatientKey key, DateTimeOffset demographicsLastRefreshed, IPatientDemographicsBasic demographics)
            => new PatientThreadPatient(key, DomainMapper.MapPatientWithoutContactDetails(demographics), demographicsLastRefreshed, null);

        public PatientKey Key { get; }
        public PatientIdentity PatientIdentity => Key?.PatientIdentity;
        public string ValviRelId => Key?.ServerId;
        public PatientExternalIdentityDto PatientExternalIdentity => PatientIdentity?.ToPatientExternalIdentityDto();
        public PatientInfo PatientInfo { get; }
        public string Name => PatientInfo?.FullName ?? "";
        public string FolderName => PatientInfo?.DisplayName ?? "";
        public DateTimeOffset? ServerDemographicsLastRefreshed { get; }
        public DateTimeOffset? DemographicsLastRefreshed => ServerDemographicsLastRefreshed;
        public IPatientDemographicsBasic SourceDemographics { get; }
        public bool HavePushedDemographics { get; }

        /// <summary>
        /// The server holds the pushed demographics from pushedAt on.
        /// </summary>
        public PatientThreadPatient WithPushedDemographics(DateTimeOffset pushedAt)
            => new PatientThreadPatient(Key, PatientInfo, pushedAt, SourceDemographics, true);

        /// <summary>
        /// Demographics read from the principal system.
        /// </summary>
        public PatientThreadPatient WithUpdatedDemographics(IPatientDemographicsBasic demographics)
            => new PatientThreadPatient(Key, DomainMapper.MapPatientWithoutContactDetails(demographics), ServerDemographicsLastRefreshed, demographics, HavePushedDemographics);

        /// <summary>
        /// The key already carries the combined identifiers; the new instance marks the change.
        /// </summary>
        public PatientThreadPatient WithCombinedIdentitifiers(PatientIdentity combined)
            => new PatientThreadPatient(Key, PatientInfo, ServerDemographicsLastRefreshed, SourceDemographics, HavePushedDemographics);

        public bool IsUnmatched() => PatientIdentity == null;

        public bool IdentifiesSamePatient(PatientIdentity other) => Key?.IdentifiesSamePatient(other) ?? false;
    }
}
