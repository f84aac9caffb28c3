/*
 * The code-behind for a toast control. Once loaded, it docks its popup to the window. On every
 * layout pass, it sizes the view model to the enclosing grid. Hovering the popup keeps the toast
 * open, and leaving it restarts the timed close. All subscriptions are registered with one
 * TrackedObservables instance.
 */
using Valvirel.Library.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public partial class ToastView : UserControl
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        public ToastView()
        {
            InitializeComponent();
            _trackedObservables.RegisterOnLoaded(this, () =>
            {
                ViewHelpers.DockPopupToWindow(Popup, _trackedObservables);
            });

            _trackedObservables.SubscribeAndRegister<EventHandler, EventArgs>(
                e => LayoutUpdated += e,
                e => LayoutUpdated -= e,
                _ => _ActOnViewModel(viewModel => viewModel.Width = UIHelpers.FindParent<Grid>(this).ActualWidth - 50));

            _trackedObservables.SubscribeAndRegister<MouseEventHandler, MouseEventArgs>(
                e => Popup.MouseEnter += e,
                e => Popup.MouseEnter -= e,
                _ => _ActOnViewModel(viewModel => viewModel.KeepOpenIndefinitely()));

            _trackedObservables.SubscribeAndRegister<MouseEventHandler, MouseEventArgs>(
                e => Popup.MouseLeave += e,
                e => Popup.MouseLeave -= e,
                _ => _ActOnViewModel(viewModel => viewModel.CloseAutomaticallyAfterConfiguredTime()));
        }

        /// <summary>
        /// Does nothing when DataContext is not a ToastViewModel, for example before it has been
        /// set.
        /// </summary>
        private void _ActOnViewModel(Action<ToastViewModel> action)
        {
            var viewModel = DataContext as ToastViewModel;
            if (viewModel != null)
            {
                action(viewModel);
            }
        }
    }
}
