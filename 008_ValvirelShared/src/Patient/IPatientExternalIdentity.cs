/*
 * Exposes a patient's external ids as an immutable array of PatientExternalId.
 */
using valviRel.Shared.Classes;
using System.Collections.Immutable;

namespace valviRel.Shared.Patient
{
    public interface IPatientExternalIdentity
    {
        ImmutableArray<PatientExternalId> ExternalIds { get; }
    }
}
