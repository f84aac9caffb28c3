/*
 * Looks up a code and returns its MedicalCode and content type as a nullable tuple, so the result
 * can be null.
 */
namespace valviRel.Shared.MedicalRecord
{
    public delegate (MedicalCode, ConsentCommunicationContentType)? TryGetConsent(MedicalCodeIdentity code);
}
