/*
 * Kinds of content a consent covers; All is zero, so it is the default.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum ConsentCommunicationContentType
    {
        All,
        TestResults,
        Clinical,
        NonClinical
    }
}
