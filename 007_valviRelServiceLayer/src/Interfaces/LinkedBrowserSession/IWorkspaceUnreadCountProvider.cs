/*
 * Declares a holder of current workspace unread counts that accepts updates and publishes them as
 * an observable.
 */
using System;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IWorkspaceUnreadCountProvider
    {
        IObservable<WorkspaceUnreadCounts> WorkspaceUnreadCountChanges();
        void UpdateCurrentWorkspaceUnreadCounts(WorkspaceUnreadCounts workspaceUnreadCounts);
    }
}
