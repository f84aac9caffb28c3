/*
 * Minimal patient identity, a name plus a PatientIdentity, which the demographics interfaces
 * inherit.
 */
using valviRel.Shared.Patient;

namespace valviRel.Shared.MedicalRecord
{
    public interface IPatientIdentityData
    {
        NameData PatientName { get; }
        PatientIdentity PatientIdentity { get; }
    }
}
