/*
 * Publishes resize requests as ResizeWindowConfiguration values; width and height default to null
 * when omitted.
 */
using System;
using Valvirel.Library.Extensions.Extensions;
using valviRel.Desktop.Shared.Constants;

namespace valviRel.ServiceLayer.UIHelpers
{
    public interface IWindowResizeService
    {
        IObservable<ResizeWindowConfiguration> GetResizeWindowObservable();
        void ResizeWindow(WindowType windowType, double? width = null, double? height = null);
    }
}
