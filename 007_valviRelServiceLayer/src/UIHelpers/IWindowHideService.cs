/*
 * Publishes window hide requests by WindowType, raised through HideWindow.
 */
using System;
using valviRel.Desktop.Shared.Constants;

namespace valviRel.ServiceLayer.UIHelpers
{
    public interface IWindowHideService
    {
        IObservable<WindowType> GetHideWindowObservable();
        void HideWindow(WindowType windowType);
    }
}
