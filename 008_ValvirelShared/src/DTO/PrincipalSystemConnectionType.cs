/*
 * Connection kinds, numbered implicitly; SystmOne is 3 here but 2 in PrincipalSystemType, so map
 * by name.
 */
namespace valviRel.Shared.DTO;

public enum PrincipalSystemConnectionType
{
    None,
    AltatecPartnerApi,
    AltatecGPSoC,
    SystmOne,
    Vision
}
