/*
 * Explicit values from 0 to 4 keep each number fixed even if the members are reordered.
 */
namespace valviRel.Shared.DTO;

public enum PrincipalSystemType
{
    None = 0,
    Altatec = 1,
    SystmOne = 2,
    Vision = 3,
    Pas = 4
}
