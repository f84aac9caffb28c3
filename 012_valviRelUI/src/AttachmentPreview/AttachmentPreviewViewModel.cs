/*
 * Defines the attachment preview view model. Its close and open-in-new-window commands are
 * wrappers around callbacks supplied by the caller. It also holds the inner web view model, and it
 * disposes that model when the preview itself is disposed.
 */
using valviRel.Desktop.Shared;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.WebViews;
using Valvirel.Library.Extensions;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace valviRel.UI.AttachmentPreview
{
    public interface IAttachmentPreviewViewModel
    {
        ICommand CloseCommand { get; }
        ICommand OpenInNewWindowCommand { get; }
        IWebviewViewModel WebviewViewModel { get; }
    }

    public class AttachmentPreviewViewModel : ViewModelWithView<AttachmentPreviewView>, IAttachmentPreviewViewModel, IDisposable
    {
        /// <summary>
        /// The caller decides what closing and opening in a new window mean; this class only wraps
        /// the two delegates as commands.
        /// </summary>
        public AttachmentPreviewViewModel(IWebviewViewModel innerView, Func<Task<bool>> fnOpenInNewWindow, Action fnClose)
        {
            CloseCommand = new RelayCommand(fnClose);
            OpenInNewWindowCommand = new AsyncRelayCommand(fnOpenInNewWindow);
            WebviewViewModel = innerView;
        }

        public ICommand CloseCommand { get; }
        public ICommand OpenInNewWindowCommand { get; }
        public IWebviewViewModel WebviewViewModel { get; }

        /// <summary>
        /// The null-conditional call makes Dispose a no-op when no inner web view model was given.
        /// </summary>
        public void Dispose() => WebviewViewModel?.Dispose();
    }
}
