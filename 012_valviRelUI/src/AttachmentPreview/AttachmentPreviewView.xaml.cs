/*
 * Code-behind for the attachment preview. Once the web view control has loaded, it sizes that
 * control to fit the hosting window and makes the Escape key in that window run the view model's
 * close command. All subscriptions are held in one TrackedObservables instance, which disposes
 * them when this control unloads.
 */
using Valvirel.Library.Extensions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace valviRel.UI.AttachmentPreview
{
    public partial class AttachmentPreviewView : UserControl
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        // margin is for when popup window is different size
        private readonly int _verticalMargin = 184;
        public AttachmentPreviewView()
        {
            InitializeComponent();

            // The callback waits for WebviewControl to load because only then can the parent
            // window be found and the DataContext be read.
            _trackedObservables.RegisterOnLoaded(WebviewControl, _RegisterOnLoaded);
            _trackedObservables.BindDisposeOnUnloaded(this);
        }

        private void _RegisterOnLoaded()
        {
            // When the control is not hosted in a Window, the method returns before doing
            // anything, so the control is neither resized nor given the Escape key handling.
            var window = UIHelpers.FindParent<Window>(this);

            if (window is null)
            {
                return;
            }

            if (!(WebviewControl is null))
            {
                // For example, an 800 pixel tall window gives a 616 pixel web view.
                WebviewControl.Height = window.Height - _verticalMargin;
            }


            WebviewControl.WithDataContextOf<AttachmentPreviewViewModel>(model =>
            {
                // The handler goes on the window's PreviewKeyDown so that Escape is seen before
                // focused children such as the web view can handle it. The remove delegate lets
                // disposal on unload detach it from the window.
                _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                    e =>
                    {
                        window.PreviewKeyDown += e;
                    },
                    e =>
                    {
                        window.PreviewKeyDown -= e;
                    },
                    e => _OnKeyPress(e.EventArgs, model));
            });
        }

        private void _OnKeyPress(KeyEventArgs args, AttachmentPreviewViewModel model)
        {
            if (args.Key == Key.Escape)
            {
                model.CloseCommand.Execute(null);
            }
        }
    }
}
