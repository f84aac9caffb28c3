/*
 * Declares a disposable wrapper that hands out one subscription cache per inbound message type,
 * disposes subscriptions for a workspace, and can be reset.
 */
using System;
using valviRel.Shared.Classes;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface ISubscriptionCacheWrapper : IDisposable
    {
        ISubscriptionCache GetSubscriptionCache(WebToNativeMessageType type);

        void DisposeSubscriptionsForWorkspace(OrganisationIdentity workspace);

        void Reset();
    }
}
