using System.Windows.Input;
using valviRel.UI.WebViews;

namespace valviRel.UI.MessagePatient
{
    /// <summary>
    /// The self-book setup wizard hosted in a webview: its current step and the wizard buttons.
    /// </summary>
    public interface ISelfBookWebviewSetupViewModel
    {
        IWebviewViewModel WebviewViewModel { get; }
        void OnReceivedMessageFromWebview(string message);
        SelfBookSetupStep CurrentStep { get; }
        ICommand CloseCommand { get; }
        ICommand NextCommand { get; }
        ICommand BackCommand { get; }
        string NextButtonText { get; }
        bool IsBackButtonVisible { get; }
    }
}
