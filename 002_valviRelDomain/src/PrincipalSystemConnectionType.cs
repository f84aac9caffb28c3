/*
 * Ways of connecting to a principal system, where None, being 0, is the default.
 */
namespace valviRel.Domain
{
    public enum PrincipalSystemConnectionType
    {None, AltatecPartnerApi, AltatecGPSoC, SystmOne, Vision, Server}
}
