/*
 * Mobile number sources; Unknown is 0, the default.
 */
namespace valviRel.Shared.DTO;

public enum MobileNumberOriginDto
{
    Unknown,
    Pds,
    ProvidedByUserOrMedicalRecord
}
