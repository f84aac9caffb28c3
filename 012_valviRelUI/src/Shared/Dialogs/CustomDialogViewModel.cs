/*
 * Wraps a content view model with the window options of a custom dialog: topmost, reuse of an
 * existing view and transparent background, all fixed at construction. Disposing the wrapper
 * forwards to the content when that content is IDisposable, unless UseExistingView is set.
 */
using System;
using System.Windows;
using MahApps.Metro.Controls.Dialogs;
using valviRel.UI.Shared.Dialogs;

namespace valviRel.UI.Shared.Dialogs
{
    public class CustomDialogViewModel : ViewModelBase, ICustomDialogViewModel, IDisposable
    {
        public CustomDialogViewModel(
            ViewModelBase viewModel,
            bool topmost,
            bool useExistingView,
            bool transparentBackground)
        {
            CurrentViewModel = viewModel;
            Topmost = topmost;
            UseExistingView = useExistingView;
            TransparentBackground = transparentBackground;
        }

        /// <summary>
        /// The content this dialog shows; Dispose treats it as owned by the wrapper only when
        /// UseExistingView is false.
        /// </summary>
        public ViewModelBase CurrentViewModel { get; }
        public bool Topmost { get; }
        public bool UseExistingView { get; }
        public bool TransparentBackground { get; }

        public void Dispose()
        {
            // not disposing when "UseExistingView"
            if (CurrentViewModel is IDisposable disposable && !UseExistingView)
            {
                disposable.Dispose();
            }
        }
    }
}
