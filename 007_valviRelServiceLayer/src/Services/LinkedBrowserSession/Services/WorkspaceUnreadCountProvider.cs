using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Services
{
    /// <summary>Passes on each unread report of the inbox web page.</summary>
    public class WorkspaceUnreadCountProvider : IWorkspaceUnreadCountProvider, IDisposable
    {
        private readonly DisposeSafeSubject<WorkspaceUnreadCounts> _subject = DisposeSafe.CreateSubject<WorkspaceUnreadCounts>();

        public IObservable<WorkspaceUnreadCounts> WorkspaceUnreadCountChanges() => _subject.SafeObservable();

        public void UpdateCurrentWorkspaceUnreadCounts(WorkspaceUnreadCounts workspaceUnreadCounts) => _subject.SafeOnNext(workspaceUnreadCounts);

        public void Dispose() => _subject.Dispose();
    }
}
