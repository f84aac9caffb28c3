/*
 * Declares the reception stream management screen: settable column widths, a searchable card list
 * with a settable selected item, create, edit, delete and history buttons, the selected card's
 * detail and history, and an export command. Two enums sit beside it, MoveAwayResult and
 * ReasonItemModelMode.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using PropertyChanged;
using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Input;

namespace valviRel.UI.ReceptionStreamManagement
{
    /// <summary>
    /// Cancel is value 0, so default(MoveAwayResult) is Cancel.
    /// </summary>
    public enum MoveAwayResult
    {
        Cancel,
        SaveChanges,
        DiscardChanges
    }
    /// <summary>
    /// None is value 0 and so the default.
    /// </summary>
    public enum ReasonItemModelMode
    {
        None,
        Readonly,
        Edit
    }

    public interface IReceptionStreamManagmentViewModel
    {
        string CardListWidth { get; set; }
        string CardListSplitterWidth { get; set; }
        string SelectCardWidth { get; set; }
        string CardHistorySplitterWidth { get; set; }
        string CardHistoryWidth { get; set; }
        bool UserCanEdit { get; }
        ICommand ExportCommand { get; }
        ButtonImageViewModel ToggleCreateSection { get; }
        string CreateReasonTitle { get; set; }
        ButtonViewModel CreateButton { get; }
        FocusManager CreateSectionFocusManager { get; }
        ButtonViewModel EditButton { get; }
        ButtonViewModel DeleteButton { get; }
        ButtonImageViewModel HistoryButton { get; }
        ButtonViewModel CardListButton { get; }
        int CardListImageDirection { get; }
        string SelectedCardTitle { get; }
        string Search { get; set; }
        ImmutableArray<ReceptionStreamListItem> Items { get; }
        ReceptionStreamListItem SelectedItem { get; set; }
        ReceptionStreamItemBaseViewModel ReceptionReasonItem { get; }
        CardHistoryViewModel CardHistory { get; }
        /// <summary>
        /// SetCreateSectionVisibility sets the create section directly, next to the
        /// ToggleCreateSection button.
        /// </summary>
        void SetCreateSectionVisibility(bool isVisible);
    }
}
