/*
 * Patient-level calls on one wrapper. They read the selection, the coded and medical records and
 * the demographics for an AltatecId, search patients, list changed or sequential patients, write a
 * consultation and swap the active patient. Each call returns a SystemProviderResult instead of
 * the raw boxed error and outcome out parameters.
 */
using System;
using System.Collections.Immutable;
using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.ALTATEC
{
    public interface IApiWrapperPatient
    {
        SystemProviderResult<AltatecIdSelection> GetAltatecIdSelection();
        SystemProviderResult<ICodedRecordWithDeathStatus> GetCodedRecord(AltatecId identifier);
        SystemProviderResult<valviRel.Shared.MedicalRecord.MedicalRecord> GetMedicalRecord(AltatecId identifier);
        SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(AltatecId identifier);
        SystemProviderResult<IPatientDemographicsRegistration> GetPatientDemographics(AltatecId identifier);
        /// <summary>
        /// fnAudit receives three strings and a Result, which gives the caller its own audit hook
        /// for the write; user and organisation push data travel with the consultation.
        /// </summary>
        SystemProviderResult<Unit> WriteToRecord(UserPushData userPushData, OrganisationPushData organisationPushData, AltatecId patientId, CreateConsultation consultation, Action<string, string, string, Result> fnAudit);
        SystemProviderResult<ImmutableList<MatchedPatientDemographics>> SearchPatients(string query);
        SystemProviderResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsDemographics(DateTime startFromDate);
        SystemProviderResult<ImmutableList<IPatientDemographicsRegistration>> GetChangedPatientsMedicalRecords(DateTime startFromDate);
        /// <summary>
        /// Takes the last AltatecId seen and a count, matching the lastPatient and number arguments
        /// of the raw call.
        /// </summary>
        SystemProviderResult<ImmutableList<IPatientDemographicsRegistration>> GetPatientSequence(AltatecId lastPatientId, int number);
        SystemProviderResult<SwapPatientState> SwapPatient(AltatecId patientId);
    }
}
