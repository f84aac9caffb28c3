using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading.Tasks;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionWorkflow
{
    /// <summary>
    /// A titled list of patients (search results, or suggestions such as the current patient).
    /// Choosing a row hands it to fnSelectPatient; an always-visible list stays shown when empty.
    /// </summary>
    public class PatientSearchResultsViewModel : ViewModelBase, IPatientSearchResultsViewModel
    {
        private readonly Func<IPatientDetailsViewModel, Task> _fnSelectPatient;
        private readonly bool _isAlwaysVisible;
        private string _text;
        private bool _isVisible;
        private IEnumerable<IPatientDetailsViewModel> _searchResults = ImmutableList<IPatientDetailsViewModel>.Empty;
        private IPatientDetailsViewModel _selectedSearchResult;

        public PatientSearchResultsViewModel(string text, Func<IPatientDetailsViewModel, Task> fnSelectPatient, bool isAlwaysVisible = false)
        {
            _text = text;
            _fnSelectPatient = fnSelectPatient;
            _isAlwaysVisible = isAlwaysVisible;
            _isVisible = isAlwaysVisible;
        }

        public string Text
        {
            get => _text;
            private set => SetProperty(ref _text, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            private set => SetProperty(ref _isVisible, value);
        }

        public IEnumerable<IPatientDetailsViewModel> SearchResults
        {
            get => _searchResults;
            private set => SetProperty(ref _searchResults, value);
        }

        public IPatientDetailsViewModel SelectedSearchResult
        {
            get => _selectedSearchResult;
            set => SetPropertyWithAction(ref _selectedSearchResult, value, x =>
            {
                if (x != null)
                    _fnSelectPatient(x);
            });
        }

        /// <summary>
        /// A given selectedPatient is shown as chosen without selecting it again.
        /// </summary>
        public void ShowResults(string text, ImmutableList<IPatientDetailsViewModel> viewModels, IPatientDetailsViewModel selectedPatient = null)
        {
            Text = text;
            SearchResults = viewModels;
            _selectedSearchResult = selectedPatient;
            OnPropertyChangedExplicit(nameof(SelectedSearchResult));
            IsVisible = true;
        }

        public void ClearAndHideResults()
        {
            SearchResults = ImmutableList<IPatientDetailsViewModel>.Empty;
            _selectedSearchResult = null;
            OnPropertyChangedExplicit(nameof(SelectedSearchResult));
            IsVisible = _isAlwaysVisible;
        }
    }
}
