/*
 * Drives the keyboard, mouse and focus behaviour of an autocomplete search box with a popup list,
 * forwarding user intent to the view model found in DataContext. Event subscriptions are made in
 * two phases: OnApplyTemplate hooks this control's key events, the list's mouse and selection
 * events, and a select-all-on-focus handler. On Loaded, it takes over the text box's clear button,
 * docks the popup, watches the model's popup state, and hooks the parent window's wheel and key
 * events. All of these go through one shared TrackedObservables instance, and the focus handler is
 * removed on Unloaded.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.SyneNor
{
    public partial class SyneNorView : UserControl
    {
        /// <summary>
        /// Shared tracker that every event subscription in this view is registered with, and that
        /// runs the unload cleanup.
        /// </summary>
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        /// <summary>
        /// Kept in a field so the exact same delegate can be removed on Unloaded. A fresh lambda
        /// would not match the one that was added.
        /// </summary>
        private readonly RoutedEventHandler _textBoxHandler;

        public SyneNorView()
        {
            InitializeComponent();
            // Any GotFocus that bubbles up to this control selects the whole search text.
            _textBoxHandler = (sender, args) => TextBox.SelectAll();
            _trackedObservables.RegisterOnLoaded(this, _Loaded);
            _trackedObservables.BindDisposeOnUnloaded(this, () => { this.RemoveHandler(GotFocusEvent, _textBoxHandler); });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                e => PreviewKeyDown += e,
                e => PreviewKeyDown -= e,
                e => _OnPreviewKeyDown(e.EventArgs)
            );
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                e => DynamicItemList.PreviewMouseDown += e,
                e => DynamicItemList.PreviewMouseDown -= e,
                e => ItemList_MouseDown(e.EventArgs, DynamicItemList)
            );
            _trackedObservables.SubscribeAndRegister<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                e => DynamicItemList.SelectionChanged += e,
                e => DynamicItemList.SelectionChanged -= e,
                e => ItemList_SelectionChanged(e.EventArgs, DynamicItemList)
            );

            // Added with AddHandler on the routed GotFocus event, so focus landing on any child
            // also triggers the select-all.
            this.AddHandler(GotFocusEvent, _textBoxHandler);
        }

        private void _Loaded()
        {
            // The first Button found inside the text box's visual tree is treated as its clear
            // button. If there is none, the clear-button steps are skipped.
            var clearButton = UIHelpers.FindFirstChild<Button>(TextBox);
            if (clearButton != null)
            {
                // Existing click handlers are stripped first so only the handler subscribed below
                // reacts to a click.
                UIHelpers.RemoveRoutedEventHandlers(clearButton, ButtonBase.ClickEvent);
            }

            if (clearButton != null)
            _trackedObservables.SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(
                e => clearButton.Click += e,
                e => clearButton.Click -= e,
                ep =>
                {
                    _ViewModel?.DeleteItem();
                    // Need to handle this event as clicking on the clear button moves focus back to the text box and makes the caret jump to 0.
                    ep.EventArgs.Handled = true;
                }
            );

            ViewHelpers.DockPopupToWindow(Popup, _trackedObservables);
            // The model is captured once at load time. The PropertyChanged subscription stays
            // bound to this instance.
            var model = _ViewModel;
            if (model != null)
                _trackedObservables.SubscribeAndRegister<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                    e => model.PropertyChanged += e,
                    e => model.PropertyChanged -= e,
                    args =>
                    {
                        // Only the transition to an open popup moves the caret. For example, text
                        // "abc" puts the caret at 3.
                        if (args.EventArgs.PropertyName == nameof(model.IsPopupOpen) && model.IsPopupOpen)
                        {
                            TextBox.CaretIndex = TextBox.Text.Length;
                        }
                    });

            // The popup is closed when a click lands outside both the popup and the text box. The
            // callback receives the parent window and popup so window-level handlers can be added.
            ViewHelpers.ParentWindowPopupHandler(this, _trackedObservables, Popup, fnIsMouseOverTargetArea: () => Popup.IsMouseOver || TextBox.IsMouseOver, _ClosePopup,
                (wind, pop) =>
                {
                    // stops scroll propagation after user wheels over the popup
                    _trackedObservables.SubscribeAndRegister<MouseWheelEventHandler, MouseWheelEventArgs>(
                        h => wind.PreviewMouseWheel += h,
                        h => wind.PreviewMouseWheel -= h,
                        e =>
                        {
                            // Wheel events over the window are swallowed while the popup is open,
                            // unless the pointer is over the popup itself.
                            if (pop.IsOpen && !pop.IsMouseOver)
                                e.EventArgs.Handled = true;
                        }
                    );

                    // handles keydown events occuring in the search box prior to reaching the searchbox itself.
                    _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                        h => wind.PreviewKeyDown += h,
                        h => wind.PreviewKeyDown -= h,
                        e =>
                        {
                            // Window-level key presses are forwarded only while the popup is open.
                            // The window's PreviewKeyDown tunnels before this control's own
                            // handler.
                            if (pop.IsOpen)
                            {
                                _OnPreviewKeyDown(e.EventArgs);
                            }
                        }
                    );
                }
            );
        }


        private void _OnPreviewKeyDown(KeyEventArgs e)
        {
            // The source decides the branch: text box presses edit or move through the model,
            // while list-item presses navigate within the popup.
            bool isTextBox = e.OriginalSource.Equals(TextBox);
            bool isListItem = e.OriginalSource is ListBoxItem;
            switch (e.Key)
            {
                case Key.Escape:
                {
                    _ClosePopup();
                    TextBox.Focus();
                    break;
                }
                case Key.Tab:
                {
                    // Shift+Tab closes the popup and moves up through the model. It is marked
                    // handled, so default focus traversal does not also run.
                    if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                    {
                        // shift tab press both in listitems and texybox
                        _ClosePopup();
                        _ViewModel?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                    }
                    else if (isListItem && DynamicItemList.SelectedIndex >= 0)
                    {
                        // Plain Tab on a list item with a selection commits that item.
                        _ClosePopup();
                        _ViewModel?.EnterCommand.Execute(null);
                        e.Handled = true;
                    }
                    else if (isTextBox)
                    {
                        // Plain Tab from the text box only closes the popup. It is left unhandled,
                        // so focus still moves on normally.
                        _ClosePopup();
                    }
                    break;
                }
                case Key.Down:
                {
                    // Because && binds tighter than ||, there are two cases: Down from outside the
                    // list with items present, or Down on the last list item. Both need the popup
                    // open, and both jump to the first enabled item, so the list wraps around.
                    if (!isListItem && DynamicItemList.Items.Count > 0 && _PopupIsOpen() ||
                        isListItem && _IsFinalListItemSelected() && _PopupIsOpen())
                    {
                        DynamicItemList.Focus();
                        // If no item is enabled, the list still takes focus but nothing is
                        // selected.
                        var index = AutoCompleteTextBoxHelpers.FindFirstEnabledIndex(DynamicItemList.Items);
                        if (index.HasValue)
                        {
                            AutoCompleteTextBoxHelpers.SetItem(index.Value, DynamicItemList);
                        }
                        e.Handled = true;
                    }
                    else if (isTextBox)
                    {
                        // With the popup closed or the list empty, Down in the text box is passed
                        // to the model instead.
                        _ViewModel?.MoveDownCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;
                }
                case Key.Up:
                {
                    // Up on the first item (index 0) leaves the list and puts the caret at the end
                    // of the text.
                    if (isListItem && DynamicItemList.SelectedIndex == 0)
                    {
                        _ClosePopup();
                        TextBox.Focus();
                        TextBox.CaretIndex = TextBox.Text.Length;
                        e.Handled = true;
                    }
                    else if (isTextBox)
                    {
                        _ClosePopup();
                        _ViewModel?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;
                }
                case Key.Back:
                {
                    // Backspace with the caret at position 0 and nothing selected has no text to
                    // delete, so it goes to the model's delete command.
                    if (isTextBox && TextBox.SelectionStart == 0 && TextBox.SelectionLength == 0)
                    {
                        _ViewModel?.DeleteCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;
                }
            }
        }

        private bool _IsFinalListItemSelected()
        {
            // The Count guard matters: on an empty list, SelectedIndex -1 would equal Count - 1 =
            // -1.
            return DynamicItemList.Items.Count > 0 && DynamicItemList.SelectedIndex == (DynamicItemList.Items.Count - 1);
        }

        private bool _PopupIsOpen()
        {
            // With no compatible view model in DataContext, the popup counts as closed.
            return _ViewModel?.IsPopupOpen ?? false;
        }

        private void _ClosePopup()
        {
            _ViewModel?.ClosePopup();
        }

        /// <summary>
        /// Read on every use, so a DataContext change takes effect immediately. A missing or
        /// mismatched DataContext turns every model call into a no-op.
        /// </summary>
        private IAutoCompleteTextBoxViewModel? _ViewModel => DataContext as IAutoCompleteTextBoxViewModel;


        private void ItemList_MouseDown(MouseButtonEventArgs e, ListBox itemList)
        {
            // Only clicks whose source element is bound to an ItemWithIsEnabled are handled.
            // Clicks on other parts of the list fall through.
            if (e.OriginalSource is FrameworkElement originalSource &&
                originalSource.DataContext is ItemWithIsEnabled item)
            {
                var itemIndex = AutoCompleteTextBoxHelpers.GetSelectedItem(item, itemList);
                // A null result means the clicked item could not be resolved in the list, so
                // nothing is selected or reported.
                if (itemIndex == null)
                    return;

                // the reason we need to do this here and not on the observables is because we need to set the item
                // before _ClosePopup() is called in ViewModel.OnItemMouseDown()
                AutoCompleteTextBoxHelpers.SetItem(itemIndex.Index, itemList);
                var valueItem = (DescribedItem)itemIndex.Item; // view won't show ItemWithIsEnabled if it is a radiobutton
                _ViewModel?.OnItemMouseDown(valueItem.Description);
            }
        }

        private void ItemList_SelectionChanged(SelectionChangedEventArgs e, ListBox itemList)
        {
            // Only a selection made by a mouse click commits, so the arrow keys can move through
            // the list and Tab commits the item reached; clearing the selection does nothing.
            if (itemList.SelectedItem != null && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                // The left button check separates mouse selections from keyboard ones.
                _ViewModel?.EnterCommand.Execute(null);
            }
        }

        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            var focusManager = _ViewModel?.FocusManager;
            // The flag is written only when it is false, so repeated focus events do not set it
            // again.
            if (focusManager != null && !focusManager.IsFocused)
            {
                focusManager.IsFocused = true;
            }
        }

        private void SearchBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Opening on focus is delegated to the shared helper, which receives the model
            // (possibly null).
            AutoCompleteTextBoxHelpers.OnFocusForcePopupOpen(_ViewModel);
        }

        private void SearchBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AutoCompleteTextBoxHelpers.SearchBox_OnPreviewMouseDown(_ViewModel);
        }

        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Each key press is forwarded together with the current modifier state, e.g. Ctrl held
            // while pressing a key.
            _ViewModel?.OnSearchBoxKeyDown(e.Key, Keyboard.Modifiers);
        }

        private void Popup_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            // prevent clicking on the popup from changing focus, which closes the popup in other parts of the code
            // this is for the mouse up event, so it has been broken down into using on mouse down for the list box items
            e.Handled = true;
        }
    }
}
