/*
 * Keeps at most one live subscription per request type and pushes every message it yields into one
 * shared DisposeSafeSubject. A new subscription for a type replaces the old one, and the old
 * requester gets a SubscriptionEnded error. Subscriptions can also be dropped per workspace, or
 * all at once on Dispose. Every dictionary change happens under one lock.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using valviRel.Shared.Classes;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches
{
    public class SubscriptionRequestsCache : ISubscriptionCache, IDisposable
    {
        public SubscriptionRequestsCache(DisposeSafeSubject<NativeToWebMessage> subject, ISchedulerProvider schedulerProvider)
        {
            _subject = subject;
            _schedulerProvider = schedulerProvider;
        }

        /// <summary>
        /// Completion runs over a copy of the dictionary, so the loop stays valid if completing a
        /// subscription removes entries through its dispose callback.
        /// </summary>
        public void Dispose()
        {
            lock (_updateLock)
            {
                new Dictionary<WebToNativeMessageType, CacheItem>(_lazySubscriptions)
                    .ForEach(x => x.Value.CompleteSubscriptionSafe());
                _lazySubscriptions.Clear();
            }
        }
        
        public void CreateAndCacheSubscription(IObservable<NativeToWebMessage> observableMessages, Guid requestId, WebToNativeMessageType type,
            int? workspaceId)
        {
            lock (_updateLock)
            {
                var cacheItem = _CreateCacheItem(observableMessages, type, requestId, workspaceId);
                
                // Suppose request B arrives for a type that request A holds. A is completed first
                // and A's request id is sent a SubscriptionEnded error. A's entry is then removed,
                // so Add does not throw on a duplicate key.
                if (_lazySubscriptions.TryGetValue(type, out var oldItem))
                {
                    _CompleteExistingSubscription(requestId, type, workspaceId, oldItem);
                    _lazySubscriptions.Remove(type);
                }

                _lazySubscriptions.Add(type, cacheItem);
                // The subscription is made only after the Add, so a removal by type triggered from
                // the new stream finds this entry.
                cacheItem.LazySub.Evaluate();
            }
        }

        public void DisposeSubscriptionsForWorkspace(OrganisationIdentity workspace)
        {
            lock (_updateLock)
            {
                new Dictionary<WebToNativeMessageType, CacheItem>(_lazySubscriptions)
                    .ForEach(x =>
                    {
                        // Entries without a workspace id are never removed here. For a workspace
                        // whose ValviRelId is 5, an entry with id 5 is removed and one with null
                        // stays. The nested lock in the remove call works because C# locks are
                        // re-entrant on the same thread.
                        if (x.Value.WorkspaceId.HasValue && x.Value.WorkspaceId == workspace.ValviRelId)
                        {
                            _RemoveAndCompleteSubscriptionSafe(x.Key);
                        }
                    });
            }
        }
        
        private CacheItem _CreateCacheItem(IObservable<NativeToWebMessage> observableMessages, WebToNativeMessageType type, Guid requestId,
            int? workspaceId)
        {
            return new CacheItem(LazyHelper.Create(Func), requestId, workspaceId);

            // Func is only handed to LazyHelper.Create, not called, so nothing subscribes until
            // LazySub is evaluated. After that, messages go through the thread pool scheduler into
            // the shared subject, and the bound dispose action removes this type's entry.
            IDisposable Func() => observableMessages
                .ObserveOn(_schedulerProvider.ThreadPool)
                .BindOnDispose(() => _RemoveAndCompleteSubscriptionSafe(type))
                .Subscribe(a => _subject.SafeOnNext(a));
        }
        
        private void _RemoveAndCompleteSubscriptionSafe(WebToNativeMessageType type)
        {
            lock (_updateLock)
            {
                if (_lazySubscriptions.TryGetValue(type, out var removedItem))
                {
                    _lazySubscriptions.Remove(type);
                    removedItem.CompleteSubscriptionSafe();
                }
            }
        }

        private void _CompleteExistingSubscription(Guid newRequestId, WebToNativeMessageType type, int? workspaceId, CacheItem existingItem)
        {
            existingItem.CompleteSubscriptionSafe();
            _SendSubscriptionEndedEvent(newRequestId, existingItem.RequestId, type, workspaceId);
        }

        private void _SendSubscriptionEndedEvent(Guid newRequestId, Guid existingRequestId, WebToNativeMessageType type, int? workspaceId)
        {
            Log.Information("Cached message subscription for {ReplacedRequestId} is being replaced by {RequestId}, {Type}", existingRequestId, newRequestId, type);
            // The error carries the replaced request's id, but its workspace id is the one passed
            // to this method.
            var nativeMessageError = NativeToWebMessage.CreateError(type: type, requestId: existingRequestId, workspaceId: workspaceId,
                errorType: ErrorType.SubscriptionEnded);
            _subject.SafeOnNext(nativeMessageError);
        }
        
        private readonly DisposeSafeSubject<NativeToWebMessage> _subject;
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly Dictionary<WebToNativeMessageType, CacheItem> _lazySubscriptions =
            new Dictionary<WebToNativeMessageType, CacheItem>();
        
        private readonly object _updateLock = new object();
    }
}
