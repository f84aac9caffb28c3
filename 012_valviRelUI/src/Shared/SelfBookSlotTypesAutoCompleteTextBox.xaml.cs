/*
 * Code-behind for an autocomplete text box that picks self-book slot types. It drives a popup list
 * through an IAutoCompleteTextBoxViewModel of SearchableMenuItemViewModel taken from DataContext.
 * Key and mouse input on TextBox and DynamicItemList is turned into view-model commands, and when
 * the popup closes Text is reset from the slot type selected in an enclosing
 * SelfBookSetupPopupView. Subscriptions are registered with a TrackedObservables instance, and the
 * unload action given to it removes the GotFocus handler. On load the control docks the popup to
 * the window, keeps the popup width in step with its own width and hooks window wheel and key
 * events while the popup is open.
 */
using System;
using System.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using valviRel.UI.MessagePatient;

namespace valviRel.UI.Shared
{
    public partial class SelfBookSlotTypesAutoCompleteTextBox : UserControl
    {
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();
        private readonly RoutedEventHandler _textBoxHandler;

        public SelfBookSlotTypesAutoCompleteTextBox()
        {
            InitializeComponent();
            // The delegate is kept in a field so the same instance can be removed on unload.
            // GotFocus bubbles, so focus landing on any element inside this control, the list
            // included, selects all text in TextBox.
            _textBoxHandler = (object sender, RoutedEventArgs args) => { TextBox.SelectAll(); };
            _trackedObservables.RegisterOnLoaded(this, _Loaded);
            _trackedObservables.BindDisposeOnUnloaded(this, () => { RemoveHandler(GotFocusEvent, _textBoxHandler); });
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                e => PreviewKeyDown += e,
                e => PreviewKeyDown -= e,
                e => _OnPreviewKeyDown(e.EventArgs)
            );
            // The tunnelling preview event lets ItemList_MouseDown run before the ListBox handles
            // the click itself.
            _trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                e => DynamicItemList.PreviewMouseDown += e,
                e => DynamicItemList.PreviewMouseDown -= e,
                e => ItemList_MouseDown(e.EventArgs, DynamicItemList)
            );
            this.AddHandler(GotFocusEvent, _textBoxHandler);
        }

        private void _Loaded()
        {
            ViewHelpers.DockPopupToWindow(Popup, _trackedObservables);
            _trackedObservables.SubscribeAndRegister<EventHandler, EventArgs>(
                e => LayoutUpdated += e,
                e => LayoutUpdated -= e,
                _ =>
                {
                    var viewModel = _GetViewModel();
                    if (viewModel is null)
                        return;

                    // The width follows the control's actual width minus 2, but never drops below
                    // PopupMinWidth: a 300-wide control with a minimum of 200 gives 298, and a
                    // 150-wide one gives 200.
                    viewModel.PopupWidth = Math.Max(viewModel.PopupMinWidth, ActualWidth - 2);
                }
            );

            var model = _GetViewModel();
            // This hook is added only if DataContext already holds the view model when Loaded
            // runs.
            if (model != null)
            {
                _trackedObservables.SubscribeAndRegister<System.ComponentModel.PropertyChangedEventHandler,System.ComponentModel.PropertyChangedEventArgs>(
                    e => model.PropertyChanged += e,
                    e => model.PropertyChanged -= e,
                    args =>
                    {
                        // When the popup opens, the caret moves to the end of the text so that
                        // typing carries on after it.
                        if (args.EventArgs.PropertyName == nameof(model.IsPopupOpen) && model.IsPopupOpen)
                        {
                            TextBox.CaretIndex = TextBox.Text.Length;
                        }
                    }
                );
            }
            
            // The popup counts as in use while the mouse is over it or over the text box;
            // _ClosePopup is passed as the close action.
            ViewHelpers.ParentWindowPopupHandler(this, _trackedObservables, Popup,
                () => Popup.IsMouseOver || TextBox.IsMouseOver,
                _ClosePopup,
                (wind, pop) =>
                {
                    _trackedObservables.SubscribeAndRegister<MouseWheelEventHandler, MouseWheelEventArgs>(
                        e => wind.PreviewMouseWheel += e,
                        e => wind.PreviewMouseWheel -= e,
                        e =>
                        {
                            // While the popup is open, wheel events outside it are swallowed at
                            // the window, so the content behind does not scroll under the list.
                            if (pop.IsOpen && !pop.IsMouseOver)
                                e.EventArgs.Handled = true;
                        });

                    _trackedObservables.SubscribeAndRegister<KeyEventHandler,KeyEventArgs>(
                        e => wind.PreviewKeyDown += e,
                        e => wind.PreviewKeyDown -= e,
                        e =>
                        {
                            // While the popup is open, key presses anywhere in the window go to
                            // the same key handler.
                            if (pop.IsOpen)
                                _OnPreviewKeyDown(e.EventArgs);
                        });
                }
            );
        }

        public void ResetPopupPosition()
        {
            ViewHelpers.ResetPopupPosition(Popup);
        }
        
        private void _OnPreviewKeyDown(KeyEventArgs e)
        {

            // isInput is true only for keys coming from TextBox itself, and isItem for keys coming
            // from a ListBoxItem, which is where focus sits after Down moves into the list.
            var isInput = e.OriginalSource.Equals(TextBox);
            var isItem = e.OriginalSource is ListBoxItem;

            switch (e.Key)
            {
                case Key.Return when isItem && DynamicItemList.SelectedIndex >= 0:
                    var viewModel = _GetViewModel();
                    if (viewModel != null)
                    {
                        // The description is read before EnterCommand runs and written back only
                        // after the popup closes, because _ClosePopup overwrites Text with the
                        // parent's slot type.
                        var val = viewModel.SelectedItem.Description;
                        viewModel.EnterCommand.Execute(null);
                        e.Handled = true;
                        _ClosePopup();
                        viewModel.Text = val;
                    }
                    break;
                case Key.Escape:
                    _ClosePopup();
                    break;

                case Key.Tab:
                    // Shift+Tab closes the popup and moves back, like Up from the text box, and
                    // commits nothing.
                    if ((e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift)))
                    {
                        _ClosePopup();
                        _GetViewModel()?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                        break;
                    }
                    // Tab on a highlighted item closes the popup and commits the item; Tab from
                    // the text box only closes it; Tab from anywhere else is left to normal focus
                    // movement.
                    if (isItem && DynamicItemList.SelectedIndex >= 0)
                    {
                        _ClosePopup();
                        _GetViewModel()?.EnterCommand.Execute(null);
                        e.Handled = true;
                        break;
                    }

                    if (!isInput)
                        break;

                    _ClosePopup();
                    break;

                case Key.Down:
                    // Down moves focus into the list when the popup is open and has items, or when
                    // the last item is already selected, in which case the first enabled index is
                    // passed to SetItem. For example, with 3 items and SelectedIndex 2 it goes
                    // back to the first enabled item. On any other item the key is left unhandled,
                    // so the ListBox moves its own selection; from the text box with no open list
                    // it runs MoveDownCommand.
                    if ((!isItem && DynamicItemList.Items.Count > 0 && _PopupIsOpen()) || (isItem && _IsFinalListItemSelected() && _PopupIsOpen()))
                    {
                        DynamicItemList.Focus();
                        var index = AutoCompleteTextBoxHelpers.FindFirstEnabledIndex(DynamicItemList.Items);
                        if (index != null)
                            AutoCompleteTextBoxHelpers.SetItem((int)index, DynamicItemList);
                        e.Handled = true;
                    }
                    else if (isInput)
                    {
                        _GetViewModel()?.MoveDownCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;

                case Key.Up:
                    // Up from the first item hands focus back to the text box with the caret at
                    // the end; from the text box it closes the popup and runs MoveUpCommand.
                    if (isItem && DynamicItemList.SelectedIndex == 0)
                    {
                        _ClosePopup();
                        TextBox.Focus();
                        TextBox.CaretIndex = TextBox.Text.Length;
                        e.Handled = true;
                    }
                    else if (isInput)
                    {
                        _ClosePopup();
                        _GetViewModel()?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                    }
                    break;
                case Key.Back:
                    // Backspace with the caret at position 0 and nothing selected has no character
                    // to delete, so it runs DeleteCommand instead.
                    if (isInput && TextBox.SelectionStart == 0 && TextBox.SelectionLength == 0)
                    {
                        _GetViewModel()?.DeleteCommand.Execute(null);
                        e.Handled = true;
                    }

                    break;
            }
        }

        private bool _IsFinalListItemSelected()
        {
            // The Count check matters: in an empty list SelectedIndex is -1, which would otherwise
            // equal Count - 1.
            return DynamicItemList.Items.Count > 0 && DynamicItemList.SelectedIndex == DynamicItemList.Items.Count - 1;
        }

        private bool _PopupIsOpen()
        {
            // A missing view model counts as a closed popup.
            return _GetViewModel()?.IsPopupOpen ?? false;
        }

        private void _ClosePopup()
        {
            var vm = _GetViewModel();
            if(vm is null) return;
            
            // After closing, keyboard focus is cleared and Text is replaced by the parent's slot
            // type, or null when none is found. Callers that want different text must set Text
            // after this call, as the Return path does.
            vm.ClosePopup();
            Keyboard.ClearFocus();
            vm.Text = _GetSelectedItem();
            vm.FocusManager.IsFocused = false;
        }

        private IAutoCompleteTextBoxViewModel<SearchableMenuItemViewModel> _GetViewModel()
        {
            return DataContext as IAutoCompleteTextBoxViewModel<SearchableMenuItemViewModel>;
        }

        public void ItemList_MouseDown(MouseButtonEventArgs e, ListBox itemList)
        {
            if (AutoCompleteTextBoxHelpers.SelectItem(e, itemList))
            {
                var viewModel = _GetViewModel();
                if (viewModel != null)
                {
                    // The description is captured before EnterCommand and assigned to Text after
                    // it.
                    var selectedDescription = viewModel.SelectedItem.Description;
                    viewModel.EnterCommand.Execute(null);
                    viewModel.Text = selectedDescription;
                }
            }
        }

        private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
        {
            // The focus flag is written only when it is currently false.
            var fm = _GetViewModel()?.FocusManager;
            if (fm != null && !fm.IsFocused)
                fm.IsFocused = true;
        }

        private void SearchBox_OnGotFocus(object sender, RoutedEventArgs e)
        {
            AutoCompleteTextBoxHelpers.OnFocusForcePopupOpen(_GetViewModel());
        }
        
        private void SearchBox_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            AutoCompleteTextBoxHelpers.SearchBox_OnPreviewMouseDown(_GetViewModel());
        }
        
        private void SearchBox_OnKeyDown(object sender, KeyEventArgs e)
        {
            _GetViewModel()?.OnSearchBoxKeyDown(e.Key, Keyboard.Modifiers);
        }

        private string _GetSelectedItem()
        {
            // Walks up the ancestors with FindParentByName, passing an empty name. The result is
            // null unless the view it finds has a SelfBookSetupPopupViewModel as its DataContext.
            return UIHelpers.FindParentByName<SelfBookSetupPopupView>(this, string.Empty).DataContext is SelfBookSetupPopupViewModel popupVM
                ? popupVM.SelectedSlotType
                : null;
        }
    }
}
