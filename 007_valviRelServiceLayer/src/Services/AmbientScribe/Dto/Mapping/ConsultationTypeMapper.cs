using valviRel.Shared.DTO.AmbientScribe;
using valviRel.Shared.MedicalRecord;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Dto.Mapping
{
    public class ConsultationTypeMapper
    {
        /// <summary>
        /// Any type other than Telephone or FaceToFace quietly becomes ValvirelScribe (no type named) instead of throwing.
        /// </summary>
        public static CreateConsultationType Map(ConsultationTypeEnum consultationType) => (consultationType) switch
        {
            ConsultationTypeEnum.Telephone => CreateConsultationType.Telephone,
            ConsultationTypeEnum.FaceToFace => CreateConsultationType.FaceToFace,
            _ => CreateConsultationType.ValvirelScribe
        };
    }
}
