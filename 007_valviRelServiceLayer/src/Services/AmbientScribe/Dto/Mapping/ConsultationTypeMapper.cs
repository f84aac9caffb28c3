using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.MedicalRecord;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Dto.Mapping
{
    public class ConsultationTypeMapper
    {
        /// <summary>
        /// Any type other than Phone or FaceToFace quietly becomes Unknown instead of throwing.
        /// </summary>
        public static CreateConsultationType Map(ConsultationTypeEnum consultationType) => (consultationType) switch
        {
            ConsultationTypeEnum.Phone => CreateConsultationType.Phone,
            ConsultationTypeEnum.FaceToFace => CreateConsultationType.FaceToFace,
            _ => CreateConsultationType.Unknown
        };
    }
}
