/*
 * Ways a consultation can be created; FaceToFace is zero, so it is the default.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum CreateConsultationType
    {
        FaceToFace,
        Telephone,
        ValvirelScribe,
        Valvirel
    }
}
