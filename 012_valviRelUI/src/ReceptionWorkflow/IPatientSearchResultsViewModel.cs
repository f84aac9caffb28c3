/*
 * Declares a list of patient search results with title text, visibility and a settable selection,
 * and raises PropertyChanged because it extends INotifyPropertyChanged.
 */
using valviRel.UI.Shared;
using PropertyChanged;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;

namespace valviRel.UI.ReceptionWorkflow
{
    public interface IPatientSearchResultsViewModel : INotifyPropertyChanged
    {
        string Text { get; }
        bool IsVisible { get; }
        IEnumerable<IPatientDetailsViewModel> SearchResults { get; }
        IPatientDetailsViewModel SelectedSearchResult { get; set; }

        /// <summary>
        /// selectedPatient defaults to null. Results come in as an ImmutableList but are read back
        /// as IEnumerable.
        /// </summary>
        void ShowResults(string text, ImmutableList<IPatientDetailsViewModel> viewModels, IPatientDetailsViewModel selectedPatient = null);
        void ClearAndHideResults();
    }
}
