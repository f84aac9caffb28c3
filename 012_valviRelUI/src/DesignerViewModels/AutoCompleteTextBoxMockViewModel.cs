/*
 * Implements the autocomplete text box interface with constants and no-op behaviour. The
 * constructor stores the given items and picks the first as the selection. Every interaction
 * method is empty or returns a constant. Setters are plain auto-properties that raise no change
 * notification, so values set later are not pushed to a bound view.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Windows.Input;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
	public class AutoCompleteTextBoxMockViewModel<T> : IAutoCompleteTextBoxViewModel<T> where T : ItemWithIsEnabled
	{
		public AutoCompleteTextBoxMockViewModel(ImmutableArray<T> items)
		{
			PossibleItems = items;
			// Yields default(T) when the array is empty, leaving nothing selected.
			SelectedItem = PossibleItems.FirstOrDefault();
			PropertyChanged?.Invoke(null, null);
		}

		public bool ShowClear { get; } = true;
		public string Text { get; set; } = "Some Text";
		public string Watermark { get; } = "watermark";
		public FocusManager FocusManager { get; } = new FocusManager();
		public T SelectedItem { get; set; }
		public bool IsPopupOpen { get; set; }
		public ImmutableArray<T> FixedItems { get; } = ImmutableArray<T>.Empty;
		/// <summary>
		/// A command that does nothing when run, so pressing Enter in the view has no effect.
		/// </summary>
		public RelayCommand EnterCommand { get; } = new RelayCommand(() => { });
		public ImmutableArray<T> PossibleItems { get; }
		public double PopupWidth { get; set; } = double.NaN;
		public double PopupMaxHeight { get; } = 200;
		public double PopupMinWidth { get; } = 100;

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;


		public void TriggerTextChange()
		{
		}

		public void OpenPopupAndSetText(string text)
		{
		}

		public void ClosePopup()
		{

		}
		/// <summary>
		/// Left null, as are the two move commands below.
		/// </summary>
		public RelayCommand DeleteCommand { get; }
		public RelayCommand MoveUpCommand { get; }
		public RelayCommand MoveDownCommand { get; }

		/// <summary>
		/// Always reports that nothing was deleted.
		/// </summary>
		public bool DeleteItem() => false;
		public bool ClosePopupOnEnter { get; }
		public void OnSearchBoxMouseDown()
		{
		}

		public void OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys)
		{
		}

		public void OnItemMouseDown(string description)
		{
		}

		public void RefreshSearch()
		{
		}
	}
}
