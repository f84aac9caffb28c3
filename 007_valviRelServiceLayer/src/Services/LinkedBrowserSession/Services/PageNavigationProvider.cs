/*
 * Supplies the current page navigation route through LatestValueProvider<PageNavigationRoute>,
 * seeded with PatientCompose at construction; the base class carries all behaviour.
 */
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    public class PageNavigationProvider : LatestValueProvider<PageNavigationRoute>, IPageNavigationProvider
    {
        public PageNavigationProvider() : base(PageNavigationRoute.PatientCompose) { }
    }
}
