/*
 * Gives the patient search screens fixed content for the designer. The results mock builds three
 * sample patients plus a separately built selected patient. Its ShowResults and
 * ClearAndHideResults do nothing, so the list cannot change. The selector mock creates one results
 * mock only to borrow that data, then pushes it into two real results view models, one for the
 * current patient and one for search results, with callbacks that finish at once.
 */
using valviRel.UI.Behaviours;
using valviRel.UI.PatientServices;
using valviRel.UI.ReceptionWorkflow;
using valviRel.UI.Shared;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Windows;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientSearchResultsMockViewModel : ViewModelBase, IPatientSearchResultsViewModel
    {
        public string Text { get; } = "Search Results";
        public bool IsVisible { get; } = true;

        public PatientSearchResultsMockViewModel()
        {

            // The first patient uses default values. The other two pass explicit details, one with
            // a very long name and a date string that is not a real date.
            PatientDetailsMockViewModel a = new PatientDetailsMockViewModel();
            PatientDetailsMockViewModel b = new PatientDetailsMockViewModel("Miss HasAReally Very LongNameForSure", "88/88/8888 (100y)", "(55y, M)", "12 Example Road, AB1 2CD", 30);
            PatientDetailsMockViewModel c = new PatientDetailsMockViewModel("More peeps", "18-Aug-2019", "(32y, F)", "12 Example Road, AB1 2CD", 30);
            
            SearchResults = new[] { a, b, c };
            // Built from shared stub data rather than taken from the array, so the selected
            // patient is not one of the three results.
            SelectedSearchResult = new PatientDetailsViewModel(Shared.StubPatientInfo, true);
            // Set after the array is built. The array holds the same object, so the flag shows
            // through SearchResults.
            b.IsSelectingPatient = true;
        }
        public IEnumerable<IPatientDetailsViewModel> SearchResults { get; }
        public IPatientDetailsViewModel SelectedSearchResult { get; set; }

        /// <summary>
        /// Does nothing, so the constructor's data stays in place whatever is passed.
        /// </summary>
        public void ShowResults(string text, ImmutableList<IPatientDetailsViewModel> viewModels, IPatientDetailsViewModel selectedPatient)
        {
        }

        public void ClearAndHideResults()
        {
        }
    }

    public class PatientSelectorMockViewModel : IPatientSelectorViewModel
    {
        public bool UseStructuredSearch { get; } = true;
        public bool ExplanationVisible { get; } = true;
        public string ExplanationText { get; } = "There are multiple instances of ALTATEC Web running, so " +
                                               "we cannot determine the patient selected in ALTATEC Web. Please select one below";
        public ButtonViewModel ResolutionButton { get; } = new ButtonViewModel(isGhosted: true, text: "More info");
        public ButtonViewModel SearchButton { get; } = new ButtonViewModel(isGhosted: true, text: "Search");

        public PatientSelectorMockViewModel()
        {
            // The results and the progress indicator are both on at once, while flags such as
            // UseQuerySearch keep their default false.
            this.AreResultsVisible = true;
            IsProgressIndicatorVisible = true;

            PatientSearchResultsMockViewModel mockResults = new PatientSearchResultsMockViewModel();
            // The suggestions list gets a single entry, the mock's selected patient. The search
            // results list gets all three sample patients, with that same patient marked as
            // selected.
            this.SuggestionsViewModel = new PatientSearchResultsViewModel("Current Patient", _ => System.Threading.Tasks.Task.CompletedTask, true);
            this.SuggestionsViewModel.ShowResults("Current Patient", ImmutableList.Create(mockResults.SelectedSearchResult));

            this.SearchResultsViewModel = new PatientSearchResultsViewModel("Search Results", _ => System.Threading.Tasks.Task.CompletedTask);
            this.SearchResultsViewModel.ShowResults("Search Results: 'Foo'", ImmutableList.ToImmutableList(mockResults.SearchResults), mockResults.SelectedSearchResult);

            // A new FocusManager for each instance. Dispose releases nothing.
            FocusManager = new FocusManager();
            ErrorMessage = "Some error message";
        }

        public IPatientSearchResultsViewModel SuggestionsViewModel { get; }
        public bool UseQuerySearch { get; }
        public bool UsePdsSearch { get; }
        public bool InitiallyExpandExplanation { get; }
        public string Query { get; set; }
        public string NhsNumber { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string DateOfBirth { get; set; }
        public bool AreResultsVisible { get; }
        public bool IsProgressIndicatorVisible { get; }
        public IPatientSearchResultsViewModel SearchResultsViewModel { get; }
        public string ErrorMessage { get; }
        public void ClearSelectedPatient()
        {
            
        }

        public FocusManager FocusManager { get; }
        public void Dispose()
        {
        }
    }
}
