using System;
using System.Reactive.Linq;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// Shows the current workspace's count of unread conversations on the toolbar's inbox button;
    /// no badge while there are none.
    /// </summary>
    public class InboxButtonDisplayUpdater : IInboxButtonDisplayUpdater
    {
        private readonly IWorkspaceUnreadCountProvider _workspaceUnreadCountProvider;
        private readonly IDesktopSchedulerProvider _schedulerProvider;

        public InboxButtonDisplayUpdater(IWorkspaceUnreadCountProvider workspaceUnreadCountProvider, IDesktopSchedulerProvider schedulerProvider)
        {
            _workspaceUnreadCountProvider = workspaceUnreadCountProvider;
            _schedulerProvider = schedulerProvider;
        }

        public IDisposable SetUpUnifiedInboxButtonDisplayUpdates(ToolbarButtonViewModel button) =>
            _workspaceUnreadCountProvider.WorkspaceUnreadCountChanges()
                .ObserveOn(_schedulerProvider.Dispatcher)
                .Subscribe(counts => button.BadgeDisplay = counts.TicketCount > 0 ? counts.TicketCount.ToString() : null);
    }
}
