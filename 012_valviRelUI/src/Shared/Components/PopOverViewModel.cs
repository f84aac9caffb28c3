/*
 * Holds the open state, animation and content view model of a pop-over, and turns the view's
 * forwarded events into open or close decisions. IsOpen changes only through Open and Close;
 * Escape and any real scroll of an ancestor call Close, and mouse-downs inside the pop-over are
 * marked handled.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace valviRel.UI.Shared.Components
{
    public class PopOverViewModel : ViewModelBase, IPopOverViewModel
    {
        /// <summary>
        /// Animation restored after every Open, including one that suppressed it.
        /// </summary>
        private static readonly PopupAnimation _defaultAnimation = PopupAnimation.Slide;

        private bool _isOpen;

        private ViewModelBase _contentViewModel;
        private PopupAnimation _animation = _defaultAnimation;

        public PopOverViewModel(ViewModelBase contentViewModel)
        {
            ContentViewModel = contentViewModel;
        }

        public ViewModelBase ContentViewModel
        {
            get => _contentViewModel;
            set => SetProperty(ref _contentViewModel, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            private set => SetProperty(ref _isOpen, value);
        }

        public PopupAnimation Animation
        {
            get => _animation;
            set => SetProperty(ref _animation, value);
        }

        public void Close()
        {
            IsOpen = false;
        }

        public void Open(bool animate = true)
        {
            if (!animate)
            {
                // Removes animation just for the first time.
                // Need to handle it this way because of this bug: https://github.com/dotnet/wpf/issues/1489
                Animation = PopupAnimation.None;
            }
            
            // Order matters: Animation must already be None when IsOpen turns true for this open
            // to skip the slide, and it is reset afterwards so the next Open animates again.
            IsOpen = true;
            Animation = _defaultAnimation;
        }

        public void OnWindowPreviewKeyDown(Key key)
        {
            if (key == Key.Escape)
            {
                Close();
            }
        }

        public void OnUserControlMouseDown(ViewModelMouseEventArgs args)
        {
            // Marking the wrapped event handled keeps a click inside the pop-over from reaching
            // handlers further up.
            args.Handled = true;
        }

        public void OnAnyParentScrollChanged(object source, object originalSource, double verticalChange,
            double horizontalChange)
        {
            // Closes only when the event comes from the ScrollViewer itself (Source equals
            // OriginalSource) and an offset actually moved; a ScrollChanged with both changes 0,
            // as from a size change, leaves it open.
            if (source == originalSource && (horizontalChange != 0 || verticalChange != 0))
            {
                Close();
            }
        }
    }
}
