using System.Threading.Tasks;
using valviRel.GpClinicalSystem.PublicDto.MedicalRecord;
using valviRel.GpClinicalSystem.PublicDto.PatientDemographics;
using valviRel.GpClinicalSystem.PublicDto.VisionPartnerApi;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;

namespace valviRel.SystemProvider.INPS.PartnerApi
{
    /// <summary>
    /// The Vision partner API, reached through the server's proxy.
    /// </summary>
    public interface IVisionPartnerApiProxyClient
    {
        Task<WrappedResult<VisionLoginResponse>> Login(VisionLoginRequest request);

        void LogOut();

        Task<WrappedResult<PatientDemographicsDto>> GetPatientDemographics(PatientExternalIdentityDto request);

        Task<WrappedResult<PatientSearchResponse>> SearchPatients(StructuredPatientSearchRequest request);

        Task<Result> WriteToRecord(CreateConsultationRequest request);

        Task<WrappedResult<MedicalRecordDocumentsResponse>> GetRecordDocuments(PatientExternalIdentityDto request);

        Task<WrappedResult<MedicalRecordDocumentContentResponse>> GetRecordDocument(PatientExternalIdentityDto request, string documentId);
    }
}
