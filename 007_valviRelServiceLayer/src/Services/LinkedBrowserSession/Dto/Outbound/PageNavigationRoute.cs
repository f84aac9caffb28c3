/*
 * Outbound page navigation targets: the patient or the Hcp compose page.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public enum PageNavigationRoute
    {
        PatientCompose,
        HcpCompose
    }
}
