/*
 * Inbound payload carrying the URI of a clicked support link.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound
{
    public class MutateSupportLinkClick
    {
        public string Uri { get; set; }
    }
}
