/*
 * Holds one request's lazily built subscription with its request id and optional workspace id, and
 * ends it by handing any disposable to IfCreatedDo inside PerformSafe.ActionNoLog, skipping a null
 * one.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches
{
    public class CacheItem
    {
        public CacheItem(Lazy<IDisposable> lazySub, Guid requestId, int? workspaceId)
        {
            LazySub = lazySub;
            RequestId = requestId;
            WorkspaceId = workspaceId;
        }

        public Lazy<IDisposable> LazySub { get; }
        public Guid RequestId { get; }
        public int? WorkspaceId { get; }

        public void CompleteSubscriptionSafe()
        {
            LazySub.IfCreatedDo(d => { PerformSafe.ActionNoLog(() => { d?.Dispose(); }); });
        }
    }
}
