/*
 * Turns keys, mouse clicks and focus in an autocomplete search box and its dropdown list into
 * calls on the IAutoCompleteTextBoxViewModel in DataContext, skipping them when none is set.
 * Handlers are attached through _trackedObservables with paired add and remove delegates, so they
 * can be detached together. PreviewKeyDown runs before the text box or the list sees a key, so it
 * decides which keys move focus between them.
 */
using valviRel.Shared;
using Valvirel.Library.Extensions;
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.SyneNor
{
    public partial class SyneNorView2 : UserControl
    {
        /// <summary>
        /// A single stored delegate, so RemoveHandler can match the instance that AddHandler added.
        /// It ignores its arguments: focus reaching any element inside this control selects all of
        /// TextBox's text.
        /// </summary>
        private readonly RoutedEventHandler _textBoxHandler;
        private readonly TrackedObservables _trackedObservables = new TrackedObservables();

        public SyneNorView2()
        {
            this.InitializeComponent();
            _textBoxHandler = (sender, args) => TextBox.SelectAll();
            _trackedObservables.RegisterOnLoaded(this, _Loaded);

            void _RemoveEventHandler()
            {
                RemoveHandler(GotFocusEvent, _textBoxHandler);
            }

            _trackedObservables.BindDisposeOnUnloaded(this, _RemoveEventHandler);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _trackedObservables
                .SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
                    e => PreviewKeyDown += e,
                    e => PreviewKeyDown -= e, e => _OnPreviewKeyDown(e.EventArgs));

            _trackedObservables
                .SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
                    e => DynamicItemList.PreviewMouseDown += e,
                    e => DynamicItemList.PreviewMouseDown -= e, e => ItemList_MouseDown(e.EventArgs, DynamicItemList));
            _trackedObservables.SubscribeAndRegister<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                e => DynamicItemList.SelectionChanged += e,
                e => DynamicItemList.SelectionChanged -= e, e => ItemList_SelectionChanged(e.EventArgs, DynamicItemList));
            AddHandler(GotFocusEvent, _textBoxHandler);
        }

        private void _Loaded()
        {
            // The first Button inside TextBox serves as its clear button; its own Click handlers
            // are stripped so only the handler below runs, deleting the item.
            var clearButton = TextBox.FindFirstChild<Button>();
            Button b = clearButton;
            if (b != null)
            {
	            b.RemoveRoutedEventHandlers(ButtonBase.ClickEvent);
            }

            if (clearButton != null)
            _trackedObservables.SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(
	            e => clearButton.Click += e,
	            e => clearButton.Click -= e, ep =>
	            {
		            _ViewModel?.DeleteItem();
		            ep.EventArgs.Handled = true;
	            });

            // Captured once, so this subscription follows the view model present at load; when
            // IsPopupOpen turns true the caret moves to the end, e.g. index 3 for "abc".
            var model = _ViewModel;
            if (model != null)
            {
                _trackedObservables.SubscribeAndRegister<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    e => model.PropertyChanged += e,
                    e => model.PropertyChanged -= e, args =>
                    {
                        if (args.EventArgs.PropertyName == "IsPopupOpen" && model.IsPopupOpen)
                        {
                            TextBox.CaretIndex = TextBox.Text.Length;
                        }
                    });
            }
        }

        private void _OnPreviewKeyDown(KeyEventArgs e)
        {
            var inTextBoxesEdit = e.OriginalSource.Equals(TextBox);
            var inItemListView = e.OriginalSource is ListBoxItem;

            switch (e.Key)
            {
                // Escape is not marked handled, so the key still travels on.
                case Key.Escape:
                    _ClosePopup();
                    TextBox.Focus();
                    break;
                case Key.Tab:
                    // Shift+Tab only closes the popup and moves up, like Up from the text box; it
                    // commits nothing.
                    if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
                    {
                        _ClosePopup();
                        _ViewModel?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                    }

                    else if (inItemListView && DynamicItemList.SelectedIndex >= 0)
                    {
                        // Commits the selected item and marks Tab handled so focus stays; from the
                        // text box, Tab is left to move focus.
                        _ClosePopup();
                        _ViewModel?.EnterCommand.Execute(null);
                        e.Handled = true;
                    }
                    else if (inTextBoxesEdit)
                    {
                        _ClosePopup();
                    }

                    break;
                case Key.Down:
                    // Enters the list from outside, or wraps from its last item, while the popup
                    // is open with items; e.g. three items with index 2 selected go to the first
                    // enabled item. With none enabled the list gets focus but no selection; Down
                    // on other list items is left to the ListBox.
                    if ((!inItemListView && DynamicItemList.Items.Count > 0 && _PopupIsOpen()) ||
                        (inItemListView && _IsFinalListItemSelected() && _PopupIsOpen()))
                    {
                        DynamicItemList.Focus();
                        var first = DynamicItemList.Items.FindFirstEnabledIndex();
                        if (first != null)
                        {
                            AutoCompleteTextBoxHelpers.SetItem(first.Value, DynamicItemList);
                        }
                        e.Handled = true;
                    }
                    else if (inTextBoxesEdit)
                    {
                        // Popup closed or list empty: Down from the text box goes to
                        // MoveDownCommand.
                        _ViewModel?.MoveDownCommand.Execute(null);
                        e.Handled = true;
                    }

                    break;
                case Key.Up:
                    // Up from the first list item returns to the text box with the caret at the
                    // end; lower items are left to the ListBox.
                    if (inItemListView && DynamicItemList.SelectedIndex == 0)
                    {
                        _ClosePopup();
                        TextBox.Focus();
                        TextBox.CaretIndex = TextBox.Text.Length;
                        e.Handled = true;
                    }
                    else if (inTextBoxesEdit)
                    {
                        _ClosePopup();
                        _ViewModel?.MoveUpCommand.Execute(null);
                        e.Handled = true;
                    }

                    break;
                case Key.Back:
                    // Runs only with the caret at 0 and no selection; e.g. "abc" with the caret at
                    // 3 backspaces normally.
                    if (inTextBoxesEdit && TextBox.SelectionStart == 0 && TextBox.SelectionLength == 0)
                    {
                        _ViewModel?.DeleteCommand.Execute(null);
                        e.Handled = true;
                    }

                    break;
            }
        }

        /// <summary>
        /// The Count check matters: on an empty list SelectedIndex -1 equals Count - 1 and would
        /// read as the last item.
        /// </summary>
        private bool _IsFinalListItemSelected() =>
            DynamicItemList.Items.Count > 0 && DynamicItemList.SelectedIndex == DynamicItemList.Items.Count - 1;

        private bool _PopupIsOpen() => _ViewModel?.IsPopupOpen ?? false;

        private void _ClosePopup()
        {
            _ViewModel?.ClosePopup();
        }

        private IAutoCompleteTextBoxViewModel _ViewModel => DataContext as IAutoCompleteTextBoxViewModel;
    }
}
