/*
 * Keeps live mutation and query subscriptions in two levels of maps, first by message type and
 * then by request id, and forwards each message they emit onto one shared outbound subject.
 * CreateAndCacheSubscription stores a CacheItem whose subscription sits in a Lazy, then reads the
 * item back and evaluates it. When a type's map is already at its configured limit, an error goes
 * out on the subject and nothing is stored. Items are removed and completed through
 * _RemoveAndCompleteSubscriptionSafe, which is called from the BindOnDispose callback and from
 * DisposeSubscriptionsForWorkspace; Dispose completes all items.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using Valvirel.Library.Extensions;
using valviRel.Shared.Classes;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Inbound;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;
using Serilog;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.RequestCaches
{
    public class MutationAndQueryRequestsCache : ISubscriptionCache
    {
        private readonly DisposeSafeSubject<NativeToWebMessage> _subject;
        private readonly ISchedulerProvider _schedulerProvider;

        private readonly ConcurrentDictionary<WebToNativeMessageType, ConcurrentDictionary<Guid, CacheItem>>
            _lazyRequestsCache =
                new ConcurrentDictionary<WebToNativeMessageType, ConcurrentDictionary<Guid, CacheItem>>();

        /// <summary>
        /// Volatile, so a CreateAndCacheSubscription on another thread sees the flag set by Dispose
        /// and completes the item it just stored.
        /// </summary>
        private volatile bool _isDisposed;

        public MutationAndQueryRequestsCache(DisposeSafeSubject<NativeToWebMessage> subject,
            ISchedulerProvider schedulerProvider)
        {
            _subject = subject;
            _schedulerProvider = schedulerProvider;
        }

        public void Dispose()
        {
            _isDisposed = true;
            // Each item is completed before the maps are cleared, because clearing alone would
            // drop the references without disposing anything.
            _lazyRequestsCache.ForEach(x => x.Value.ForEach(c => { c.Value.CompleteSubscriptionSafe(); }));
            _lazyRequestsCache.Clear();
        }

        public void CreateAndCacheSubscription(IObservable<NativeToWebMessage> observableMessages, Guid requestId,
            WebToNativeMessageType type, int? workspaceId)
        {
            // The add path creates the inner map for a first-seen type; the update path adds to
            // the existing map under the count limit.
            _lazyRequestsCache.AddOrUpdate(
                type,
                _ =>
                    _AddNewItem(requestId,
                        _CreateCacheItem(observableMessages, requestId, workspaceId, type)),
                (messageType, existingItem) =>
                {
                    _UpdateForMessageType(observableMessages, requestId, messageType, workspaceId, existingItem);

                    return existingItem;
                }).TryGetValue(requestId, out var itemToRespondTo);

            itemToRespondTo?.LazySub.Evaluate();

            // If Dispose ran during this call, its sweep may have missed this item, so it is
            // completed here instead.
            if (_isDisposed)
            {
                itemToRespondTo?.CompleteSubscriptionSafe();
            }
        }

        public void DisposeSubscriptionsForWorkspace(OrganisationIdentity workspace)
        {
            _lazyRequestsCache.ForEach(typeMapPair =>
            {
                typeMapPair.Value.ForEach(requestItemPair =>
                {
                    // Items stored with no workspace id are never removed by this method.
                    if (requestItemPair.Value.WorkspaceId.HasValue &&
                        requestItemPair.Value.WorkspaceId == workspace.ValviRelId)
                    {
                        _RemoveAndCompleteSubscriptionSafe(typeMapPair.Key, requestItemPair.Key,
                            nameof(DisposeSubscriptionsForWorkspace));
                    }
                });
            });
        }

        /// <summary>
        /// The first request for a type is stored here without any check against the allowed count.
        /// </summary>
        private static ConcurrentDictionary<Guid, CacheItem> _AddNewItem(Guid requestId, CacheItem newItem)
        {
            var map = new ConcurrentDictionary<Guid, CacheItem>();
            map.TryAdd(requestId, newItem);

            return map;
        }

        private void _RemoveAndCompleteSubscriptionSafe(WebToNativeMessageType messageType, Guid requestId,
            [CallerMemberName] string caller = "")
        {
            // A missing type map only logs; when no caller name is passed, as from the callback in
            // _CreateCacheItem, CallerMemberName supplies the enclosing member.
            var itemMap = _lazyRequestsCache.TryGet(messageType, null);
            if (itemMap == null)
            {
                Log.Warning("Cached map is null. Method caller {methodCaller}", caller);
                return;
            }

            // TryRemove makes removal one-shot: a repeat call for the same id finds nothing and
            // completes nothing.
            itemMap.TryRemove(requestId, out var itemToRemove);
            itemToRemove?.CompleteSubscriptionSafe();
        }

        private void _UpdateForMessageType(IObservable<NativeToWebMessage> observableMessages, Guid requestId,
            WebToNativeMessageType type, int? workspaceId, ConcurrentDictionary<Guid, CacheItem> existingMap)
        {
            // Example: with an allowed count of 3 and three requests of this type cached, a fourth
            // gets TooManyParallelRequests and is not stored.
            var allowedRequestCountForMessageType =
                InboundMessageConfigurations.GetAllowedMessageCountForType(type);
            if (existingMap.Count >= allowedRequestCountForMessageType)
            {
                _SendTooManyRequestsError(requestId, type, workspaceId);
                return;
            }

            var newItem = _CreateCacheItem(observableMessages, requestId, workspaceId,
                type);
            // On a duplicate id the existing item stays and the new one is dropped; its Lazy is
            // never evaluated.
            var addedRequestSuccessfully = existingMap.TryAdd(requestId, newItem);
            if (!addedRequestSuccessfully)
            {
                Log.Warning("The request id already exists in the cached map: {requestId}", requestId);
            }
        }

        private void _SendTooManyRequestsError(Guid newRequestId, WebToNativeMessageType type,
            int? workspaceId)
        {
            Log.Warning("Too many requests for message type {WebToNativeMessageType}", type);

            // The error carries the rejected request's id and workspace id, so the receiver can
            // match it to that request.
            var message = NativeToWebMessage.CreateError(
                type,
                newRequestId,
                workspaceId,
                ErrorType.TooManyParallelRequests);

            _subject.SafeOnNext(message);
        }

        private CacheItem _CreateCacheItem(IObservable<NativeToWebMessage> observableMessages,
            Guid requestId,
            int? workspaceId,
            WebToNativeMessageType type)
        {
            // The pipeline observes messages on the thread pool scheduler and pushes each one to
            // the shared subject. The callback given to BindOnDispose removes and completes this
            // request's entry by type and id.
            var lazyItem = LazyHelper.Create(() =>
                observableMessages
                    .ObserveOn(_schedulerProvider.ThreadPool)
                    .BindOnDispose(() => { _RemoveAndCompleteSubscriptionSafe(type, requestId); })
                    .Subscribe(a => { _subject.SafeOnNext(a); })
            );
            var newItem = new CacheItem(lazyItem, requestId, workspaceId);
            return newItem;
        }
    }
}
