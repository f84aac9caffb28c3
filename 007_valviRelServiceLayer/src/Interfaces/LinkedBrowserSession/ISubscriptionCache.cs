/*
 * Declares a disposable cache of subscriptions to outbound message streams. Each subscription is
 * registered with a request id, a message type and an optional workspace id, and subscriptions can
 * be removed per workspace.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface ISubscriptionCache : IDisposable
    {
        void CreateAndCacheSubscription(
            IObservable<NativeToWebMessage> observableMessages,
            Guid requestId,
            WebToNativeMessageType type,
            int? workspaceId);

        /// <summary>
        /// Removal takes an OrganisationIdentity, while registration takes a nullable int workspace
        /// id.
        /// </summary>
        void DisposeSubscriptionsForWorkspace(OrganisationIdentity workspace);
    }
}
