using System;
using valviRel.Desktop.Shared.ViewModels;

namespace valviRel.UI.PopoutWindow
{
    /// <summary>
    /// The short "signed in" confirmation. It holds the timer that closes its window; disposing
    /// it (the window closed first) cancels that close.
    /// </summary>
    public class LoginConfirmationViewModel : ViewModelBase, IDisposable
    {
        private readonly IDisposable _closeWindow;

        public LoginConfirmationViewModel(IDisposable closeWindow)
        {
            _closeWindow = closeWindow;
        }

        public void Dispose() => _closeWindow.Dispose();
    }
}
