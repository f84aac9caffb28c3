/*
 * Declares show, close, hide and activate operations, each taking a MahApps MetroWindow.
 */
using valviRel.UI.ReceptionWorkflow;
using MahApps.Metro.Controls;
using System;
using static System.String;

namespace valviRel.UI.PopoutWindow
{
    public interface IWindowManager
    {
        void Show(MetroWindow window);
        void Close(MetroWindow window);
        void Hide(MetroWindow window);
        void Activate(MetroWindow window);
    }
}
