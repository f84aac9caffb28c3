/*
 * Declares an observable of unread count diffs, typed by the diff type nested in
 * WorkspaceUnreadCountService.
 */
using System;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Services;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWorkspaceUnreadCountService
    {
        IObservable<WorkspaceUnreadCountService.UnreadCountDiff> GetUnreadCountDiffChanges();
    }
}
