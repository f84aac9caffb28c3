/*
 * Builds a new SubscriptionCacheWrapper for the given outbound subject on each call, passing on
 * the scheduler provider received at construction, so every wrapper's caches share that one
 * provider.
 */
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches
{
    public class SubscriptionCacheFactory : ISubscriptionCacheFactory
    {
        private readonly ISchedulerProvider _schedulerProvider;

        public SubscriptionCacheFactory(ISchedulerProvider schedulerProvider)
        {
            _schedulerProvider = schedulerProvider;
        }

        public ISubscriptionCacheWrapper Create(DisposeSafeSubject<NativeToWebMessage> subject)
        {
            return new SubscriptionCacheWrapper(subject, _schedulerProvider);
        }
    }
}
