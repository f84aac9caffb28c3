/*
 * Outbound payload telling the web side which route to navigate to.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class PageNavigationRequestResponse(PageNavigationRoute newRoute)
{
    public PageNavigationRoute NewRoute { get; set; } = newRoute;
}
