/*
 * Outbound patient search modes, with None first and therefore the default.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum SupportedPatientSearchType
    {
        None,
        QueryString,
        Structured,
        Pds
    }
}
