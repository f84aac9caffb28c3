/*
 * Drives a template picker made of a search text box over a popup list of templates, with the view
 * model taken from DataContext. The constructor handles focus colouring and icon clicks.
 * OnApplyTemplate adds key handling and list clicks, and the Loaded callback adds list scrolling,
 * popup docking, popup width and parent-window handlers. Every subscription is registered with the
 * one shared TrackedObservables. Keyboard navigation funnels into _OnPreviewKeyDown, which moves
 * focus between the text box and the list and runs view-model commands. Because DataContext can
 * change, the view model is re-read on each use and null-checked.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;
using valviRel.UI.Shared;
using DynamicData;
using Valvirel.Library.Extensions.Reactive;

namespace valviRel.UI.MessagePatient.Compose
{
    public partial class MessageTemplateSelectorComposeView
    {
        /// <summary>
        /// Held in a field so the same delegate added with AddHandler in OnApplyTemplate can be
        /// removed on unload; removing a new lambda would leave the original attached.
        /// </summary>
        private readonly RoutedEventHandler _textBoxHandler;
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        private readonly AnalyticsComposeTracker _composeTracker = DesktopAnalytics.Tracker.Compose();
        private readonly AnalyticsTemplateTracker _templateTracker = DesktopAnalytics.Tracker.Templates();

        public MessageTemplateSelectorComposeView()
        {
            InitializeComponent();
            _textBoxHandler = (sender, args) => { TextBox.SelectAll(); };

            _trackedObservables.RegisterOnLoaded(this, _Loaded);
            _trackedObservables.BindDisposeOnUnloaded(this, () => this.RemoveHandler(GotFocusEvent, _textBoxHandler));

            _trackedObservables
                .SubscribeAndRegister<DependencyPropertyChangedEventHandler, DependencyPropertyChangedEventArgs>(
                    e => TextBox.IsKeyboardFocusedChanged += e,
                    e => TextBox.IsKeyboardFocusedChanged -= e,
                    e =>
                    {
                        if (e.Sender is TextBox textBox)
                        {
                            // Focused text is drawn in Stone and unfocused text in Metal; a
                            // NewValue that is not a bool counts as unfocused.
                            textBox.Foreground = e.EventArgs.NewValue is bool hasFocus && hasFocus
                                ? BrushesHelper.GreyScale.Stone
                                : BrushesHelper.GreyScale.Metal;
                        }
                    });

            // Clicking the search or chevron icon opens the popup; if it is already open nothing
            // happens.
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(e => SearchIcon.PreviewMouseDown += e, e => SearchIcon.PreviewMouseDown -= e, e =>
            {
                _OnFocusForcePopupOpen();
            });

            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(e => ChevronIcon.PreviewMouseDown += e, e => ChevronIcon.PreviewMouseDown -= e, e =>
            {
                _OnFocusForcePopupOpen();
            });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _trackedObservables
                .SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(e => PreviewKeyDown += e, e => PreviewKeyDown -= e, e =>
                {
                    _OnPreviewKeyDown(e.EventArgs);
                });

            // The async handler runs on the scheduler for the dispatcher current at this call, so
            // its continuation after ShouldApplyTemplate can touch the list and view model.
            _trackedObservables
                .SubscribeAsyncAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(e => TemplatesList.PreviewMouseDown += e, e => TemplatesList.PreviewMouseDown -= e, e =>
                {
                    return _ItemList_MouseDown(e.EventArgs);
                }, DispatcherScheduler.Current);

            // GotFocusEvent is routed, so focus landing on this control or any element inside it
            // selects all of the text box's text.
            AddHandler(GotFocusEvent, _textBoxHandler);
        }

        private void _Loaded()
        {
            _trackedObservables
                .SubscribeAndRegister<SizeChangedEventHandler, SizeChangedEventArgs>(e => this.TemplatesList.SizeChanged += e, e => this.TemplatesList.SizeChanged -= e, _ =>
            {
                // The guard avoids indexing Items[0] on an empty list whenever the list is
                // resized.
                if (this.TemplatesList.Items.Count > 0)
                {
                    this.TemplatesList.ScrollIntoView(this.TemplatesList.Items[0]);
                }
            });

            ViewHelpers.DockPopupToWindow(Popup, _trackedObservables);

            _trackedObservables.SubscribeAndRegister<EventHandler, EventArgs>(e => LayoutUpdated += e, e => LayoutUpdated -= e, _ =>
            {
                var viewModel = _ViewModel;
                if (viewModel == null) return;
                // Keeps the popup as wide as the control minus two but never below the minimum:
                // ActualWidth 300 gives 298, but with PopupMinWidth 320 it gives 320.
                viewModel.PopupWidth = Math.Max(viewModel.PopupMinWidth, ActualWidth - 2);
            });

            // The predicate reports whether the pointer is over the popup, the text box or either
            // button, and _ClosePopup is the close action; the last callback gets the parent
            // window and popup to add window-level handlers.
            this.ParentWindowPopupHandler(_trackedObservables, Popup, () => Popup.IsMouseOver || TextBox.IsMouseOver || RemoveButton.IsMouseOver || BrowseButton.IsMouseOver, _ClosePopup, (wind, pop) =>
            {
                _trackedObservables.SubscribeAndRegister<MouseWheelEventHandler, MouseWheelEventArgs>(e => wind.PreviewMouseWheel += e, e => wind.PreviewMouseWheel -= e, e =>
                {
                    // While the popup is open, wheel events outside it are marked handled so the
                    // window behind does not scroll.
                    if (pop.IsOpen && pop.IsMouseOver == false)
                    {
                        e.EventArgs.Handled = true;
                    }
                });

                // Window-level keys reach the same navigation logic only while the popup is open.
                _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(e => wind.PreviewKeyDown += e, e => wind.PreviewKeyDown -= e, e =>
                {
                    if (pop.IsOpen)
                    {
                        _OnPreviewKeyDown(e.EventArgs);
                    }
                });
            });
        }

        /// <summary>
        /// OriginalSource tells whether the key came from the text box itself or from a list item.
        /// </summary>
        private void _OnPreviewKeyDown(KeyEventArgs e)
        {
            var focusedElIsTextBox = e.OriginalSource.Equals(TextBox);
            var focusedElIsListBoxItem = e.OriginalSource is ListBoxItem;

            switch (e.Key)
            {
                // Return only applies a template when a list item has focus and something is
                // selected.
                case Key.Return when focusedElIsListBoxItem && TemplatesList.SelectedIndex >= 0:
                    _ViewModel?.EnterCommand.Execute(null);
                    e.Handled = true;
                    _ClosePopup();
                    break;

                case Key.Escape:
                    _ClosePopup();
                    TextBox.Focus();
                    break;

                case Key.Tab:
                    // Shift+Tab only closes the popup and moves up; the list-item and text-box
                    // checks below are for Tab alone.
                    if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                    {
                        _ClosePopup();
                        _ViewModel?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                    }
                    else if (focusedElIsListBoxItem && TemplatesList.SelectedIndex >= 0)
                    {
                        _ClosePopup();
                        _ViewModel?.EnterCommand.Execute(null);
                        e.Handled = true;
                    }
                    else if (focusedElIsTextBox)
                    {
                        _ClosePopup();
                    }
                    break;

                // This case comes before the text-box Down case, so with the popup open and items
                // present, Down from the text box enters the list; Down on the last item (e.g.
                // index 4 of 5) wraps to the first enabled item.
                case Key.Down when focusedElIsListBoxItem == false && TemplatesList.Items.Count > 0 && _PopupIsOpen() ||
                                   focusedElIsListBoxItem && _IsFinalListItemSelected() && _PopupIsOpen():
                    //MoveDown from search, move focus to focus first on item with or without filter - in which case don't allow focus on disabled item
                    TemplatesList.Focus();

                    var indexOfFirstEnabled = TemplatesList.Items.FindFirstEnabledIndex();

                    // FindFirstEnabledIndex gives null when no item is enabled; focus still moves
                    // to the list but nothing is selected.
                    if (indexOfFirstEnabled != null)
                    {
                        AutoCompleteTextBoxHelpers.SetItem(indexOfFirstEnabled.Value, TemplatesList);
                    }

                    e.Handled = true;
                    break;

                // Reached only when the popup is closed or the list is empty, so Down then goes to
                // the view model instead.
                case Key.Down when focusedElIsTextBox:
                    _ViewModel?.MoveDownCommand.Execute(null);
                    e.Handled = true;
                    break;

                // Up on the first item returns to the text box with the caret after the last
                // character.
                case Key.Up when focusedElIsListBoxItem && TemplatesList.SelectedIndex == 0:
                    _ClosePopup();
                    TextBox.Focus();
                    TextBox.CaretIndex = TextBox.Text.Length;
                    e.Handled = true;
                    break;

                case Key.Up when focusedElIsTextBox:
                    _ClosePopup();
                    _ViewModel?.MoveUpCommand.Execute(null);
                    e.Handled = true;
                    break;

                // Backspace deletes the whole selection only when the caret sits at position 0
                // with nothing selected, so ordinary editing of the text is unaffected.
                case Key.Back when focusedElIsTextBox && TextBox.SelectionStart == 0 && TextBox.SelectionLength == 0:
                    _ViewModel?.DeleteCommand.Execute(null);
                    e.Handled = true;
                    break;
            }
        }

        private bool _IsFinalListItemSelected()
        {
            // The Count check matters: an empty list has SelectedIndex -1 and Count - 1 is also
            // -1, which would otherwise read as true.
            return TemplatesList.Items.Count > 0 && TemplatesList.SelectedIndex == TemplatesList.Items.Count - 1;
        }

        private bool _PopupIsOpen()
        {
            // A missing view model counts as a closed popup.
            return _ViewModel?.IsPopupOpen  ?? false;
        }

        private void _ClosePopup()
        {
            // The popup is closed only when the view model marks it as opened without the browser;
            // otherwise it stays open. Comparing to true also covers a null view model.
            if (_ViewModel?.IsPopupOpenWithoutBrowser == true)
            {
                _ViewModel?.ClosePopup();
            }
        }

        /// <summary>
        /// Cast on every access, so a DataContext of another type yields null instead of throwing.
        /// </summary>
        private MessageTemplateSelectorComposeViewModel _ViewModel => DataContext as MessageTemplateSelectorComposeViewModel;

        private async Task _ItemList_MouseDown(MouseButtonEventArgs e)
        {
            // Ignore clicks occurring on italic template naming convention text (currently)
            if (e.OriginalSource is Run)
            {
                return;
            }

            // Use `OriginalSource` instead of `Source` to prevent targeting the scrollview which is the default `Source` object
            if (!(e.OriginalSource is FrameworkElement fe))
            {
                return;
            }

            // Sometimes in templates the re-sizing causes the entry to be unhittable which trips us up, so don't handle it in those cases
            if (!(fe.DataContext is MessageTemplateComposeItemViewModel mtsi) || _ViewModel == null)
            {
                return;
            }

            // The clicked item is captured before the await and the popup closes first; the item
            // is selected and applied only when ShouldApplyTemplate returns true.
            _ClosePopup();
            if (await _ViewModel.ShouldApplyTemplate())
            {
                _ViewModel.SelectedItem = mtsi;
                _ViewModel.EnterCommand.Execute(null);
            }
        }

        private void SearchBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            _OnFocusForcePopupOpen();
        }

        /// <summary>
        /// Besides opening the popup, a mouse press also notifies the view model.
        /// </summary>
        private void SearchBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            _OnFocusForcePopupOpen();
            _ViewModel?.OnSearchBoxMouseDown();
        }

        private void _OnFocusForcePopupOpen()
        {
            // The view model is read once up front so the null check and the calls act on the same
            // instance.
            var viewmodel = _ViewModel;

            if (viewmodel == null)
            {
                return;
            }
            
            if (!viewmodel.IsPopupOpen)
            {
                if (_ViewModel != null)
                {
                    // Opening is tracked once, then the popup opens with empty search text and is
                    // marked as opened without the browser, which _ClosePopup needs before it will
                    // close it.
                    _templateTracker.TrackOpenedTemplateSelector(AnalyticPropertyValue.ProductOrigin.Chain);
                    _ViewModel.OpenPopupAndSetText(String.Empty);
                    _ViewModel.IsPopupOpenWithoutBrowser = true;
                }

                // Raises a text change so the list refreshes after the popup opens.
                viewmodel.TriggerTextChange();            
            }
        }

        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Passes the key along with the modifier keys held at that moment.
            _ViewModel?.OnSearchBoxKeyDown(e.Key, Keyboard.Modifiers);
        }

        private void Popup_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // Marking mouse-up as handled stops it bubbling past the popup to the elements that
            // contain it.
            e.Handled = true;         
        }
    }
}
