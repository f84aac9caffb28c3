/*
 * Declares the thread summary list contract, with summaries grouped into immutable sections under
 * the selected folder, and a folder-selection delegate that receives whether a user click caused
 * it.
 */
namespace valviRel.UI.PatientThread
{
    public delegate void SelectFolderDelegate(bool isFromUserClick);

    /// <summary>
    /// Interface for a view model for a thread summary list
    /// </summary>
    public interface IThreadSummaryListViewModel
    {
        valviRel.ServiceLayer.Entities.PatientThreadFolder SelectedFolder { get; }
        System.Collections.Immutable.ImmutableArray<ThreadSummaryListSection> Sections { get; }
        System.Collections.Generic.IEnumerable<ThreadSummaryViewModel> AllItems { get; }
        valviRel.UI.Shared.ButtonSpinnerViewModel GetMoreTickets { get; }
        valviRel.UI.Shared.ButtonSpinnerViewModel ClearTickets { get; }
        /// <summary>
        /// The only settable member, so the view can write back which summary is selected.
        /// </summary>
        ThreadSummaryViewModel SelectedSummary { get; set; }
    }
}
