/*
 * Implements the attachment preview view model interface with no behaviour: the empty constructor
 * assigns nothing, so both commands and the webview model stay null.
 */
using valviRel.UI.AttachmentPreview;
using valviRel.UI.WebViews;
using System.Windows.Input;

namespace valviRel.UI.DesignerViewModels
{
    public class AttachmentPreviewMockViewModel : IAttachmentPreviewViewModel
    {
        public ICommand CloseCommand { get; }
        public ICommand OpenInNewWindowCommand { get; }
        public IWebviewViewModel WebviewViewModel { get; }

        public AttachmentPreviewMockViewModel()
        {

        }
    }
}
