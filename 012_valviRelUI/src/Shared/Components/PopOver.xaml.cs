/*
 * Hosts a popup-based pop-over whose behaviour lives in a PopOverViewModel in the DataContext; the
 * code-behind only forwards UI events to it. On Loaded it docks the Popup to the window, hands
 * ViewHelpers a mouse-over test and a close action, hooks the parent window's PreviewKeyDown, and
 * subscribes to ScrollChanged on each ScrollViewer ancestor. Every subscription goes through one
 * TrackedObservables instance with paired add and remove delegates, so the tracker holds both
 * halves of each hook. Mouse-down on the control itself is wrapped in ViewModelMouseEventArgs and
 * forwarded.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared.Components
{
    public partial class PopOver : UserControl
    {
        /// <summary>
        /// Content shown inside the popup, typed as object so either an element or a view model can
        /// be assigned.
        /// </summary>
        public static readonly DependencyProperty PopOverContentProperty = DependencyProperty.Register(
            nameof(PopOverContent), typeof(object), typeof(PopOver));

        /// <summary>
        /// Element the pop-over is attached to; the mouse-over test built on Loaded reads its
        /// IsMouseOver, so it must be set before the control loads.
        /// </summary>
        public static readonly DependencyProperty TargetControlProperty = DependencyProperty.Register(
            nameof(TargetControl), typeof(FrameworkElement), typeof(PopOver));

        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        public PopOver()
        {
            InitializeComponent();

            // Bound before the Loaded registration, which adds its own subscriptions to this same
            // tracker.
            _trackedObservables.BindDisposeOnUnloaded(this);

            _trackedObservables.RegisterOnLoaded(this, () =>
            {
                ViewHelpers.DockPopupToWindow(Popup, _trackedObservables);

                // The predicate counts the pointer as inside when it is over either the popup or
                // TargetControl; the close action only asks the view model to close.
                ViewHelpers.ParentWindowPopupHandler(this, _trackedObservables, Popup,
                    () => Popup.IsMouseOver || TargetControl.IsMouseOver, () =>
                    {
                        this.WithDataContextOf<PopOverViewModel>(vm => vm.Close());
                    },
                    (window, popup) =>
                    {
                        // Keys come from the window's tunnelling PreviewKeyDown, so Escape reaches
                        // the view model before a focused child can handle the key.
                        _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                            e => window.PreviewKeyDown += e,
                            e => window.PreviewKeyDown -= e,
                            e =>
                            {
                                this.WithDataContextOf<PopOverViewModel>(vm =>
                                    vm.OnWindowPreviewKeyDown(e.EventArgs.Key));
                            });
                    });

                // Ancestors are collected once at load time; a ScrollViewer that later appears
                // above the control is not subscribed.
                foreach (var scrollViewer in _GetParentScrollViewers())
                {
                    _trackedObservables.SubscribeAndRegister<ScrollChangedEventHandler, ScrollChangedEventArgs>(
                        e => scrollViewer.ScrollChanged += e,
                        e => scrollViewer.ScrollChanged -= e,
                        e =>
                        {
                            this.WithDataContextOf<PopOverViewModel>(vm =>
                                vm.OnAnyParentScrollChanged(
                                    e.EventArgs.Source,
                                    e.EventArgs.OriginalSource,
                                    e.EventArgs.VerticalChange,
                                    e.EventArgs.HorizontalChange));
                        });
                }
            });
        }

        public object PopOverContent
        {
            get => GetValue(PopOverContentProperty);
            set => SetValue(PopOverContentProperty, value);
        }

        public FrameworkElement TargetControl
        {
            get => (FrameworkElement) GetValue(TargetControlProperty);
            set => SetValue(TargetControlProperty, value);
        }

        private void UserControl_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The wrapper lets the view model set Handled on the real routed event, so later
            // bubbling handlers see it as handled.
            this.WithDataContextOf<PopOverViewModel>(vm => vm.OnUserControlMouseDown(new ViewModelMouseEventArgs(e)));
        }

        /// <summary>
        /// Walks VisualTreeHelper parents lazily from this control up to the root, yielding each
        /// ScrollViewer nearest first; with no visual parent it yields nothing.
        /// </summary>
        private IEnumerable<ScrollViewer> _GetParentScrollViewers()
        {
            var current = VisualTreeHelper.GetParent(this);

            while (current != null)
            {
                if (current is ScrollViewer scrollViewer)
                {
                    yield return scrollViewer;
                }

                current = VisualTreeHelper.GetParent(current);
            }
        }
    }
}
