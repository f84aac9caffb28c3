/*
 * Contract that sets up display updates on the unified inbox button and returns an IDisposable for
 * the caller to release.
 */
using System;

namespace valviRel.UI.Toolbar
{
    public interface IInboxButtonDisplayUpdater
    {
        IDisposable SetUpUnifiedInboxButtonDisplayUpdates(ToolbarButtonViewModel button);
    }
}
