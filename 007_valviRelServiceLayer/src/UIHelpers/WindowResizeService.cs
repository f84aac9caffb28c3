/*
 * Publishes window resize requests through a subject that subscribers read via
 * GetResizeWindowObservable. Each request names the target window type and an optional width and
 * height.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.UIHelpers
{
    using Desktop.Shared.Constants;

    public class WindowResizeService : IWindowResizeService
    {
        private readonly DisposeSafeSubject<ResizeWindowConfiguration> _resizeWindowSubject = new DisposeSafeSubject<ResizeWindowConfiguration>();

        public IObservable<ResizeWindowConfiguration> GetResizeWindowObservable()
        {
            return _resizeWindowSubject.SafeObservable();
        }

        public void ResizeWindow(WindowType windowType, double? width = default, double? height = default)
        {
            // A request with neither dimension is dropped, so observers only ever see
            // configurations with at least one size set.
            if (width == null && height == null)
            {
                return;
            }
            _resizeWindowSubject.SafeOnNext(new ResizeWindowConfiguration(width, height, windowType));
        }
    }

    public struct ResizeWindowConfiguration
    {
        public ResizeWindowConfiguration(double? width, double? height, WindowType windowType)
        {
            Width = width;
            Height = height;
            WindowType = windowType;
        }

        public double? Width { get; set; }
        public double? Height { get; set; }
        public WindowType WindowType { get; set; }
    }
}
