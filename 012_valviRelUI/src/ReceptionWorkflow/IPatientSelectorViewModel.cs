/*
 * Declares a patient search form with three modes, each gated by a read-only flag: free-text
 * query, structured fields and Pds search. Its settable inputs cover the query, NHS number, names
 * and date of birth. It holds two IPatientSearchResultsViewModel properties, one for suggestions
 * and one for search results, along with buttons, an explanation area, a progress flag, an error
 * message and a focus manager.
 */
using Nito.AsyncEx;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using valviRel.Shared.Patient;
using System.Collections.Immutable;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using valviRel.ServiceLayer;
using PropertyChanged;
using RestEase;
using Sentry;
using Sentry.Protocol;

namespace valviRel.UI.ReceptionWorkflow
{
    public interface IPatientSelectorViewModel
    {
        IPatientSearchResultsViewModel SuggestionsViewModel { get; }
        bool ExplanationVisible { get; }
        string ExplanationText { get; }
        ButtonViewModel ResolutionButton { get; }
        ButtonViewModel SearchButton { get; }
        bool UseStructuredSearch { get; }
        bool UseQuerySearch { get; }
        bool UsePdsSearch { get; }
        bool InitiallyExpandExplanation { get; }
        string Query { get; set; }
        /// <summary>
        /// DateOfBirth is a string, so parsing it is left to the implementation.
        /// </summary>
        string NhsNumber { get; set; }
        string FirstName { get; set; }
        string LastName { get; set; }
        string DateOfBirth { get; set; }
        IPatientSearchResultsViewModel SearchResultsViewModel { get; }
        bool IsProgressIndicatorVisible { get; }
        string ErrorMessage { get; }
        FocusManager FocusManager { get; }
    }
}
