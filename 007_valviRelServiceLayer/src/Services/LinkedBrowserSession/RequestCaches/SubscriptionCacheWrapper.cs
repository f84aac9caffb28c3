/*
 * Pairs two request caches over one outbound subject and scheduler provider: a
 * SubscriptionRequestsCache for message types listed in
 * InboundMessageConfigurations.SubscriptionTypes, and a MutationAndQueryRequestsCache for every
 * other type. Workspace cleanup and disposal go to both caches, and Reset disposes both before
 * creating fresh ones.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches
{
    public class SubscriptionCacheWrapper : ISubscriptionCacheWrapper
    {
        private readonly DisposeSafeSubject<NativeToWebMessage> _subject;
        private readonly ISchedulerProvider _schedulerProvider;

        /// <summary>
        /// Not readonly because Reset replaces both instances; a caller still holding a cache from
        /// GetSubscriptionCache keeps the old, disposed one.
        /// </summary>
        private ISubscriptionCache _subscriptionRequestsCache;
        private ISubscriptionCache _mutationQueryRequestsCache;

        public SubscriptionCacheWrapper(DisposeSafeSubject<NativeToWebMessage> subject,
            ISchedulerProvider schedulerProvider)
        {
            _subject = subject;
            _schedulerProvider = schedulerProvider;

            _Initialise();
        }

        public ISubscriptionCache GetSubscriptionCache(WebToNativeMessageType type)
        {
            return InboundMessageConfigurations.SubscriptionTypes.Contains(type)
                ? _subscriptionRequestsCache
                : _mutationQueryRequestsCache;
        }

        public void DisposeSubscriptionsForWorkspace(OrganisationIdentity workspace)
        {
            _subscriptionRequestsCache.DisposeSubscriptionsForWorkspace(workspace);
            _mutationQueryRequestsCache.DisposeSubscriptionsForWorkspace(workspace);
        }

        public void Reset()
        {
            // The old caches are disposed first so their live subscriptions end before the new
            // caches take over the same subject.
            Dispose();
            _Initialise();
        }

        public void Dispose()
        {
            _subscriptionRequestsCache.Dispose();
            _mutationQueryRequestsCache.Dispose();
        }

        private void _Initialise()
        {
            _subscriptionRequestsCache = new SubscriptionRequestsCache(_subject, _schedulerProvider);
            _mutationQueryRequestsCache = new MutationAndQueryRequestsCache(_subject, _schedulerProvider);
        }
    }
}
