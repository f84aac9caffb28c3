/*
 * Name uses; None is 0, so an unset use differs from Usual.
 */
namespace valviRel.Shared.DTO;

public enum PatientNameUse
{
    None,
    Usual,
    Official,
    Temp,
    Nickname,
    Anonymous,
    Old,
    Maiden
}
