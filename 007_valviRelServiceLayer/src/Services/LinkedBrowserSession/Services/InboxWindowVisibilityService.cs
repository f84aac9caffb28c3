/*
 * Supplies the inbox window visibility value through LatestValueProvider<bool>, seeded with true
 * at construction.
 */
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services

{
    public class InboxWindowVisibilityService : LatestValueProvider<bool>, IInboxWindowVisibilityService
    {
        public InboxWindowVisibilityService() : base(true) { }
    }
}
