/*
 * Code-behind for a search box with a popup list, passing keyboard and mouse input to whatever
 * IAutoCompleteTextBoxViewModel the DataContext holds, and doing nothing when it holds none. Each
 * subscription goes through _trackedObservables with matching add and remove delegates, so the
 * control keeps one registry of what it attached. Template-part hooks are made in OnApplyTemplate,
 * while those needing the loaded visual tree and the parent window are made in _Loaded. Keys, list
 * clicks and the clear button all end in view model commands, and the view model's IsPopupOpen
 * decides whether a key moves within the list or runs a text-box command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
	/// <summary>
	/// Some reusable WPF UI logic for dropdown/combobox controls using a textbox of some sort to do
	/// searching and a listbox to show the results. Allows for both dynamic item lists and fixed item lists.
	/// </summary>
	public partial class AutoCompleteTextBox
	{
		public AutoCompleteTextBox()
		{
			InitializeComponent();
			// Selecting all text on any focus inside the control lets a new search overwrite the
			// current value; the handler is kept in a field so the unload callback removes the
			// same delegate that OnApplyTemplate adds.
			_textBoxHandler = (sender, args) => TextBox.SelectAll();
			_trackedObservables.RegisterOnLoaded(this, _Loaded);
			_trackedObservables.BindDisposeOnUnloaded(this, () => RemoveHandler(GotFocusEvent, _textBoxHandler));
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			_trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
				e => PreviewKeyDown += e,
				e => PreviewKeyDown -= e,
				ep => _OnPreviewKeyDown(ep.EventArgs));

			_trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
				e => DynamicItemList.PreviewMouseDown += e,
				e => DynamicItemList.PreviewMouseDown -= e,
				ep => ItemList_MouseDown(ep.EventArgs, DynamicItemList));

			_trackedObservables.SubscribeAndRegister<MouseButtonEventHandler, MouseButtonEventArgs>(
				e => FixedItemList.PreviewMouseDown += e,
				e => FixedItemList.PreviewMouseDown -= e,
				ep => ItemList_MouseDown(ep.EventArgs, FixedItemList));

			AddHandler(GotFocusEvent, _textBoxHandler);
		}

	    private void _Loaded()
	    {
		    // The clear button lives inside the TextBox template; its existing Click handlers are
		    // stripped first so only the handler below reacts, deleting the item and marking the
		    // click handled.
		    var clearButton = TextBox.FindFirstChild<Button>();
		    clearButton?.RemoveRoutedEventHandlers(ButtonBase.ClickEvent);
		    // Without a Button in the template there is no clear button to hook up.
		    if (clearButton != null)
		    _trackedObservables.SubscribeAndRegister<RoutedEventHandler, RoutedEventArgs>(
			    e => clearButton.Click += e,
			    e => clearButton.Click -= e,
			    ep =>
			    {
				    _GetViewModel()?.DeleteItem();
				    ep.EventArgs.Handled = true;
			    });
		    Popup.DockPopupToWindow(_trackedObservables);

			// Popup placement is bound to the parent window not the control
			// this means that when control changes size placement needs to be updated
			_trackedObservables.SubscribeAndRegister<EventHandler, EventArgs>(
				e => LayoutUpdated += e,
				e => LayoutUpdated -= e,
				_ =>
				{
					var vm = _GetViewModel();
					if (vm != null)
					{
						// Example: a PopupMinWidth of 200 and a 150-wide text box give a 200
						// popup, while a 320-wide box gives 320, so the popup never drops below
						// its minimum and grows with the field.
						vm.PopupWidth = Math.Max(vm.PopupMinWidth, TextBox.ActualWidth);
					}
				});

			// Only the view model present at load time is watched; when its popup opens, the caret
			// moves to the end of the text so typing appends.
			var model = _GetViewModel();
			if (model != null)
			{
				_trackedObservables.SubscribeAndRegister<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
				   e => model.PropertyChanged += e,
				   e => model.PropertyChanged -= e,
				   args =>
				   {
					   if (args.EventArgs.PropertyName == nameof(model.IsPopupOpen)
					   && model.IsPopupOpen)
				       {
					       TextBox.CaretIndex = TextBox.Text.Length;
				       }
				   });
			}

			// The parent-window helper gets a hover test over the popup or text box and the close
			// action; the callback adds window-level hooks that act only while the popup is open.
			ViewHelpers.ParentWindowPopupHandler(this, _trackedObservables, Popup, () => Popup.IsMouseOver || TextBox.IsMouseOver, _ClosePopup, (window, popup) =>
			{
				_trackedObservables.SubscribeAndRegister<MouseWheelEventHandler, MouseWheelEventArgs>(
					e => window.PreviewMouseWheel += e,
					e => window.PreviewMouseWheel -= e,
					e =>
					{
						// Swallowing the wheel outside an open popup stops the window content from
						// scrolling under it.
						if (popup.IsOpen && !popup.IsMouseOver)
						{
							e.EventArgs.Handled = true;
						}
					});

				_trackedObservables.SubscribeAndRegister<KeyEventHandler, KeyEventArgs>(
					e => window.PreviewKeyDown += e,
					e => window.PreviewKeyDown -= e,
					e =>
					{
						// Forwarding window keys lets the navigation below run even when focus has
						// left this control.
						if (popup.IsOpen)
						{
							_OnPreviewKeyDown(e.EventArgs);
						}
					});
			});
		}

		public void ResetPopupPosition()
		{
			Popup.ResetPopupPosition();
		}

		/// <summary>
		/// Keys are sorted by origin, either the text box itself or a ListBoxItem, and Handled is
		/// set only where a command or focus change replaces the key's normal behaviour.
		/// </summary>
		private void _OnPreviewKeyDown(KeyEventArgs e)
		{
			var originatedInTextBox = e.OriginalSource.Equals(TextBox);
			var originatedInListBoxItem = e.OriginalSource is ListBoxItem;
			switch (e.Key) 
			{
				case Key.Escape:
					_ClosePopup();
					TextBox.Focus();
					break;

				case Key.Tab:
					// shift tab is like up arrow
					if (e.KeyboardDevice.IsKeyDown(Key.LeftShift) || e.KeyboardDevice.IsKeyDown(Key.RightShift))
					{
						_ClosePopup();
						_GetViewModel()?.MoveUpCommand.Execute(null);
						e.Handled = true;
					}
					else if (originatedInListBoxItem && DynamicItemList.SelectedIndex >= 0)
					{
						// Tab on a selected list item commits it through EnterCommand; Tab from
						// the text box only closes the popup and stays unhandled, so normal focus
						// movement continues.
						_ClosePopup();
						_GetViewModel()?.EnterCommand.Execute(null);
						e.Handled = true;
					}
					else if (originatedInTextBox)
					{
						_ClosePopup();
					}

					break;

				// keyboard "down"
				case Key.Down:
					// It is possible that no item should be selected by default when the popup is opened.
					// In this case the down key actually selects the first item.
					if ((!originatedInListBoxItem && DynamicItemList.Items.Count > 0 && _PopupIsOpen())
						|| (originatedInListBoxItem && _IsFinalListItemSelected() && _PopupIsOpen()))
					{
						// This branch also wraps: with 3 items and SelectedIndex 2, Down on the
						// last item jumps back to the first enabled item, and when no item is
						// enabled only focus moves.
						DynamicItemList.Focus();
						var index = AutoCompleteTextBoxHelpers.FindFirstEnabledIndex(DynamicItemList.Items);
						if (index != null)
						{
							AutoCompleteTextBoxHelpers.SetItem(index.Value, DynamicItemList);
						}

						e.Handled = true;
					}
					else if (originatedInTextBox)
					{
						// With the popup closed or the list empty, Down from the text box runs
						// MoveDownCommand instead.
						_GetViewModel()?.MoveDownCommand.Execute(null);
						e.Handled = true;
					}

					break;

				// keyboard "up"
				case Key.Up:
					if (originatedInListBoxItem && DynamicItemList.SelectedIndex == 0)
					{
						// Up on the first item hands focus back to the text box with the caret at
						// its end instead of staying in the list.
						_ClosePopup();
						TextBox.Focus();
						TextBox.CaretIndex = TextBox.Text.Length;
						e.Handled = true;
					}
					else if (originatedInTextBox)
					{
						_ClosePopup();
						_GetViewModel()?.MoveUpCommand.Execute(null);
						e.Handled = true;
					}

					break;

				case Key.Back:
					// Backspace with the caret at 0 and nothing selected, which includes an empty
					// box, deletes the item through DeleteCommand instead of editing text.
					if (originatedInTextBox && TextBox.SelectionStart == 0 && TextBox.SelectionLength == 0)
					{
						_GetViewModel()?.DeleteCommand.Execute(null);
						e.Handled = true;
					}

					break;

				default:
					break;
			}
		}

		private bool _IsFinalListItemSelected()
		{
			// Checking Count first keeps an empty list, where Count - 1 is -1, from matching an
			// unselected SelectedIndex of -1.
			return DynamicItemList.Items.Count > 0 &&
			       DynamicItemList.SelectedIndex == DynamicItemList.Items.Count - 1;
		}

		private bool _PopupIsOpen()
		{
            // No view model counts as a closed popup.
            return _GetViewModel()?.IsPopupOpen ?? false;
		}

		private void _ClosePopup()
		{
			_GetViewModel()?.ClosePopup();
		}

		private IAutoCompleteTextBoxViewModel? _GetViewModel()
		{
		    return DataContext as IAutoCompleteTextBoxViewModel;
		}

		public void ItemList_MouseDown(MouseButtonEventArgs e, ListBox itemList)
		{
			// SelectItem decides whether the press landed on an item; only then is the choice
			// committed with EnterCommand.
			if (!AutoCompleteTextBoxHelpers.SelectItem(e, itemList))
			{
				return;
			}

			_GetViewModel()?.EnterCommand.Execute(null);
		}

		private void UIElement_OnGotFocus(object sender, RoutedEventArgs e)
		{
			var focusManager = _GetViewModel()?.FocusManager;
			// IsFocused is written only when it is false, which avoids a redundant set on repeated
			// focus events.
			if (focusManager is not null && !focusManager.IsFocused)
			{
				focusManager.IsFocused = true;
			}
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

		private readonly TrackedObservables _trackedObservables = new();
		private readonly RoutedEventHandler _textBoxHandler;
	}
}
