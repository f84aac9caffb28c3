/*
 * Holds a button bar's state for binding: a fixed list of labelled items, a visibility flag and a
 * selected index. Picking an item runs that item's own command through SelectionChanged.
 */
using System.Collections.Immutable;
using System.Windows.Input;

namespace valviRel.UI.PatientThread
{
    public class ButtonBarViewModel : ViewModelBase, IButtonBarViewModel
    {
        /// <summary>
        /// Runs the chosen item's command with a null parameter; a null selection, such as a
        /// cleared selection, does nothing.
        /// </summary>
        public RelayCommand<ButtonBarItem> SelectionChanged { get; } = new RelayCommand<ButtonBarItem>(selectedItem =>
        {
            selectedItem?.Command.Execute(null);
        });

        public ButtonBarViewModel(ImmutableArray<ButtonBarItem> items)
        {
            Items = items;
        }

        private bool _isVisible;
        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public ImmutableArray<ButtonBarItem> Items { get; }
        
        private int _selectedIndex;
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }
    }

    public class ButtonBarItem
    {
        public string Text { get; }
        public ICommand Command { get; }

        public ButtonBarItem(string text, ICommand command)
        {
            Text = text;
            Command = command;
        }
    }
}
