/*
 * Outbound principal system kinds, with Unknown as the default value.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum PrincipalSystemType
    {
        Unknown,
        Altatec,
        SystmOne,
        Vision,
        Server
    }
}
