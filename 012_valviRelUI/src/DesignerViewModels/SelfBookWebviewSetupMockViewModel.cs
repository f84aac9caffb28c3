/*
 * Design-time self-book webview setup pinned to the EditSaveConfirm step with the back button
 * shown; the webview is null, incoming messages are ignored, and all three commands run an empty
 * action.
 */
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.UI.MessagePatient;
using valviRel.UI.WebViews;
using ReactiveUI;

namespace valviRel.UI.DesignerViewModels
{
    public class SelfBookWebviewSetupMockViewModel : ISelfBookWebviewSetupViewModel
    {
        /// <summary>
        /// Null, so any binding into the webview resolves to nothing at design time.
        /// </summary>
        public IWebviewViewModel WebviewViewModel { get; } = null;
        public void OnReceivedMessageFromWebview(string message)
        {
        }
        /// <summary>
        /// Fixed at the last step so the designer shows the "Add Booking link" button text together
        /// with the back button.
        /// </summary>
        public SelfBookSetupStep CurrentStep { get; } = SelfBookSetupStep.EditSaveConfirm;
        public ICommand CloseCommand { get; } = new RelayCommand(Actions.Empty);
        public ICommand NextCommand { get; } = new RelayCommand(Actions.Empty);
        public ICommand BackCommand { get; } = new RelayCommand(Actions.Empty);
        public string NextButtonText { get; } = "Add Booking link";
        public bool IsBackButtonVisible { get; } = true;
    }
}
