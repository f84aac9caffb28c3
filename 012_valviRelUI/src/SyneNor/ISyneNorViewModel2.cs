using System.Windows.Input;
using valviRel.UI.Shared;
using valviRel.UI.Shared.Icons;
using valviRel.UI.Toolbar;

namespace valviRel.UI.SyneNor
{
    /// <summary>
    /// Declares the same members as ISyneNorViewModel. Being a distinct type, it lets a second view
    /// model be bound separately.
    /// </summary>
    public interface ISyneNorViewModel2<T> : IAutoCompleteTextBoxViewModel<T>
        where T : ReasonListItem
    {
        ICardViewModel CardViewModel { get; }
        bool DisplayNoResultsPage { get; }
        bool DisplayItems { get; }
        string DropdownResults { get; }
        ICommand AddItemCommand { get; }
    }
}
