/*
 * Declares the read-only form of a reception stream item. It has an edit permission, a reason,
 * search terms as a single string, a visibility value, top-level info summaries with a visibility
 * flag, and a preview command.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using PropertyChanged;
using System.Collections.Immutable;
using System.Windows.Input;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface IReceptionStreamItemViewModel
    {
        bool UserCanEdit { get; }
        string Reason { get; }
        string SearchTerms { get; }
        ContentVisibleOption WhoCanSee { get; }
        ImmutableArray<ReasonInfoSummaryViewModel> TopLevelInfos { get; }
        bool TopLevelInfosVisible { get; }
        ICommand PreviewCommand { get; }
    }
}
