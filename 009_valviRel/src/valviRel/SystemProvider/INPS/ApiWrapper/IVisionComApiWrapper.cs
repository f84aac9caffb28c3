using valviRel.Domain;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.INPS.ApiWrapper
{
    /// <summary>
    /// The Vision COM API calls, as system provider results (VisionComApiWrapper).
    /// </summary>
    public interface IVisionComApiWrapper
    {
        SystemProviderResult<RegistrationData> Register();
        SystemProviderResult<Unit> CloseConnection();
        SystemProviderResult<VisionIdSelection> GetVisionIdSelection(string nationalCode);
        SystemProviderResult<ICodedRecord> GetCodedRecord(string nationalCode, PatientIdentity identifier);
        SystemProviderResult<IMedicalRecord> GetMedicalRecord(string nationalCode, PatientIdentity identifier);
        SystemProviderResult<RawMedicalRecord> GetMedicalRecordRaw(string nationalCode, PatientIdentity identifier);
        SystemProviderResult<IPatientDemographics> GetPatientDemographics(string nationalCode, PatientIdentity identifier);
        string CreateWriteToRecordAuditData(string nationalCode, PatientIdentity identifier, CreateConsultation consultation, bool useSnomedCodeMapping);
        SystemProviderResult<Unit> WriteToRecord(string nationalCode, PatientIdentity identifier, CreateConsultation consultation, bool useSnomedCodeMapping);
        SystemProviderResult<SwapPatientState> SwapPatient(string nationalCode, PatientIdentity identifier);
    }
}
