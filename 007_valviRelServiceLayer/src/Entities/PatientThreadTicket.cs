using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;
using valviRel.Shared;
using Serilog;

namespace valviRel.ServiceLayer.Entities
{
    public class PatientThreadTicket : ITicketSummary
    {
        /// <summary>
        /// Every instance is immutable, so each "With" method builds a new ticket rather than
        /// changing this one.
        /// </summary>
        private PatientThreadTicket(
            TicketIdentity identity,
            TicketAssignee assignee,
            bool? isTicketDone,
            bool? isTicketUrgent,
            DateTimeOffset? lastUpdated,
            string latestToken,
            ImmutableArray<PatientThreadItem> items,
            ImmutableArray<NoteSegment> draftSegments,
            bool isTicketFullyLoaded)
        {
            Identity = identity;
            Assignee = assignee;
            IsTicketDone = isTicketDone;
            IsTicketUrgent = isTicketUrgent;
            LastUpdated = lastUpdated;
            // This is the local wall-clock time the instance was built, not a server time.
            // WithPushedItem uses it to log how long a matching push took to arrive.
            LocalLastUpdated = DateTimeOffset.Now;
            LatestToken = latestToken;
            Items = items;
            DraftSegments = draftSegments;
            IsTicketFullyLoaded = isTicketFullyLoaded;

            // Both lookups are built on first use and then reused. This is only correct because
            // Items never changes after construction.
            _lazyNotes = LazyHelper.Create(() => Items.OfType<IPatientThreadActionableNote>().ToImmutableArray(), true);
            // The map is keyed on UniqueId, so the TryGet*ByServerId methods and GetNoteByUniqueId
            // depend on the ids being distinct. Every factory except FromSinglePush and
            // CreateEmpty passes items through _DistinctAndOrder or an upsert.
            _lazyMapItems = LazyHelper.Create(() => items.ToImmutableDictionaryOnKey(x => x.UniqueId), true);
        }

        private readonly Lazy<ImmutableArray<IPatientThreadActionableNote>> _lazyNotes;
        private readonly Lazy<ImmutableDictionary<string, PatientThreadItem>> _lazyMapItems;

        private ImmutableArray<IPatientThreadActionableNote> _notes => _lazyNotes.Value;

        /// <summary>
        /// Builds a ticket from a page of server items. The items are de-duplicated on UniqueId and
        /// sorted on DisplayOrderDate, and the draft starts empty.
        /// </summary>
        public static PatientThreadTicket CreateDistinctAndOrdered(
            TicketIdentity identity,
            TicketAssignee assignee,
            bool? isTicketDone,
            bool? isTicketUrgent,
            DateTimeOffset? lastUpdated,
            string latestToken,
            ImmutableArray<PatientThreadTicketItem> items,
            bool isTicketFullyLoaded)
        {
            return new PatientThreadTicket(
                identity,
                assignee,
                isTicketDone,
                isTicketUrgent,
                lastUpdated,
                latestToken,
                _DistinctAndOrder(items.Select(x => x.Item)),
                ImmutableArray<NoteSegment>.Empty,
                isTicketFullyLoaded);
        }        
        
        /// <summary>
        /// A ticket built from one pushed item is never marked fully loaded, because earlier items
        /// may still be missing. TicketMatchingActions offers nothing until a full load replaces
        /// it.
        /// </summary>
        public static PatientThreadTicket FromSinglePush(PatientThreadTicketItem item)
        {
            return new PatientThreadTicket(
                item.Identity,
                item.Assignee,
                item.IsTicketDone,
                item.IsTicketUrgent,
                item.LastUpdated,
                item.LatestToken,
                ImmutableArray.Create(item.Item),
                ImmutableArray<NoteSegment>.Empty,
                false);
        }
        
        /// <summary>
        /// An empty ticket counts as fully loaded and not done, with null urgency and no assignee.
        /// With no items, the Done and Patient summaries return null for it.
        /// </summary>
        public static PatientThreadTicket CreateEmpty(TicketIdentity identity)
        {
            return new PatientThreadTicket(
                identity,
                null,
                false,
                null,
                null,
                null,
                ImmutableArray<PatientThreadItem>.Empty,
                ImmutableArray<NoteSegment>.Empty,
                true);
        }

        public TicketIdentity Identity { get; }
        public TicketAssignee Assignee { get; }
        public bool? IsTicketDone { get; }
        public bool? IsTicketUrgent { get; }
        public DateTimeOffset? LastUpdated { get; }
        private DateTimeOffset LocalLastUpdated { get;  }
        public string LatestToken { get; }
        public ImmutableArray<PatientThreadItem> Items { get; }
        public ImmutableArray<NoteSegment> DraftSegments { get; }
        public bool IsTicketFullyLoaded { get; }        
        public ImmutableArray<IPatientThreadActionableNote> Notes => _notes;

        /// <summary>
        /// Appends new items and generates a new model.
        /// Unique by ID and order by CreatedAt on PatientThreadItem.
        /// Only used to update tickets on the NON-hub version of APP.
        /// </summary>
        public PatientThreadTicket WithPushedItems(
            TicketAssignee assignee,
            bool? isTicketDone,
            bool? isTicketUrgent,
            DateTimeOffset? lastUpdated,
            string latestToken,
            ImmutableArray<PatientThreadItem> serverItems,
            bool isTicketFullyLoaded)
        {
            // Server items go first in the concatenation. The result is then de-duplicated on
            // UniqueId and sorted on DisplayOrderDate. The draft is kept from the current
            // instance.
            return new PatientThreadTicket(
                Identity,
                assignee,
                isTicketDone,
                isTicketUrgent,
                lastUpdated,
                latestToken,
                _DistinctAndOrder(serverItems.Concat(Items)),
                DraftSegments,
                isTicketFullyLoaded
            );
        }

        /// <summary>
        /// Upsert a new item and generates a new model.
        /// Ordered by CreatedAt on PatientThreadItem.
        /// Only used to update aggregates on the hub version of APP.
        /// </summary>
        public PatientThreadTicket WithPushedItem(
            PatientThreadTicketItem ticketItem,
            bool replaceExistingItem = true)
        {
            var item = ticketItem.Item;

            // This only logs. It fires when a done push repeats the state already held, which
            // helps measure the delay between a mark-done API response and its push notification.
            if (ticketItem.IsTicketDone == true && IsTicketDone == true
                                                && LastUpdated == ticketItem.LastUpdated
                                                && item.Type == PatientThreadContentType.TicketEvent)
            {
                var delay = DateTimeOffset.Now - LocalLastUpdated;
                Log.Information("Push notification/API mark done response diff {delay}ms for {ticket}", delay.TotalMilliseconds, ticketItem.Identity.GetLogDisplay());
            }

            var indexedItems = Items.SelectWithIndexes();
            var indexedItem = indexedItems.FirstOrDefault(x => x.Item.UniqueId == item.UniqueId);
            // If the item already exists and replacement is off, the same instance is returned, so
            // callers can detect "no change" by reference.
            if (indexedItem != null && !replaceExistingItem) return this;

            // A replaced item keeps its old index and is not re-sorted, even if its CreatedAt
            // moved. A new item is appended and the whole list is re-sorted on CreatedAt, not on
            // DisplayOrderDate as _DistinctAndOrder uses.
            var newItems =
            (
                indexedItem != null
                    ? (Items.SetItem(indexedItem.Index, item))
                    : Items.ConcatItems(item).OrderBySafe(x => x.CreatedAt).ToImmutableArray()
            );

            // Null fields on the push mean "unchanged", so this method cannot clear the assignee,
            // done or urgent state back to null.
            return new PatientThreadTicket(
                Identity,
                ticketItem.Assignee ?? Assignee,
                ticketItem.IsTicketDone ?? IsTicketDone,
                ticketItem.IsTicketUrgent ?? IsTicketUrgent,
                ticketItem.LastUpdated ?? LastUpdated,
                ticketItem.LatestToken ?? LatestToken,
                newItems,
                DraftSegments,
                IsTicketFullyLoaded
                );
        }

        /// <summary>
        /// Update draft and generate a new model.
        /// </summary>
        public PatientThreadTicket WithDraft(
            ImmutableArray<NoteSegment> draftSegments)
        {
            return new PatientThreadTicket(
                Identity,
                Assignee,
                IsTicketDone,
                IsTicketUrgent,
                LastUpdated,
                LatestToken,
                Items,
                draftSegments,
                IsTicketFullyLoaded);
        }

        /// <summary>
        /// Only a fully loaded ticket needs marking stale. A ticket that is already partial is
        /// returned as is, keeping the same instance.
        /// </summary>
        public PatientThreadTicket MarkStale()
        {
            if (!IsTicketFullyLoaded)
            {
                return this;
            }
            
            return new PatientThreadTicket(
                Identity,
                Assignee,
                IsTicketDone,
                IsTicketUrgent,
                LastUpdated,
                LatestToken,
                Items,
                DraftSegments,
                false);
        }

        /// <summary>
        /// The key is built by combining the content type with the server id. An SMS and an email
        /// sharing a server id therefore never collide. A null or empty id returns null before any
        /// lookup.
        /// </summary>
        public PatientThreadSMS TryGetSmsByServerId(string smsServerId)
        {
            if (smsServerId.IsNullOrEmpty()) return null;
            return _lazyMapItems.Value.TryGet(PatientThreadItem.GetUniqueId(PatientThreadContentType.SMS, smsServerId),
                null) as PatientThreadSMS;
        }

        public PatientThreadEmail TryGetPatientEmailByServerId(string emailServerId)
        {
            if (emailServerId.IsNullOrEmpty()) return null;
            return _lazyMapItems.Value.TryGet(PatientThreadItem.GetUniqueId(PatientThreadContentType.PatientEmail, emailServerId),
                null) as PatientThreadEmail;
        }

        public PatientThreadNhsAppMessage TryGetNhsAppMessageByServerId(string nhsAppMessage)
        {
            if (nhsAppMessage.IsNullOrEmpty()) return null;
            return _lazyMapItems.Value.TryGet(PatientThreadItem.GetUniqueId(PatientThreadContentType.NhsAppMessage, nhsAppMessage),
                null) as PatientThreadNhsAppMessage;
        }

        /// <summary>
        /// The argument is a full UniqueId, not a server id. Any item type is returned, not only
        /// notes.
        /// </summary>
        public PatientThreadItem GetNoteByUniqueId(string uniqueId)
        {
            return _lazyMapItems.Value.TryGet(uniqueId, null);
        }

        /// <summary>
        /// The cache lives on the instance. A ticket built by any "With" method starts with an
        /// empty cache, so summaries never outlive the data they came from.
        /// </summary>
        private readonly ConcurrentDictionary<PatientThreadFolderIdentity, TicketSummaryItem> _summaryCache = new ConcurrentDictionary<PatientThreadFolderIdentity, TicketSummaryItem>();

        /// <summary>
        /// The cache key is the folder alone. The patient and currentUser passed by the first
        /// caller for that folder are baked into the cached summary, and later callers with
        /// different values get that same result.
        /// </summary>
        public TicketSummaryItem GetCachedSummary(PatientThreadFolderIdentity folder, PatientThreadPatient patient, PatientThreadUser currentUser)
        {
            return _summaryCache.GetOrAdd(folder, f => _MapSummary(f, patient, currentUser));
        }
        
        /// <summary>
        /// Returns null when the ticket should not appear in the folder. It throws for a view type
        /// with no case below.
        /// </summary>
        private TicketSummaryItem _MapSummary(PatientThreadFolderIdentity folder, PatientThreadPatient patient, PatientThreadUser currentUser)
        {
            var folderEntityId = folder.EntityId;

            // ReSharper disable once InconsistentNaming
            bool IsCurrentUserIsManuallyNoteTagged(PatientThreadItem pti) => (pti as PatientThreadNote)?.CurrentUserIsMentioned() == true;

            bool IsUserWithIdManuallyNoteTagged(PatientThreadItem pti, string userId) => (pti as PatientThreadNote)?.UserWithIdIsMentioned(userId) == true;
            
            // Each open-folder case supplies three things: a visibility test, an optional chooser
            // for the display item, and an unread counter.
            switch (folder.ViewType)
            {
                // note we `CanShowSummary` rules out THE case of a completely empty ticket
                case FolderViewType.UserOpen:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserId(folderEntityId), 
                        null,
                        nts => nts.Count(x => x.IsUnreadByCurrentUser()));
                
                // Visibility is always true here. Instead, the ticket drops out when no note
                // mentioning the current user exists, because the display item chooser then finds
                // nothing.
                case FolderViewType.UserMentions:
                    return _MapGenericOpenFolderSummaryItem(
                        () => true,
                        IsCurrentUserIsManuallyNoteTagged,
                        nts => nts.Count(x => x.IsUnreadByCurrentUser()));
                
                // The unread count is only given when the folder belongs to the current user. A
                // different user's aggregate inbox shows 0, since IsUnreadByCurrentUser says
                // nothing about that user.
                case FolderViewType.UserAggregateInbox:   
                    return _MapGenericOpenFolderSummaryItem(
                        () => true,
                        x => _IsAssignedToUserId(folderEntityId) || IsUserWithIdManuallyNoteTagged(x, folderEntityId),
                        nts => folderEntityId == currentUser?.Id ? nts.Count(x => x.IsUnreadByCurrentUser()) : 0);
                
                case FolderViewType.UserGroupInbox:
                case FolderViewType.PracticeGroupTeams:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserGroupId(folderEntityId),
                        null, 
                        nts => nts.Count(x => x.IsUnreadForUserGroup(folderEntityId)));
                
                // The ticket shows if its assigned group is one of the folder's child group ids.
                // The group must also pass CanBeUserGroupFolder.
                case FolderViewType.MyTeams:
                case FolderViewType.OtherTeams:
                {
                    var userGroup = Assignee?.UserGroup;
                    return _MapGenericOpenFolderSummaryItem(
                        () => userGroup != null && userGroup.CanBeUserGroupFolder() && folder.ChildEntityIds.Any(x => x == userGroup.Id),
                        null,
                        nts => nts.Count(x => folder.ChildEntityIds.Any(userGroupId => x.IsUnreadForUserGroup(userGroupId)))); // user group folders only have access to their own user groups entity ids as a child 
                }
                
                case FolderViewType.PracticeInbox:
                    return _MapGenericOpenFolderSummaryItem(
                        () => true, 
                        null,
                        _ => 0);
                
                // The ticket must hold at least one SMS, email or NHS App message sent by the
                // folder's user. After that, the display item is chosen by the same rule as the
                // shared Sent folder.
                case FolderViewType.UserSent:

                    if (!_AnySmsSentByUserId(folderEntityId, _ => true) 
                        && !_AnyEmailSentByUserId(folderEntityId, _ => true)
                        && !_AnyNhsAppMessageSentByUserId(folderEntityId, x => true))
                    {
                        return null;
                    }
                
                    goto case FolderViewType.Sent;

                case FolderViewType.Sent:
                    return _MapSentAndSpecialSenderSummaryItem(false);

                // The same gate as UserSent, applied to scheduled messages only.
                case FolderViewType.UserScheduled:

                    if (!_AnySmsScheduledByUserId(folderEntityId)
                        && !_AnyEmailScheduledByUserId(folderEntityId)
                        && !_AnyNhsAppMessageScheduledByUserId(folderEntityId))
                    {
                        return null;
                    }
                
                    goto case FolderViewType.Scheduled;
                    
                case FolderViewType.Scheduled:
                    return _MapSentAndSpecialSenderSummaryItem(true);
                
                // Only a failed-delivery or fallback-failed link can be the display item. Its own
                // CreatedAt replaces LastUpdated as the display date.
                case FolderViewType.Failed:
                    return _MapGenericOpenFolderSummaryItem(
                        () => true,
                        note => (note as PatientThreadMessageNoteLink)?.LinkType is PatientThreadMessageNoteLink.MessageLinkType.FailedDeliveryReceipt or PatientThreadMessageNoteLink.MessageLinkType.FallbackFailed,
                        _ => 0,
                        n => n.CreatedAt); // just show the failed message's last date
                
                case FolderViewType.PatientSingleResponse:
                    return _MapGenericOpenFolderSummaryItem(
                        () => Notes.OfType<PatientThreadFlorey>().Any(x => x.IsPatientSingleResponse),
                        null,
                        _ => 0);

                // The user must be the current assignee, a past assignee in a ticket event, the
                // creator, or mentioned in a note. If none holds, the ticket is hidden before the
                // shared Done checks run.
                case FolderViewType.UserDone:

                    if (!_IsAssignedToUserId(folderEntityId)
                        && !_HasEverBeenAssignedToUserId(folderEntityId)
                        && !_IsCreatedByUserId(folderEntityId)
                        && !_UserHasBeenTagged(folderEntityId))
                    {
                        return null;
                    }
                
                    goto case FolderViewType.Done;
                
                case FolderViewType.Done:
                    
                    // Single outbound messages and single done video consults never appear in
                    // Done, even when done. The first item is the display item here, not the
                    // latest.
                    if (IsTicketDone != true
                        || !Items.Any()
                        || _IsSingleUserToPatientMessageTicket()
                        || _IsSingleDoneVideoConsultTicket()
                       )
                    {
                        return null;
                    }
                    
                    return _CreateTicketSummary(0, Items[0], null, patient);

                case FolderViewType.ToAssign:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserGroupId(folderEntityId),
                        null,
                        nts => nts.Count(x => x.IsUnreadForUserGroup(folderEntityId)));

                // The three triage folders differ only in the RequestType prefix they match, and
                // their unread count is always 0.
                case FolderViewType.ToAssignTriageAdmin:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserGroupId(folderEntityId) && _HasNoteWithPreFix("Admin"),
                        null,
                        _ => 0);

                case FolderViewType.ToAssignTriageMedical:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserGroupId(folderEntityId) && _HasNoteWithPreFix("Medical"),
                        null,
                        _ => 0);

                case FolderViewType.ToAssignTriageSelfReferral:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserGroupId(folderEntityId) && _HasNoteWithPreFix("Self Referral"),
                        null,
                        _ => 0);

                case FolderViewType.PatientAppointmentRequest:
                    return _MapGenericOpenFolderSummaryItem(
                        () => _IsAssignedToUserGroupId(folderEntityId) && Notes.OfType<PatientThreadPatientInitiated>().Any(x => x.Message.ContentRequestType == PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Appointment),
                        null,
                        _ => 0);

                // Unlike the open folders, this skips the single-outbound-message rule, so those
                // tickets still appear in the patient view.
                case FolderViewType.Patient:
                    // a ticket with just a ticket event should still show in the patient view ticket list
                    var displayItem = Items.LastOrDefault(x => x.Type != PatientThreadContentType.TicketEvent) // try first to get a non-ticket-event item
                                      ?? Items.LastOrDefault(); // but fallback to just last item if above fails
                    
                    if (displayItem == null) return null;
                    
                    // A done ticket shows no unread count at all (null), which is not the same as
                    // zero.
                    int? unreadCount = IsTicketDone == true
                        ? null
                        : _notes.Count(x => x.IsUnreadByCurrentUser()).AsNullable();
                    return _CreateTicketSummary(unreadCount, displayItem, null, patient);           
                
                case FolderViewType.PatientTriage:
                    return _MapGenericOpenFolderSummaryItem(
                        () => Notes.OfType<PatientThreadPatientInitiated>().Any(x => x.Message.ContentRequestType == PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage),
                        null,
                        _ => 0);

                default:
                    throw new ArgumentOutOfRangeException();
            }
            
            // This is shared by the open folders. Items is sorted oldest first, so iterating in
            // reverse finds the newest match.
            TicketSummaryItem _MapGenericOpenFolderSummaryItem(
                Func<bool> fnCanShowSummary, 
                Func<PatientThreadItem, bool> fnOverrideGetDisplayItem, 
                Func<IEnumerable<IPatientThreadActionableNote>, int> fnGetUnreadCount,
                Func<PatientThreadItem, DateTimeOffset?> fnGetOverrideDisplayDate = null)
            {
                // Don't want to test special senders changes to the multiuser module
                if (IsTicketDone == false && _IsSingleUserToPatientMessageTicket()) return null;           
                // The single-message check runs before the folder's own rule. It only applies
                // while IsTicketDone is false, but that ticket shape requires IsTicketDone to be
                // null, so it never matches here.
                if (!fnCanShowSummary()) return null;

                var displayItem =
                    fnOverrideGetDisplayItem == null
                        ? (this.Items.ReverseIterate().FirstOrDefault(x => x.Type != PatientThreadContentType.TicketEvent) // only show ticket event if that is the only thing in the ticket
                           ?? Items.LastOrDefault()) // if no non-ticket event exists
                        : this.Items.ReverseIterate().FirstOrDefault(fnOverrideGetDisplayItem);

                // A null display item hides the ticket. This happens when an override chooser
                // matches no item, or when the ticket is empty.
                if (displayItem == null) return null;

                var unreadCount = fnGetUnreadCount?.Invoke(_notes);
                return _CreateTicketSummary(unreadCount, displayItem, fnGetOverrideDisplayDate?.Invoke(displayItem), patient);
            }

            // Shows item1 only when its date comes first among the others given (scheduled) or
            // last (sent). If it doesn't, the caller moves on to the next candidate. For example,
            // for sent with SMS at 10:00 and email at 11:00, the SMS loses and the email is tried
            // next.
            TicketSummaryItem _CompareAndCreateSummaryItem(PatientThreadItem item1, PatientThreadItem item2, PatientThreadItem item3, bool isScheduled, PatientThreadPatient patient)
            {
                // A null item is left out of the comparison, so it neither wins nor blocks.
                Func<PatientThreadItem, PatientThreadItem, PatientThreadItem, bool> dateIsFirstOrLastFn = FuncCreator<PatientThreadItem, PatientThreadItem, PatientThreadItem>.Build<bool>((PatientThreadItem a, PatientThreadItem b, PatientThreadItem c) =>
                {
                    // Work out if the date for the item to display is first or last. The folder will need to change this logic to reflect how it wants the dates to work
                    if (isScheduled)
                    {
                        return (b == null || a.DisplayOrderDate <= b.DisplayOrderDate) && (c == null || a.DisplayOrderDate <= c.DisplayOrderDate);
                    }

                    return (b == null || a.DisplayOrderDate >= b.DisplayOrderDate) && (c == null || a.DisplayOrderDate >= c.DisplayOrderDate);
                    
                });

                if (item1 == null) return null;                

                if (item2 != null || item3 != null)
                {
                    if (!dateIsFirstOrLastFn(item1, item2, item3))
                    {
                        return null;
                    }

                    return this._CreateTicketSummary(0, item1, item1.DisplayOrderDate, patient);
                }

                return this._CreateTicketSummary(0, item1, item1.DisplayOrderDate, patient);

            }

            // Scheduled folders take the earliest scheduled message of each kind, and sent folders
            // take the latest sent one. The chain then tries SMS, then email, then NHS App message
            // as the candidate to display.
            TicketSummaryItem _MapSentAndSpecialSenderSummaryItem(bool isScheduled)
            {                   
                var firstLast = isScheduled? FirstLast.First : FirstLast.Last;
                // The Type filter is applied on top of OfType, so only items whose declared type
                // matches are counted.
                var smsWithScheduled = this.Items.OfType<PatientThreadSMS>().Where(x => x.Type == PatientThreadContentType.SMS).Where(x => x.Message.IsScheduled() == isScheduled).FirstOrLastDefault(firstLast);
                var emailWithScheduled = Items.OfType<PatientThreadEmail>().Where(x => x.Type == PatientThreadContentType.PatientEmail).Where(x => x.Message.IsScheduled() == isScheduled).FirstOrLastDefault(firstLast);
                var nhsAppMessageWithScheduled = Items.OfType<PatientThreadNhsAppMessage>().Where(x => x.Type == PatientThreadContentType.NhsAppMessage).Where(x => x.Message.IsScheduled() == isScheduled).FirstOrLastDefault(firstLast);

                return _CompareAndCreateSummaryItem(smsWithScheduled, emailWithScheduled , nhsAppMessageWithScheduled, isScheduled, patient)
                        ?? _CompareAndCreateSummaryItem(emailWithScheduled, null, nhsAppMessageWithScheduled, isScheduled, patient)
                        ?? _CompareAndCreateSummaryItem(nhsAppMessageWithScheduled, null, null, isScheduled, patient);
            }

            // Only triage requests are checked. The match is a case-sensitive StartsWith on
            // RequestType, and a null RequestType never matches.
            bool _HasNoteWithPreFix(string prefix)
            {
                return Notes.OfType<PatientThreadPatientInitiated>().Any(x => x.Message.ContentRequestType == PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage
                                                                              && x.Message.RequestType != null && x.Message.RequestType.StartsWith(prefix));
            }
        }

        /// <summary>
        /// In the mentions folder this returns the newest note mentioning the current user.
        /// Anywhere else it returns the newest actionable note of any kind, or null if there are
        /// none.
        /// </summary>
        public IPatientThreadActionableNote GetNoteForPreTags(PatientThreadFolder folder)
        {
            var notes = _notes.ReverseIterate();
            if (folder.ViewType == FolderViewType.UserMentions)
            {
                return notes.OfType<PatientThreadNote>().FirstOrDefault(x => x.CurrentUserIsMentioned());
            }

            return notes.FirstOrDefault();
        }

        public bool IsDoneWithDefault()
        {
            return IsTicketDone.GetValueOrDefault();
        }

        public bool IsUrgentWithDefault()
        {
            return IsTicketUrgent.GetValueOrDefault();
        }
        
        public bool ShowInOpenSectionInPatientView()
        {
            return _IsSingleUserToPatientMessageTicket() == false && IsTicketDone == false;
        }

        /// <summary>
        /// A single outbound message gets a default, empty set of actions.
        /// </summary>
        public PatientThreadTicketActions ActionsForThreadView
        {
            get
            {
                var isTicketDone = IsDoneWithDefault();
                var isTicketUrgent = IsUrgentWithDefault();

                // correct for the single user team module message, initiated manually on the patient page. Not quite managed and filtered, but in line with how it will be after
                return _IsSingleUserToPatientMessageTicket() ? new PatientThreadTicketActions() : new PatientThreadTicketActions
                {
                    CanMarkDone = !isTicketDone && !_notes.Any(x => x.IsUnreadByCurrentUser()),
                    CanReOpen = isTicketDone,
                    CanMarkUrgent = !isTicketUrgent && IsTicketDone.HasValue,
                    CanMarkNonUrgent = isTicketUrgent && IsTicketDone.HasValue
                };
            }
        }

        /// <summary>
        /// A single outbound message stays open for modification even though its done state is
        /// null.
        /// </summary>
        public bool ConsiderOpenForModifications()
        {
            return !IsTicketDone.GetValueOrDefault() || _IsSingleUserToPatientMessageTicket();
        }

        /// <summary>
        /// Determines the options to show in the ticket menu for done and back to inbox which⁠ has special-sender rules
        /// used to determine the ticket action menu options
        /// </summary>
        public (bool markAsDone, bool markAsOpen) GetChangeDoneOptions()
        {
            // special-senders
            if (_IsSingleUserToPatientMessageTicket()) return (false, false);
            
            // A null done state counts as open, so marking done is offered.
            var markAsDone = !IsTicketDone.GetValueOrDefault();
            return (markAsDone, !markAsDone);
        }

        /// <summary>
        /// Determines the options to show in the ticket menu urgent & not urgent which⁠ has special-sender rules
        /// used to determine the ticket action menu options
        /// </summary>

        public (bool urgent, bool notUrgent) GetChangeUrgentOptions()
        {
            // special-senders
            if (_IsSingleUserToPatientMessageTicket() || _IsSingleDoneVideoConsultTicket()) return (false, false);
            var isUrgent = IsTicketUrgent.GetValueOrDefault();
            return (!isUrgent, isUrgent);
        }
        
        /// <summary>
        /// Used to determine the ticket action menu options 
        /// </summary>
        public (bool addPatient, bool changePatient) TicketMatchingActions(PatientIdentity patient)
        {
            // Every exit returns the same (false, false), so the order of checks only affects
            // cost. Only a fully loaded, open triage ticket with a patient gets an option.
            if (patient == null) return (false, false);
            // special-senders
            if (_IsSingleUserToPatientMessageTicket() || _IsSingleDoneVideoConsultTicket()) return (false, false);
            if (IsDoneWithDefault()) return (false, false);
            //if the ticket is not fully loaded, any patient PT items may have been missed
            if (IsTicketFullyLoaded == false) return (false, false);
            // The direct cast is valid because the PatientInitiated type is checked first, within
            // the same short-circuit.
            if (!Items.Any(x => x.Type == PatientThreadContentType.PatientInitiated
                                && ((PatientThreadPatientInitiated) x).Message.ContentRequestType == PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage)) return (false, false);

            // Exactly one of the two options is offered. An unmatched patient can be added, and a
            // matched one can be changed.
            var isPatientUnmatched = patient.IsUnmatched();
            return (isPatientUnmatched, !isPatientUnmatched);
        }

        /// <summary>
        /// Determines the options for which tickets can perform an action that is valid for a folder context:
        /// I.e. the addition of reactions and pre-tags
        /// </summary>
        public (bool consultTagged, bool consultNotTagged) TicketActions(PatientThreadFolder folder)
        {

            // startup state of a ticket not fully loaded, we cant tag a ticket in this state.
            var defaultReturn = (consultTagged: false, consultNotTagged: false);

            // Do a special-senders rule
            if (_IsSingleUserToPatientMessageTicket()) return defaultReturn;

            var isTicketDone = IsDoneWithDefault();

            // A folder with a set User means the user is viewing someone else's aggregate or done
            // folder, so no tagging is offered there.
            switch (folder.ViewType)
            {
                case FolderViewType.UserOpen:
                case FolderViewType.UserMentions:
                    return (consultTagged: !isTicketDone && !_notes.Any(x => x.IsUnreadForFolderContext(folder)), consultNotTagged: false);
                case FolderViewType.UserAggregateInbox:
                    return folder.User != null ? defaultReturn : (consultTagged: !isTicketDone && !_notes.Any(x => x.IsUnreadForFolderContext(folder)), consultNotTagged: false);
                case FolderViewType.UserGroupInbox:
                case FolderViewType.PracticeGroupTeams:
                    // Group folders only allow tagging where notifications can be disabled.
                    return folder.CanDisableNotifications() ? (consultTagged: !isTicketDone && !_notes.Any(x => x.IsUnreadForFolderContext(folder)), consultNotTagged: false) : defaultReturn;
                case FolderViewType.MyTeams:
                case FolderViewType.PatientTriage:
                case FolderViewType.PatientSingleResponse:
                case FolderViewType.Failed:
                case FolderViewType.ToAssign:
                case FolderViewType.ToAssignTriageAdmin:
                case FolderViewType.ToAssignTriageMedical:
                case FolderViewType.PatientAppointmentRequest:
                case FolderViewType.ToAssignTriageSelfReferral:
                    return (consultTagged: !isTicketDone && !_notes.Any(x => x.IsUnreadForFolderContext(folder)), consultNotTagged: false);
                case FolderViewType.OtherTeams:
                case FolderViewType.PracticeInbox:
                case FolderViewType.Sent:
                case FolderViewType.UserSent:
                case FolderViewType.Scheduled:
                case FolderViewType.UserScheduled:
                    return defaultReturn;
                case FolderViewType.Done:
                    return (consultTagged: false, consultNotTagged: isTicketDone);
                case FolderViewType.UserDone:
                    return folder.User != null ? defaultReturn : (consultTagged: false, consultNotTagged: isTicketDone);
                case FolderViewType.Patient:
                    // The patient view is the only folder that can offer either option, depending
                    // on the done state.
                    return (consultTagged: !isTicketDone && !_notes.Any(x => x.IsUnreadForFolderContext(folder)), consultNotTagged: isTicketDone);
                case FolderViewType.None:
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Determines the options for which tickets can perform an action if in the trace view context
        /// I.e. the addition of reactions and pre-tags
        /// </summary>
        public (bool reactionsEnabled, bool preTagUrgentNormalEnabled, bool preTagSpecialtiesEnabled) ConversationActions(PatientIdentity patient)
        {
            // This throws if patient is null, because IsUnmatched is called on it directly.
            var isTicketDone = IsDoneWithDefault();
            var reactionsEnabled = !patient.IsUnmatched() && !isTicketDone;
            var preTagUrgentNormalEnabled = !isTicketDone;
            var preTagSpecialtiesEnabled = !isTicketDone;

            return (reactionsEnabled, preTagUrgentNormalEnabled, preTagSpecialtiesEnabled);
        }

        public (bool Matched, PatientInfo Patient)? GetSuggestedMatch()
        {
            // Only the first patient-initiated note is consulted for a suggested patient. Matched
            // is true only when its initial match type is Suggested.
            var suggestedPatientResponse = Notes.OfType<PatientThreadPatientInitiated>().FirstOrDefault()?.Message;
            if (suggestedPatientResponse?.SuggestedPatient == null) return null;
            return (suggestedPatientResponse.InitialMatchType == PatientThreadContentPatientInitiated.PatientMatchType.Suggested, suggestedPatientResponse.SuggestedPatient).AsNullable();
        }

        /// <summary>
        /// Returns fixed description keys. Ticket types other than Note and SMS, and Note tickets
        /// with no note or request, fall back to the identity type's description.
        /// </summary>
        public string GetDescription()
        {
            switch (Identity.Type)
            {
                #region Notes
                // We don't show PatientThreadContentType.Medication notes in the hamburger menu on the conversation view
                case TicketIdentity.IdentityType.Note:
                    // The first note in time order decides the description.
                    var note = Notes.FirstOrDefault(x => x.Type is PatientThreadContentType.Note or PatientThreadContentType.PatientInitiated);

                    if (note != null)
                    {
                        if (note.Type == PatientThreadContentType.PatientInitiated)
                        {
                            return ((PatientThreadPatientInitiated)note).Message?.ContentRequestType == PatientThreadContentPatientInitiated.PatientInitiatedContentRequestType.Triage
                                   ? "PatientTriage"
                                   : "PatientAppointmentRequest";
                        }
                        return note.Type.GetDescription();
                    }
                    break;
                #endregion

                #region SMS Tickets
                case TicketIdentity.IdentityType.SMS:

                    // A Florey linked to this SMS ticket's id takes priority over any message
                    // link.
                    var bookingWindowType = Items.OfType<PatientThreadFlorey>().Where(x => x?.Message?.LinkedSmsId == this.Identity.Id).Select(x => x.IsPatientSingleResponse ? "PatientSingleResponse" : "Florey").FirstOrDefault();
                   
                    if (bookingWindowType != null)
                    {
                        return bookingWindowType;
                    }

                    // The lowest link type in sort order wins. Link types other than failed
                    // delivery and video consult fall through to "SMS".
                    var link = Items
                        .Where(x => x.Type == PatientThreadContentType.MessageNoteLink)
                        .OfType<PatientThreadMessageNoteLink>()
                        .Select(x => x.LinkType)
                        .OrderBySafe()
                        .FirstOrDefaultStruct();

                    if (link != null)
                    {
                        switch (link)
                        {
                            case PatientThreadMessageNoteLink.MessageLinkType.FailedDeliveryReceipt:
                                return "FailedDelivery";
                            case PatientThreadMessageNoteLink.MessageLinkType.VideoConsult:
                                return "VideoConsult";

                        }
                    }

                    return "SMS";
                #endregion

            }
            return Identity.Type.GetDescription();
        }
        
        public class ContactItem
        {
            public ContactItem(string contactAddress, bool patientSubmitted, PatientAdviceMessageDelivery type, bool isPreferred = false, DateTimeOffset? lastCreatedAt = null)
            {
                ContactAddress = contactAddress;
                PatientSubmitted = patientSubmitted;
                ContactMethodType = type;
                IsPreferred = isPreferred;
                LastCreatedAt = lastCreatedAt;
            }

            public string ContactAddress { get; }
            public bool PatientSubmitted { get; }
            public PatientAdviceMessageDelivery ContactMethodType { get; }
            public bool IsPreferred { get;}
            public DateTimeOffset? LastCreatedAt { get; }

            
        }
        
        /// <summary>
        /// return contact items with latest going from bottom to top
        /// </summary>
        public ImmutableArray<ContactItem> GetContactMethodFromItems()
        {
            var builder = ImmutableArray.CreateBuilder<ContactItem>();
            
            // Only the latest SMS's number is used. Invalid or missing numbers fail sanitising and
            // are skipped.
            var latestSms = Items.OfType<PatientThreadSMS>().LastOrDefault();      
            var mobileValidationResult = MobileNumberHelper.SanitiseUkMobileNumber(latestSms?.Message.MobileNumber);
            if (mobileValidationResult.Success)
            {
                // it could be as system entered overwriting patient's
                builder.Add(new ContactItem(mobileValidationResult.Result, false, PatientAdviceMessageDelivery.Sms, lastCreatedAt: latestSms?.CreatedAt));
            }

            var latestEmail = Items.OfType<PatientThreadEmail>().LastOrDefault();
            var emailAddress = latestEmail?.Message.EmailAddress;
            if (emailAddress != null)
            {
                // it could be as system entered overwriting patient's
                builder.Add(new ContactItem(emailAddress, false, PatientAdviceMessageDelivery.Email, lastCreatedAt: latestEmail.CreatedAt));
            }

            // list of appoint requests should be very able small
            var appointmentRequest = Items.OfType<PatientThreadPatientInitiated>().FirstOrDefault();

            // patient's entered
            var patientNumber = (appointmentRequest?.Message.Responses.Select(x => x.Display).FirstOrDefault(x => x?.Question == "Phone number")?.Answer);
            var patientOtherNumber = (appointmentRequest?.Message.Responses.Select(x => x.Display).FirstOrDefault(x => x?.Question == "Proxy contact number")?.Answer);
            var patientPreferred = (appointmentRequest?.Message.Responses.Select(x => x.Display).FirstOrDefault(x => x?.Question == "Patient preferred contact number")?.Answer);

            var patientNumberValidationResult = MobileNumberHelper.SanitiseUkMobileNumber(patientNumber);
            var patientOtherNumberValidationResult = MobileNumberHelper.SanitiseUkMobileNumber(patientOtherNumber);
            var patientPreferredValidationResult = MobileNumberHelper.SanitiseUkMobileNumber(patientPreferred);
            
            // The preferred number is never added on its own. It only marks the phone or proxy
            // number as preferred when their sanitised forms are equal. For example, "07700
            // 900123" and "07700900123" would match once both are sanitised to the same value.
            var samePatientEntered = patientNumberValidationResult.Success && patientPreferredValidationResult.Success && patientNumberValidationResult.Result == patientPreferredValidationResult.Result;
            var patientOtherAndPrefIsSame = patientOtherNumberValidationResult.Success && patientPreferredValidationResult.Success && patientOtherNumberValidationResult.Result == patientPreferredValidationResult.Result;

            if (patientNumberValidationResult.Success)
            {
                builder.Add(new ContactItem(patientNumberValidationResult.Result, true, PatientAdviceMessageDelivery.Sms, samePatientEntered));
            }

            if (patientOtherNumberValidationResult.Success)
            {
                builder.Add(new ContactItem(patientOtherNumberValidationResult.Result, true, PatientAdviceMessageDelivery.Sms, patientOtherAndPrefIsSame));
            }
            
            return builder.ToImmutableOptimized();
        }

        #region Single-user to patient message

        /// <summary>
        /// Team module message initiated manually from a patient. Not managed or filtered as ticket is manually completed.
        /// </summary>
        private bool _IsSingleUserToPatientMessageTicket()
        {
            // This is an outbound single message sent from the patient page. It has no assignee,
            // no done or urgent state, exactly one message item matching the identity type, and
            // LastUpdated equal to that item's CreatedAt. Any later item or state change stops it
            // matching.
            return Assignee == null
                   && IsTicketDone == null
                   && IsTicketUrgent == null
                   && Items.Length == 1
                   && ((Identity.Type == TicketIdentity.IdentityType.SMS && Items[0].Type == PatientThreadContentType.SMS)
                       || (Identity.Type == TicketIdentity.IdentityType.PatientEmail && Items[0].Type == PatientThreadContentType.PatientEmail)
                       || (Identity.Type == TicketIdentity.IdentityType.NhsAppMessage && Items[0].Type == PatientThreadContentType.NhsAppMessage))
                   && LastUpdated == Items[0].CreatedAt;
        }

        /// <summary>
        /// A done ticket that is only a video call that we do no show.
        /// </summary>
        private bool _IsSingleDoneVideoConsultTicket()
        {
            // This is a done, unassigned ticket holding exactly one message followed by a video
            // consult link, in that order.
            return Assignee == null
                   && IsTicketDone == true
                   && Items.Length == 2
                       && ((Identity.Type == TicketIdentity.IdentityType.SMS && Items[0].Type == PatientThreadContentType.SMS)
                           || (Identity.Type == TicketIdentity.IdentityType.PatientEmail && Items[0].Type == PatientThreadContentType.PatientEmail)
                           || (Identity.Type == TicketIdentity.IdentityType.NhsAppMessage && Items[0].Type == PatientThreadContentType.NhsAppMessage))
                       && Items[1].Type == PatientThreadContentType.MessageNoteLink
                       && (Items[1] as PatientThreadMessageNoteLink)?.LinkType == PatientThreadMessageNoteLink.MessageLinkType.VideoConsult;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// When both sides are null this is true. An unassigned ticket therefore matches a null
        /// user id.
        /// </summary>
        private bool _IsAssignedToUserId(string userId) => Assignee?.User?.Id == userId;
        private bool _IsAssignedToUserGroupId(string userId) => Assignee?.UserGroup?.Id == userId;

        // the ticket is created by the user id in the queue
        private bool _IsCreatedByUserId(string userId)
        {
            // A message counts as the creator only when its server id is the ticket identity's id.
            if (_AnySmsSentByUserId(userId, x => x.ServerId == Identity.Id) 
                || _AnyEmailSentByUserId(userId, x => x.ServerId == Identity.Id)
                || _AnyNhsAppMessageSentByUserId(userId, x => x.ServerId == Identity.Id))
            {
                return true;
            }

            return Items
                .Where(x => x.Type == PatientThreadContentType.Note)
                .OfType<PatientThreadNote>()
                .Any(x => x.ServerId == Identity.Id && x.Message?.Sender?.Id == userId);
        }
        
        private bool _UserHasBeenTagged(string userId)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.Note)
                .OfType<PatientThreadNote>()
                .Any(x => x.UserWithIdIsMentioned(userId));
        }
        
        private bool _HasEverBeenAssignedToUserId(string userId)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.TicketEvent)
                .OfType<PatientThreadStateChange>()
                .Any(x => x.Message.Assignee?.User?.Id == userId);
        }
        
        private bool _AnySmsScheduledByUserId(string userId)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.SMS)
                .OfType<PatientThreadSMS>()
                .Any(x => x.Message.IsScheduled() && x.Message?.SentBy?.Id == userId);
        }
        
        private bool _AnyEmailScheduledByUserId(string userId)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.PatientEmail)
                .OfType<PatientThreadEmail>()
                .Any(x => x.Message.IsScheduled() && x.Message?.SentBy?.Id == userId);
        }
        
        private bool _AnyNhsAppMessageScheduledByUserId(string userId)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.NhsAppMessage)
                .OfType<PatientThreadNhsAppMessage>()
                .Any(x => x.Message.IsScheduled() && x.Message?.SentBy?.Id == userId);
        }
        
        private bool _AnySmsSentByUserId(string userId, Func<PatientThreadItem, bool> fnItemFilter)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.SMS && fnItemFilter(x))
                .OfType<PatientThreadSMS>()
                .Any(x => x.Message?.SentBy?.Id == userId);
        }
        
        private bool _AnyEmailSentByUserId(string userId, Func<PatientThreadItem, bool> fnItemFilter)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.PatientEmail && fnItemFilter(x))
                .OfType<PatientThreadEmail>()
                .Any(x => x.Message?.SentBy?.Id == userId);
        }
        
        private bool _AnyNhsAppMessageSentByUserId(string userId, Func<PatientThreadItem, bool> fnItemFilter)
        {
            return Items
                .Where(x => x.Type == PatientThreadContentType.NhsAppMessage && fnItemFilter(x))
                .OfType<PatientThreadNhsAppMessage>()
                .Any(x => x.Message?.SentBy?.Id == userId);
        }

        /// <summary>
        /// The order of DistinctByFieldSafe and OrderBySafe decides which duplicate survives before
        /// sorting.
        /// </summary>
        private static ImmutableArray<PatientThreadItem> _DistinctAndOrder(IEnumerable<PatientThreadItem> items)
        {
            return items
                .DistinctByFieldSafe(x => x.UniqueId)
                .OrderBySafe(x => x.DisplayOrderDate)
                .ToImmutableArray();
        }

        private TicketSummaryItem _CreateTicketSummary(
            int? unreadCount,
            PatientThreadItem displayItem,
            DateTimeOffset? overrideDisplayTime,
            PatientThreadPatient patient)
        {
            // The display date falls back through the override, then LastUpdated, then the newest
            // item's CreatedAt, then MinValue. An empty ticket with no LastUpdated therefore sorts
            // as oldest.
            var displayDate = overrideDisplayTime ?? LastUpdated ?? Items.LastOrDefault()?.CreatedAt ?? DateTimeOffset.MinValue;
            return new TicketSummaryItem(new PatientTicketIdentity(patient.Key, Identity), patient, this, unreadCount, displayItem, displayDate, DraftSegments.Any());
        }
        
        #endregion
    }
}
