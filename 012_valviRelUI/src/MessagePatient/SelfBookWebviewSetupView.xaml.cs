/*
 * Code-behind for the self-book setup view. When the webview control loads inside a window, the
 * control is sized to the window height minus a fixed margin. Once the control's data context is
 * the setup view model, the window's PreviewKeyDown is hooked so Escape runs that model's close
 * command. The load hook and the key subscription are tracked together and released when the view
 * unloads.
 */
using System;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// Interaction logic for SelfBookWebviewSetupView.xaml
    /// </summary>
    public partial class SelfBookWebviewSetupView : UserControl
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        /// <summary>
        /// Subtracted from the window height, so a 900-high window gives a 719-high webview.
        /// </summary>
        private readonly int _verticalMargin = 181;

        public SelfBookWebviewSetupView()
        {
            InitializeComponent();
            _trackedObservables.RegisterOnLoaded(WebviewControl, _RegisterOnLoaded);
            _trackedObservables.BindDisposeOnUnloaded(this);
        }

        private void _RegisterOnLoaded()
        {
            var parent = UIHelpers.FindParent<Window>(this);
            // Without a parent window, neither sizing nor Escape handling is set up.
            if (parent == null)
            {
                return;
            }

            if (WebviewControl != null)
            {
                WebviewControl.Height = parent.Height - _verticalMargin;
            }

            WebviewControl.WithDataContextOf<SelfBookWebviewSetupViewModel>(model =>
            {
                // Subscribed through the tracked set so the handler is removed from the window
                // when this view unloads.
                _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                    add => parent.PreviewKeyDown += add,
                    remove => parent.PreviewKeyDown -= remove,
                    e => _OnKeyPress(e.EventArgs, model)
                );
            });
        }

        private void _OnKeyPress(KeyEventArgs args, SelfBookWebviewSetupViewModel model)
        {
            // All keys other than Escape are ignored here.
            if (args.Key == Key.Escape)
            {
                model.CloseCommand.Execute(null);
            }
        }
    }
}
