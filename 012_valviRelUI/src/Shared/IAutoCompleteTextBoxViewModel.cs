/*
 * Declares an autocomplete text box with text, watermark, a popup with size limits, keyboard
 * commands and mouse and key handlers. The generic form adds typed items and a selection. Both
 * raise PropertyChanged, because the base extends INotifyPropertyChanged.
 */
using System.Collections.Immutable;
using System.ComponentModel;
using System.Windows.Input;
using valviRel.UI.FocusManagement;

namespace valviRel.UI.Shared
{
    public interface IAutoCompleteTextBoxViewModel : INotifyPropertyChanged
    {
        bool ShowClear { get; }
        string Text { get; set; }
        void TriggerTextChange();
        string Watermark { get; }
        FocusManager FocusManager { get; }
        bool IsPopupOpen { get; set; }
        double PopupWidth { get; set; }
        double PopupMaxHeight { get; }
        double PopupMinWidth { get; }
        void RefreshSearch();
        void ClosePopup();
        RelayCommand EnterCommand { get; }
        RelayCommand DeleteCommand { get; }
        RelayCommand MoveUpCommand { get; }
        RelayCommand MoveDownCommand { get; }
        bool DeleteItem();

        bool ClosePopupOnEnter { get; }

        void OnSearchBoxMouseDown();
        /// <summary>
        /// The handler receives both the WPF Key and the ModifierKeys, so a key pressed with and
        /// without Ctrl can be told apart.
        /// </summary>
        void OnSearchBoxKeyDown(Key key, ModifierKeys modifierKeys);
        void OnItemMouseDown(string description);
    }

    /// <summary>
    /// T is constrained to ItemWithIsEnabled. PossibleItems and FixedItems are separate immutable
    /// arrays, beside a settable SelectedItem.
    /// </summary>
    public interface IAutoCompleteTextBoxViewModel<T> : IAutoCompleteTextBoxViewModel where T : ItemWithIsEnabled
    {
        T SelectedItem { get; set; }
        ImmutableArray<T> PossibleItems { get; }
        ImmutableArray<T> FixedItems { get; }
        void OpenPopupAndSetText(string text);
    }

}
