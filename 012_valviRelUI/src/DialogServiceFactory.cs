/*
 * Builds per-window dialog services that show modal dialogs over a MahApps MetroWindow, plus a
 * multi-select file picker. Each modal path first checks whether the owner window has closed. It
 * then goes through one helper that creates a CustomDialog sized and placed over the owner, wraps
 * the supplied view model and shows it modally. The message-style methods yield first, build their
 * own view model, show it, and read the result from that view model after the modal call returns.
 * Settings decide transparency for every dialog, and the owner window follows the dialog while it
 * moves.
 */
using System;
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared.Dialogs;
using valviRel.UI.Shared.Utils;
using Valvirel.Library.Extensions;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;
using Serilog;

namespace valviRel.UI
{
    /// <summary>
    /// Stateless factory: every Create call returns a fresh DialogService bound to the given window
    /// and settings.
    /// </summary>
    public class DialogServiceFactory : IDialogServiceFactory
    {
        public IDialogService Create(MetroWindow window, ISettingsService settingsService)
        {
            return new DialogService(window, settingsService);
        }

        /// <summary>
        /// Bound to one owner window for its lifetime, and every modal dialog it shows is owned by
        /// that window.
        /// </summary>
        private class DialogService : IDialogService
        {
            private readonly MetroWindow _window;
            private readonly ISettingsService _settingsService;

            /// <summary>
            /// Starts true and turns false for good once the owner window raises Closed. Every
            /// modal path checks it through _CanShowDialog before showing anything.
            /// </summary>
            private bool _canShowDialog = true;

            public DialogService(MetroWindow window, ISettingsService settingsService)
            {
                _window = window;
                _settingsService = settingsService;
                // Lets the service learn that the owner has closed without being told. The handler
                // then removes itself, so the window no longer references the service.
                _window.Closed += _OnWindowClosed;
            }

            private void _OnWindowClosed(object sender, EventArgs e)
            {
                _canShowDialog = false;
                _window.Closed -= _OnWindowClosed;
            }

            /// <summary>
            /// Returns the pressed button's result. It returns Canceled when the owner is closed or
            /// the view model ends with no result, and the callback's value if an exception reaches
            /// the catch.
            /// </summary>
            public async Task<MessageDialogResult> CreateMessageDialog(string title, string message, MessageDialogStyle style,
                                                                       Func<Exception, MessageDialogResult> onExceptionDefaultResult,
                                                                       MetroDialogSettings dialogSettings = null)
            {
                // Yield makes the method hand an incomplete task back to its caller at once; the
                // dialog is then shown from the continuation.
                await Task.Yield();

                var result = MessageDialogResult.Canceled;
                if (!_CanShowDialog())
                    return result;

                try
                {
                    // A default settings object supplies the button texts when the caller passes
                    // none.
                    dialogSettings ??= new MetroDialogSettings();

                    // Affirmative style leaves the secondary text null; any other style takes the
                    // negative button text from the settings.
                    var vm = new MessageDialogViewModel(title, message, dialogSettings.AffirmativeButtonText)
                    {
                        SecondaryButtonText = (style == MessageDialogStyle.Affirmative) ? null : dialogSettings.NegativeButtonText
                    };

                    // The view model is built outside the factory so its Result can be read
                    // afterwards. Reading it right after this call relies on the dialog running
                    // modally until it closes. No onClose is passed and topmost is false.
                    _CreateAndShowModalDialogImpl(title, _ => vm, null, false, _GetAllowsTransparency());

                    // A null Result keeps the Canceled default.
                    if (vm.Result != null)
                        result = vm.Result.Value;
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"{_window.Title}: CreateMessageDialog: {title} {message} {style}", title, message, style);
                    // The caller decides the result on failure and gets the exception, so it can
                    // choose per case.
                    result = onExceptionDefaultResult.Invoke(ex);
                }

                return result;
            }

            private bool _GetAllowsTransparency()
            {
                // Transparency is on unless the DisableTransparencyInDesktop feature
                // flag is enabled.
                return !_settingsService.GetAppSettings().IsFeatureEnabled(valviRel.Shared.Constants.FeatureName.DisableTransparencyInDesktop);
            }

            /// <summary>
            /// Turns CreateAndShowModalDialog into a task. The view model factory receives a
            /// callback that completes the task with the given value and closes the dialog, so the
            /// awaited result is whatever value the view model passes to that callback.
            /// </summary>
            public async Task<TResult> CreateCustomDialog<TResult, TViewModel>(string name, Func<Action<TResult>, TViewModel> fnCreateViewModel,
                                                                               Action onClose = null, bool topmost = false)
                where TViewModel : ViewModelBase
            {
                var completionSource = new TaskCompletionSource<TResult>();

                // The name passed here is used only in the failure log text.
                CreateAndShowModalDialog<TViewModel>(name, customDialog =>
                                                                                   fnCreateViewModel(result =>
                                                                                                     {
                                                                                                         // SetResult runs before Close, so the result is
                                                                                                         // already set when the dialog's Closed handlers
                                                                                                         // (onClose, wrapper disposal) run. A second call of
                                                                                                         // the callback would make SetResult throw, because
                                                                                                         // the task is already completed.
                                                                                                         completionSource.SetResult(result);
                                                                                                         customDialog.Close();
                                                                                                     }),
                                                     onClose, topmost);

                return await completionSource.Task;
            }

            public ImmutableArray<string> GetFilePathsFromOpenFileDialog()
            {
                // The same picker with no filters, so the Filter property is left unset.
                return GetFilePathsFromOpenFileDialog(ImmutableArray<DialogFilter>.Empty);
            }

            public ImmutableArray<string> GetFilePathsFromOpenFileDialog(ImmutableArray<DialogFilter> allowedExtensions)
            {
                return PerformSafe.PerformWithDefault(
                    () =>
                                     {
                                         OpenFileDialog openFileDialog = new()
                                         {
                                             Multiselect = true
                                         };

                                         // The filters' string forms are joined with '|' in the
                                         // order given; an empty array leaves Filter untouched.
                                         if (allowedExtensions.Length > 0)
                                             openFileDialog.Filter = string.Join("|", allowedExtensions);

                                         // ShowDialog returns bool?. Both false and null give an
                                         // empty array, and only true returns the chosen paths,
                                         // which can be several because Multiselect is on.
                                         return openFileDialog.ShowDialog(_window) != true
                                                    ? ImmutableArray<string>.Empty
                                                    : ImmutableArray.CreateRange(openFileDialog.FileNames);
                                     },
                    ImmutableArray<string>.Empty,
                    "Error occurred in OpenFileDialog");
            }

            /// <summary>
            /// Does nothing once the owner has closed; otherwise it shows a new dialog whose view
            /// model the caller builds from the dialog window. onClose is wrapped so the helper
            /// always gets a non-null action, even when none is given.
            /// </summary>
            public void CreateAndShowModalDialog<T>(string name, Func<CustomDialog, T> fnCreateViewModel, Action onClose = null,
                                                    bool topmost = false)
                where T : ViewModelBase
            {
                if (!_CanShowDialog())
                    return;

                _CreateAndShowModalDialogImpl(name, fnCreateViewModel, () => onClose?.Invoke(), topmost, _GetAllowsTransparency());
            }

            /// <summary>
            /// Hosts a view the caller already holds. The view is added to the dialog's content
            /// panel before the view model is fetched, and on close it is removed from that panel.
            /// This lets the same instance be placed under another parent later, since a WPF
            /// element can have only one logical parent.
            /// </summary>
            public void CreateAndShowExistingViewInModalDialog<V, M>(string name, V view, Func<CustomDialog, M> fnGetViewModel,
                                                                     Action onClose = null, bool topmost = false)
                where V : FrameworkElement
                where M : ViewModelBase
            {
                if (!_CanShowDialog())
                    return;

                _CreateAndShowModalDialogImpl(name, window =>
                                                    {
                                                        window.DialogContent.Children.Add(view);
                                                        return fnGetViewModel(window);
                                                    },
                                              onClose: () =>
                                                       {
                                                           // Detaching runs before the caller's onClose, so the
                                                           // view is already free when that callback runs.
                                                           _DetachViewSafe(view);
                                                           onClose?.Invoke();
                                                       },
                                              topmost: topmost,
                                              allowsTransparency: _GetAllowsTransparency(),
                                              useExistingView: true);
            }

            /// <summary>
            /// Shared by every dialog path. Building and showing run inside PerformSafe.Action with
            /// a message that names the dialog. When onOpen is given, it receives the milliseconds
            /// from SourceInitialized to ContentRendered.
            /// </summary>
            private void _CreateAndShowModalDialogImpl<T>(string name, Func<CustomDialog, T> fnCreateViewModel, Action onClose, bool topmost,
                                                          bool allowsTransparency, bool useExistingView = false,
                                                          Action<double> onOpen = null)
                where T : ViewModelBase
            {
                void _ShowDialog()
                {
                    // The dialog starts with the owner's exact bounds, so it overlays the owner
                    // window.
                    var window = new CustomDialog
                    {
                        Owner = _window,
                        Top = _window.Top,
                        Left = _window.Left,
                        Height = _window.Height,
                        Width = _window.Width,
                        AllowsTransparency = allowsTransparency
                    };

                    // The factory gets the dialog window before DataContext is set, so it can add
                    // content to it or capture it to close it later.
                    var viewModel = fnCreateViewModel(window);
                    var wrapperModel = new CustomDialogViewModel(viewModel, topmost, useExistingView, allowsTransparency);
                    window.DataContext = wrapperModel;

                    // Moving the dialog moves the owner with it: each LocationChanged copies the
                    // dialog's bounds back onto the owner, keeping both aligned.
                    window.LocationChanged += (_, _) =>
                                              {
                                                  _window.Top = window.Top;
                                                  _window.Left = window.Left;
                                                  _window.Height = window.Height;
                                                  _window.Width = window.Width;
                                              };

                    // onClose runs before the wrapper view model is disposed, so callbacks still
                    // see an undisposed wrapper.
                    window.Closed += (_, _) =>
                                     {
                                         onClose?.Invoke();
                                         wrapperModel.Dispose();
                                     };

                    var sw = new System.Diagnostics.Stopwatch();

                    // Timing starts once the native window source exists and is read at first
                    // render; Reset then stops and zeroes the stopwatch after that report.
                    window.SourceInitialized += (_, _) => sw.Start();
                    window.ContentRendered += (_, _) =>
                                              {
                                                  onOpen?.Invoke(sw.Elapsed.TotalMilliseconds);
                                                  sw.Reset();
                                              };

                    window.ShowDialog();
                }

                PerformSafe.Action(_ShowDialog, $"Failed attempt to create custom dialog: {name}");
            }

            /// <summary>
            /// Logs at Information level each time a closed owner blocks a dialog, then returns the
            /// flag.
            /// </summary>
            private bool _CanShowDialog()
            {
                if (!_canShowDialog)
                {
                    Log.Information("Attempted to open dialog for window that has been closed '{DialogTitle}'", _window.Title);
                }

                return _canShowDialog;
            }

            /// <summary>
            /// Works like CreateMessageDialog but also returns the other-label text. That text
            /// stays empty whenever Result stays null, the owner is closed or the catch runs.
            /// </summary>
            public async Task<(MessageDialogResult, string)> CreateConversationOtherLabelMessageDialog(string title, MessageDialogStyle style,
                                                                                                       Func<Exception, MessageDialogResult>
                                                                                                           onExceptionDefaultResult,
                                                                                                       MetroDialogSettings dialogSettings = null)
            {
                await Task.Yield();

                var result = MessageDialogResult.Canceled;
                var otherLabelText = string.Empty;

                if (!_CanShowDialog())
                    return (result, otherLabelText);

                try
                {
                    dialogSettings ??= new MetroDialogSettings();

                    var vm = new ConversationOtherLabelViewModel(title, dialogSettings.AffirmativeButtonText)
                    {
                        SecondaryButtonText = (style == MessageDialogStyle.Affirmative) ? null : dialogSettings.NegativeButtonText
                    };

                    _CreateAndShowModalDialogImpl(title, _ => vm, null, false, _GetAllowsTransparency());

                    if (vm.Result != null)
                    {
                        result = vm.Result.Value;
                        otherLabelText = vm.OtherLabelText;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, $"{_window.Title}: CreateConversationOtherLabelMessageDialog: {title}  {style}", title, style);
                    result = onExceptionDefaultResult.Invoke(ex);
                }

                return (result, otherLabelText);
            }

            /// <summary>
            /// Removes the view only when its parent is a Panel that still lists it; a null view or
            /// a parent that is not a Panel is left alone. The lock is taken on the collection's
            /// SyncRoot.
            /// </summary>
            private void _DetachViewSafe<V>(V view)
                where V : FrameworkElement
            {
                if (view?.Parent is Panel parentPanel)
                    lock (parentPanel.Children.SyncRoot)
                        if (parentPanel.Children.Contains(view))
                            parentPanel.Children.Remove(view);
            }
        }
    }
}
