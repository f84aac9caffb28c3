/*
 * Abstraction over the app's dialogs: MahApps message dialogs, custom dialogs built from view
 * models, open-file pickers and modal windows. The awaited methods return the user's answer as a
 * Task. Each message dialog takes a function that maps an exception to a fallback
 * MessageDialogResult.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.UI.Shared.Dialogs;
using Valvirel.Library.Extensions;
using MahApps.Metro.Controls.Dialogs;
using CustomDialog = valviRel.UI.Shared.Dialogs.CustomDialog;

namespace valviRel.UI
{
    public interface IDialogService
    {
        Task<MessageDialogResult> CreateMessageDialog(string title, string message,
            MessageDialogStyle style,
            Func<Exception, MessageDialogResult> onExceptionDefaultResult,
            MetroDialogSettings dialogSettings = null);

        /// <summary>
        /// The factory gets an Action&lt;TResult&gt; that the view model can call with its result.
        /// The returned Task yields a TResult.
        /// </summary>
        Task<TResult> CreateCustomDialog<TResult, TViewModel>(string name,
            Func<Action<TResult>, TViewModel> fnCreateViewModel, Action onClose = null,
            bool topmost = false)
            where TViewModel : ViewModelBase;

        ImmutableArray<string> GetFilePathsFromOpenFileDialog(
            ImmutableArray<DialogFilter> allowedExtensions);

        ImmutableArray<string> GetFilePathsFromOpenFileDialog();

        /// <summary>
        /// Builds a view model from the hosting CustomDialog; onClose and topmost are optional.
        /// </summary>
        void CreateAndShowModalDialog<T>(string name, Func<CustomDialog, T> fnCreateViewModel,
            Action onClose = null, bool topmost = false)
            where T : ViewModelBase;

        /// <summary>
        /// Takes a view the caller has already built, plus a function that gets its view model from
        /// the dialog.
        /// </summary>
        void CreateAndShowExistingViewInModalDialog<V, M>(string name, V view,
            Func<CustomDialog, M> fnGetViewModel, Action onClose = null, bool topmost = false)
            where V : System.Windows.FrameworkElement
            where M : ViewModelBase;

        /// <summary>
        /// Returns the user's choice together with a free-text string as a tuple.
        /// </summary>
        Task<(MessageDialogResult result, string otherText)> CreateConversationOtherLabelMessageDialog(
            string title,
            MessageDialogStyle style,
            Func<Exception, MessageDialogResult> onExceptionDefaultResult,
            MetroDialogSettings dialogSettings = null);
    }
}
