/*
 * Ambient scribe contracts: an enrolment result enum and a service that matches patients and
 * writes scribe output to the record. The service also resolves a patient identity from patient
 * info and produces redacted text from consultation items.
 */
using Valvirel.Library.Extensions;
using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.Patient;
using System;
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using System.Collections.Generic;

namespace valviRel.ServiceLayer.Interfaces;

/// <summary>
/// Unknown is 0, so an unset result reads as Unknown rather than CanEnrol.
/// </summary>
public enum CanEnrolResult 
{ 
    Unknown,
    CanEnrol,
    PatientCannotBeEnrolled,
    PatientCannotBeEnrolledMustBeInternalUser,
    PatientCannotBeEnrolledMustBeTestPatient,
    NoTemplateSelected,
    FeatureDisabled,
    ConditionNotEnabled
};

public interface IAmbientScribeService
{
    /// <summary>
    /// The wrapped Guid is nullable, so a successful call can still return no id.
    /// </summary>
    Task<WrappedResult<Guid?>> PatientMatches(PatientIdentity patientIdentity, string data);
    /// <summary>
    /// setConsultationType defaults to false and anonymousPatientId to null, so existing callers
    /// can omit both.
    /// </summary>
    Task<Result> WriteToRecord(PatientIdentity patientIdentity, SaveToRecordRequest request,
        PrincipalSystemType principalSystemType, bool setConsultationType = false, Guid? anonymousPatientId = null);
    /// <summary>
    /// The result type is the DTO PatientIdentity, which differs from the PatientIdentity from
    /// valviRel.Shared.Patient taken by the other methods.
    /// </summary>
    Task<WrappedResult<valviRel.Shared.DTO.Patient.PatientIdentity>> GetPatientIdentity(PatientInfo patientInfo,
        PrincipalSystemType systemProvider);
    /// <summary>
    /// This runs synchronously and returns a single string built from the whole list.
    /// </summary>
    string GetScribeRedactedConsultationItems(List<ConsultationItemDto> consultationItems);
}
