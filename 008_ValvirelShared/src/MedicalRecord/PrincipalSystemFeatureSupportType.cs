/*
 * Support levels for a feature; Supported is zero, so an unset value reads as Supported.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum PrincipalSystemFeatureSupportType
    {
        Supported,
        SupportedWithNhsNumber,
        NotSupported,
        Enabled
    }
}
