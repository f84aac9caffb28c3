/*
 * Code-behind for the toolbar window. It lets the user drag the window and keeps its vertical
 * offset from the work-area top in the ToolbarViewModel. It holds the right edge fixed as the
 * width changes and forwards clicks and hover to the view model. _isDragging is reported to the
 * view model only when it changes. Both drag paths set it true, call DragMove, then set it false.
 * SetToolbarPosition applies saved preferences and writes them back on close.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using valviRel.UI.Shared.ViewModels;
using Valvirel.Library.Extensions;
using Serilog.Events;
using Point = System.Windows.Point;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    ///     Interaction logic for ToolbarView.xaml
    /// </summary>
    public partial class ToolbarView
    {
        /// <summary>
        /// The cursor movement, in device-independent units between two consecutive move events,
        /// that must be exceeded before a drag starts.
        /// </summary>
        private const double _dragThreshold = 4;

        private bool _isDragging;

        private Point _lastCursorPosition;

        public ToolbarView()
        {
            InitializeComponent();

            Loaded += (sender, args) =>
            {
                // Each Image found under the window gets the window's DataContext once loading
                // finishes.
                UIHelpers
                    .FindChildren<Image>(this)
                    .ToImmutableArray()
                    .ForEach(x => x.DataContext = DataContext);

                _SetTopOfToolbarWindowAndScreen();
            };

            MouseEnter += (sender, args) => _OnMouseOverChanged(true);
            MouseLeave += (sender, args) => _OnMouseOverChanged(false);
            PreviewMouseMove += (sender, args) =>
            {
                // The distance is measured from the previous move event, not from the press point,
                // because the last position is updated on every move.
                var currentCursorPosition = args.GetPosition(this);
                var distance = currentCursorPosition - _lastCursorPosition;
                _lastCursorPosition = currentCursorPosition;

                if (distance.Length > _dragThreshold && !_isDragging && args.LeftButton == MouseButtonState.Pressed)
                {
                    _OnDragChanged(true);
                    // DragMove returns only when the mouse button is released, so the reset below
                    // runs after the drag ends.
                    PerformSafe.Action(DragMove, "Drag move error: ToolbarView DragMove", LogEventLevel.Information);
                }
                // This runs on every move, but _OnDragChanged ignores it unless a drag was
                // flagged.
                _OnDragChanged(false);
            };

            // handles position change from Aero Snap etc
            LocationChanged += (sender, e) => _SetTopOfToolbarWindowAndScreen();

            // Raised after first render, to ensure WPF assigns Window.actualWidth which, at this point, is 0
            // and only rendered after first SizeChanged event
            Observable.FromEventPattern<EventHandler, EventArgs>(x => ContentRendered += x, x => ContentRendered -= x)
                    .Take(1)
                    .Subscribe(_ =>
                               {
                                   // Take(1) means the handler is attached exactly once, after the
                                   // first render.
                                   SizeChanged += _TranslateSizeChangeToLeft;
                               });
        }

        private void _TranslateSizeChangeToLeft(object a, SizeChangedEventArgs args)
        {
            if(! args.WidthChanged)
                return;
            // Example: if the width grows from 200 to 260 and Left is 500, Left becomes 440, so
            // the right edge stays put. Left is clamped at 0.
            var widthChanged = args.NewSize.Width - args.PreviousSize.Width;

            this.Left = Math.Max(this.Left - widthChanged, 0);
            // The returned task is not awaited, so the handler returns before the bars reappear.
            _ResizeConnectionStatusBars().ConfigureAwait(false);
        }

        private async Task _ResizeConnectionStatusBars()
        {
            ConnectionStatusBarTop.Visibility = Visibility.Collapsed;
            ConnectionStatusBarBottom.Visibility = Visibility.Collapsed;
            // The 50 ms wait lets layout run so that RedesignedToolbar.ActualWidth reflects the
            // new size before it is copied.
            await Task.Delay(50);
            ConnectionStatusBarTop.MaxWidth = RedesignedToolbar.ActualWidth;
            ConnectionStatusBarBottom.MaxWidth = RedesignedToolbar.ActualWidth;
            ConnectionStatusBarTop.Visibility = Visibility.Visible;
            ConnectionStatusBarBottom.Visibility = Visibility.Visible;
        }

        public void SetToolbarPosition(IUserPreferences userPreferences)
        {
            Top = userPreferences.WindowTop;
            Left = userPreferences.WindowLeft;
            // Each call attaches another Closing handler. Failures while saving are logged as
            // Error instead of thrown.
            Closing += (sender, args) => PerformSafe.Action(() => userPreferences.UpdateAndSave(Top, Left, WindowState),
                "Error updating toolbar position", LogEventLevel.Error);
        }

        private void _SetTopOfToolbarWindowAndScreen()
        {
            _WithViewModel(vm =>
            {
                var screenTop = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Top;
                // M22 converts device pixels to DIPs. For example, at 150% scaling M22 is about
                // 0.667, so a work-area top of 60 px becomes 40 DIP.
                var screenTopDip = screenTop * (PresentationSource.FromVisual(this)?.CompositionTarget?.TransformFromDevice.M22 ?? 1.0);

                var mousePosition = System.Windows.Forms.Control.MousePosition;
                // Mouse Y is stored in device pixels relative to the work-area top.
                vm.MousePositionY = mousePosition.Y - screenTop;

                var topRelativeToScreen = Top - screenTopDip;
                // The window may sit at most 38 DIPs above the work-area top.
                if (topRelativeToScreen < -38) topRelativeToScreen = -38;
                // If the view model already holds a negative offset and the new offset is exactly
                // 0, the previous negative offset is kept.
                if ((vm.TopRelativeToScreen < 0) && (topRelativeToScreen == 0)) topRelativeToScreen = vm.TopRelativeToScreen;
                vm.TopRelativeToScreen = topRelativeToScreen;
                vm.UpdateConnectionStatusBarDirection();

                // Top is rebuilt from the possibly adjusted offset, so the clamps above move the
                // window itself.
                Top = vm.TopRelativeToScreen + screenTopDip;

            });
        }

        private void MainWindow_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press that is not already part of a drag starts DragMove.
            if (e.ChangedButton == MouseButton.Left && !_isDragging)
            {
                _OnDragChanged(true);
                PerformSafe.Action(DragMove, "Drag move error: ToolbarView MainWindow_OnMouseDown", LogEventLevel.Information);

                _SetTopOfToolbarWindowAndScreen();
                _WithViewModel(vm => vm.UpdateConnectionStatusBarDirection());
            }

            _OnDragChanged(false);
        }

        private void StatusExpander_OnMouseUp(object sender, MouseButtonEventArgs e) => _OnToolbarClicked();

        private void ConditionImage_OnMouseDown(object sender, MouseButtonEventArgs e) => _OnToolbarClicked();

        private void MenuImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _WithViewModel(vm => vm.OnInitialsClicked());
        }

        private void _OnToolbarClicked() => _WithViewModel(vm => vm.OnToolbarClicked());

        private void AddReasonImage_OnMouseEnter(object sender, MouseEventArgs e)
        {
            _WithViewModel(vm => vm.ChangeCreateNewReasonIcon(true));
        }

        private void AddReasonImage_OnMouseLeave(object sender, MouseEventArgs e)
        {
            _WithViewModel(vm => vm.ChangeCreateNewReasonIcon(false));
        }

        private void AddReasonImage_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            _WithViewModel(vm => vm.AddReasonCommand?.Execute(null));
        }

        private void SyneNorContactsSearch_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _WithViewModel(vm => vm.OnSyneNorSearchClicked());
        }

        private void _OnMouseOverChanged(bool isOver) => _WithViewModel(vm => vm.OnMouseOverChanged(isOver));

        private void _OnDragChanged(bool isDragging)
        {
            // Repeated calls with the same state do not reach the view model.
            if (_isDragging == isDragging) return;

            _isDragging = isDragging;
            _WithViewModel(vm => vm.OnDragChanged(_isDragging));
        }

        /// <summary>
        /// Every view-model call in this class goes through UIHelpers.WithDataContextOf, with this
        /// window and the logIfFails flag.
        /// </summary>
        private void _WithViewModel(Action<ToolbarViewModel> action, bool logIfFails = true) =>
            UIHelpers.WithDataContextOf<ToolbarViewModel>(this, action.Invoke, logIfFails);
    }
}
