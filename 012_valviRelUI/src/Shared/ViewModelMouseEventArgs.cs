/*
 * Exposes a WPF MouseEventArgs to view models through virtual members that each forward to the
 * wrapped arguments; routed-event parts such as Handled come from the base class, which wraps the
 * same instance.
 */
using System.Windows;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public class ViewModelMouseEventArgs : ViewModelRoutedEventArgs
    {
        private readonly MouseEventArgs _mouseEventArgs;

        public ViewModelMouseEventArgs(MouseEventArgs mouseEventArgs) : base(mouseEventArgs)
        {
            _mouseEventArgs = mouseEventArgs;
        }

        /// <summary>
        /// Leaves the wrapped arguments null, so a derived type built this way must override each
        /// member it exposes or reading it throws.
        /// </summary>
        protected ViewModelMouseEventArgs()
        {
        }

        public virtual InputDevice Device => _mouseEventArgs.Device;

        public virtual int Timestamp => _mouseEventArgs.Timestamp;

        public virtual Point GetPosition(IInputElement relativeTo)
        {
            return _mouseEventArgs.GetPosition(relativeTo);
        }

        public virtual MouseDevice MouseDevice => _mouseEventArgs.MouseDevice;

        public virtual StylusDevice StylusDevice => _mouseEventArgs.StylusDevice;

        public virtual MouseButtonState LeftButton => _mouseEventArgs.LeftButton;

        public virtual MouseButtonState RightButton => _mouseEventArgs.RightButton;

        public virtual MouseButtonState MiddleButton => _mouseEventArgs.MiddleButton;

        public virtual MouseButtonState XButton1 => _mouseEventArgs.XButton1;

        public virtual MouseButtonState XButton2 => _mouseEventArgs.XButton2;
    }
}
