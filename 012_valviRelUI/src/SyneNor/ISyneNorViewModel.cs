using System.Windows.Input;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Icons;
using valviRel.UI.Toolbar;

namespace valviRel.UI.SyneNor
{
    /// <summary>
    /// Autocomplete view model for SyneNor. DisplayNoResultsPage and DisplayItems choose between
    /// the empty-results page and the item list.
    /// </summary>
    public interface ISyneNorViewModel<T> : IAutoCompleteTextBoxViewModel<T>
        where T : ReasonListItem
    {
        ICardViewModel CardViewModel { get; }
        bool DisplayNoResultsPage { get; }
        bool DisplayItems { get; }
        string DropdownResults { get; }
        ICommand AddItemCommand { get; }
    }
}
