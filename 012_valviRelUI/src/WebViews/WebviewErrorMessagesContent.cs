/*
 * Supplies the text, links and icon for the WebView2 error page in one of two modes, install or
 * repair. Each Use method sets the support article link, the message and the instruction together,
 * and each change raises property-changed notifications for the bound view.
 */
using valviRel.UI.Elements;
using System;
using System.Windows.Media;

namespace valviRel.UI.WebViews
{
    public class WebviewErrorMessagesContent : ViewModelBase
    {
        /// <summary>
        /// Each mode pairs a message with an instruction; the instruction ends mid-sentence with a
        /// trailing space, as a lead-in to whatever the view shows after it.
        /// </summary>
        private const string _repairWebviewMessage = "There may be an issue with your Microsoft Webview2 installation.";
        private const string _repairWebviewInstruction = "To fix this, follow the instructions in our ";

        private const string _installWebviewMessage = "You need to install Microsoft Webview2 to continue using the inbox";
        private const string _installWebviewInstruction = "To install Webview2, follow the instructions in our ";

        /// <summary>
        /// A new Uri is built on every read, and this value does not change between modes.
        /// </summary>
        public Uri ContactSupportUrl { get { return new Uri("https://support.vendor.example/en/"); } }

        /// <summary>
        /// The icon is looked up again on every read.
        /// </summary>
        public ImageSource SomethingWentWrongIcon { get { return SvgIconsHelper.GetIcon("Line.SomethingWentWrong"); } }

        private Uri _webviewErrorSupportArticleUrl;
        public Uri WebviewErrorSupportArticleUrl
        {
            get { return _webviewErrorSupportArticleUrl; }
            private set { SetProperty(ref _webviewErrorSupportArticleUrl, value); }
        }

        private string _requirementsMessage;
        public string RequirementsMessage
        {
            get => _requirementsMessage;
            private set { SetProperty(ref _requirementsMessage, value); }
        }

        private string _instruction;
        public string Instruction
        {
            get => _instruction;
            // Performs the same equality check and notification by hand that SetProperty provides
            // for the other two properties.
            private set
            {
                if (value == _instruction)
                {
                    return;
                }
                _instruction = value;
                OnPropertyChanged(nameof(Instruction));
            }
        }

        /// <summary>
        /// The three properties are set one after another, so a bound view may see a mix of modes
        /// between assignments.
        /// </summary>
        public void UseInstallWebviewMessages()
        {
            WebviewErrorSupportArticleUrl = new Uri("https://support.vendor.example/en/articles/9559330-how-to-resolve-a-webview2-error#h_79adfcfbce");
            RequirementsMessage = _installWebviewMessage;
            Instruction = _installWebviewInstruction;
        }
        
        /// <summary>
        /// Sets the same three properties as the install mode, pointing to a different section of
        /// the same article.
        /// </summary>
        public void UseRepairWebviewMessages()
        {
            WebviewErrorSupportArticleUrl = new Uri("https://support.vendor.example/en/articles/9559330-how-to-resolve-a-webview2-error#h_8780608844");
            RequirementsMessage = _repairWebviewMessage;
            Instruction = _repairWebviewInstruction;
        }
    }
}
