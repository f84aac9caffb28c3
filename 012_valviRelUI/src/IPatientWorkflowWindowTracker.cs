/*
 * Receives window visibility changes for each context key, and whether the mouse is over the
 * toolbar.
 */
using System;

namespace valviRel.UI
{
    public interface IPatientWorkflowWindowTracker
    {
        void UpdateWindowVisibility(Guid contextKey, WindowVisibility visibility);

        void UpdateIsMouseOverToolbar(bool isOver);
    }
}
