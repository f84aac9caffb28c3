/*
 * Three load states for communication consent; None is zero, so it is the default.
 */
namespace valviRel.Shared.MedicalRecord
{
    public enum CommunicationConsentLoadType
    {
        None,
        CouldNotLoad,
        Loaded
    }
}
