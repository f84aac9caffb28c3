using System.Collections.Immutable;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi;
using valviRel.Shared.Attachments;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.INPS.PartnerApi
{
    /// <summary>
    /// The Vision partner API calls, as system provider results (VisionPartnerApiWrapper).
    /// </summary>
    public interface IVisionPartnerApiWrapper
    {
        SystemProviderResult<VisionLoginResponse> Login(string nationalCode, string visionRegion);
        SystemProviderResult<Unit> Logout();
        SystemProviderResult<IPatientDemographicsWithRegistration> GetPatientDemographicsWithRegistration(PatientIdentity identifier);
        SystemProviderResult<IPatientDemographics> GetPatientDemographics(PatientIdentity identifier);
        SystemProviderResult<ImmutableList<MatchedPatientDemographics>> PatientSearch(SearchParamsStructured searchParamsStructured);
        SystemProviderResult<Unit> WriteToRecord(PatientIdentity identifier, CreateConsultation consultation);
        SystemProviderResult<ImmutableArray<ProviderAttachmentMetadata>> GetAttachments(PatientIdentity patientIdentifier);
        SystemProviderResult<VisionPartnerApiAttachment> GetAttachment(PatientIdentity patientIdentifier, string documentId);
    }
}
