using System;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.UIHelpers
{
    using Desktop.Shared.Constants;

    /// <summary>
    /// Publishes window hide requests to subscribers; requests for WindowType.None are dropped
    /// and never reach observers.
    /// </summary>
    public class WindowHideService : IWindowHideService
    {
        private readonly DisposeSafeSubject<WindowType> _hideWindowSubject = new DisposeSafeSubject<WindowType>();

        public IObservable<WindowType> GetHideWindowObservable()
        {
            return _hideWindowSubject.SafeObservable();
        }

        public void HideWindow(WindowType windowType)
        {
            if (windowType == WindowType.None)
            {
                return;
            }
            _hideWindowSubject.SafeOnNext(windowType);
        }
    }
}
