using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    /// <summary>
    /// Compares each unread report with the previous one for the same workspace, giving the items
    /// that became unread and the items that were read (or removed) in between.
    /// </summary>
    public class WorkspaceUnreadCountService : IWorkspaceUnreadCountService
    {
        private readonly IWorkspaceUnreadCountProvider _provider;

        public WorkspaceUnreadCountService(IWorkspaceUnreadCountProvider provider) => _provider = provider;

        public IObservable<UnreadCountDiff> GetUnreadCountDiffChanges() =>
            _provider.WorkspaceUnreadCountChanges()
                .GroupBy(x => x.WorkspaceId)
                .SelectMany(workspace => workspace
                    .Scan((Previous: (WorkspaceUnreadCounts)null, Current: (WorkspaceUnreadCounts)null),
                        (acc, counts) => (acc.Current, counts))
                    .Select(x => UnreadCountDiff.Create(x.Previous, x.Current)));

        public record UnreadCountDiff(int WorkspaceId, int TicketCount, ImmutableArray<string> NewUnreadItemIds, ImmutableArray<string> NoLongerUnreadItemIds)
        {
            public static UnreadCountDiff Create(WorkspaceUnreadCounts previous, WorkspaceUnreadCounts current)
            {
                var before = _ItemIds(previous);
                var now = _ItemIds(current);
                return new UnreadCountDiff(current.WorkspaceId, current.TicketCount, now.Except(before).ToImmutableArray(), before.Except(now).ToImmutableArray());
            }

            private static ImmutableHashSet<string> _ItemIds(WorkspaceUnreadCounts counts) =>
                counts == null || counts.Tickets.IsDefault
                    ? ImmutableHashSet<string>.Empty
                    : counts.Tickets.SelectMany(t => t.ItemIds.IsDefault ? ImmutableArray<string>.Empty : t.ItemIds).ToImmutableHashSet();
        }
    }
}
