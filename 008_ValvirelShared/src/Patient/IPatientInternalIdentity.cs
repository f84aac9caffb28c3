/*
 * Exposes a patient's integer Id, separate from the external ids.
 */
namespace valviRel.Shared.Patient
{
    public interface IPatientInternalIdentity
    {
        int Id { get; }
    }
}
