/*
 * Start-up callbacks: workflow size preferences, a registration-window flag, a content-rendered
 * signal for each window, and a main-window hook.
 */
using System;
using System.Windows;
using valviRel.UI.Toolbar;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public interface IAppStart
    {
        IWorkflowPreferences WorkflowPreferences { get;  }
        bool ShowRegistrationWindow { get; }
        IObservable<Unit> GetObservableContentRendered(Window window);
        void OnMainWindowCreate(ToolbarView window);
    }
}
