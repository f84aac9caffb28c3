/*
 * Record sections with no None member, so an unset value equals Problems, which is 0.
 */
namespace valviRel.Shared.DTO;

public enum PatientRecordSection
{
    Problems,
    Allergies,
    Investigations,
    Immunisations,
    Medications,
    LatestConsultations
}
