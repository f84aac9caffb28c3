/*
 * Drives a patient search screen: the user fills query, structured or PDS fields and presses
 * Search, then results or an error are shown, while patients read off the screen appear as a
 * separate suggestions list. The static factory links the search function to the view model
 * through a Subject: each search runs through systemCalls.TaskRun and its outcome is pushed on
 * that subject. The constructor combines those outcomes with a searching flag and handles them on
 * the dispatcher. Field setters report the latest parameters back to the factory, so a result can
 * carry what was typed while it ran. Dispose ends the subscriptions, the flag subject and the
 * factory's subject.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Patient;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionWorkflow
{
  public class PatientSelectorViewModel : PatientInteractionViewModelBase, IPatientSelectorViewModel
  {
    /// <summary>
    /// Used both as the title of the results list and as the prefix of the PDS display text.
    /// </summary>
    private const string _searchResults = "Search Results";

    private readonly string _principalSystem;
    /// <summary>
    /// Rebuilds parameters from the fields and reports them through fnOnUpdateQuery; nothing is
    /// reported when _GenerateSearchParams yields null.
    /// </summary>
    private readonly Action _updateSearch;
    private readonly IDisposable _dispose;

    private string _query;
    private string _nhsNumber;
    private string _firstName;
    private string _lastName;
    private string _dateOfBirth;
    private bool _isProgressRingVisible;
    private string _errorMessage;
    private bool _explanationVisible;

    /// <summary>
    /// Finds one patient in the clinical system: each search runs off the dispatcher and its
    /// result is shown when it ends. Patients read off the screen are offered as suggestions
    /// while screen search is on.
    /// </summary>
    public static PatientSelectorViewModel CreateForSingleSelect(
      IDesktopSchedulerProvider schedulerProvider,
      IClinicalSystemService clinicalSystemService,
      ISystemCalls systemCalls,
      IPatientWorkflowWindowTracker patientWorkflowWindowTracker,
      IScreenSearchService screenSearchService,
      Func<PatientInfo, bool, Task> fnSelectPatient,
      NoneSelectedReason? noneSelectedReason,
      Action fnResolveAction,
      string initialQuery,
      AppSettings appSettings)
    {
      // Carries each finished search to the constructor's subscription; its Dispose is handed over
      // as fnOnDispose, so it ends with the view model.
      var searchData = new Subject<PatientSearchData>();
      // Updated on every field change that yields valid parameters; while still null, the searched
      // query is used in its place.
      SearchParams currentQuery = null;

      return new PatientSelectorViewModel(
        schedulerProvider,
        patientWorkflowWindowTracker,
        clinicalSystemService.DetectPrincipalSystemType().GetDescription(),
        clinicalSystemService.HasActiveLocalClinicalSystemConnection(),
        clinicalSystemService.GetSupportedSearchType(),
        searchData,
        false,
        "On screen",
        appSettings.IsFeatureEnabled(FeatureName.DesktopScreenSearchPds)
          ? screenSearchService.GetObservableScreenSearchResults()
          : Observable.Return(ImmutableArray<PatientInfo>.Empty),
        query => currentQuery = query,
        async query =>
        {
          var results = await systemCalls.TaskRun(() => clinicalSystemService.SearchPatients(query));
          // Pairs the latest typed parameters with the searched ones, so edits made while the
          // search ran are not overwritten when the result is shown.
          searchData.OnNext(new PatientSearchData(currentQuery ?? query, results, query, null));
        },
        fnSelectPatient,
        noneSelectedReason,
        fnResolveAction,
        searchData.Dispose,
        initialQuery);
    }

    private PatientSelectorViewModel(
      IDesktopSchedulerProvider schedulerProvider,
      IPatientWorkflowWindowTracker patientWorkflowWindowTracker,
      string principalSystem,
      bool hasLocalClinicalConnection,
      SearchType searchType,
      IObservable<PatientSearchData> obsSearchData,
      bool isSuggestionAlwaysVisible,
      string suggestionsText,
      IObservable<ImmutableArray<PatientInfo>> obsSuggestions,
      Action<SearchParams> fnOnUpdateQuery,
      Func<SearchParams, Task> fnSearchPatients,
      Func<PatientInfo, bool, Task> fnSelectPatient,
      NoneSelectedReason? noneSelectedReason,
      Action fnResolveAction,
      Action fnOnDispose,
      string initialQuery
    ) : base(patientWorkflowWindowTracker)
    {
      SuggestionsViewModel = new PatientSearchResultsViewModel(
        suggestionsText,
        x => fnSelectPatient(x.PatientInfo, true),
        isSuggestionAlwaysVisible);

      _principalSystem = principalSystem;
      _updateSearch = () =>
      {
        var newQuery = _GenerateSearchParams();
        if (newQuery != null)
        {
          fnOnUpdateQuery(newQuery);
        }
      };

      // The Use* flags are still false at this point, so _GenerateSearchParams returns null and
      // this assignment reports nothing to fnOnUpdateQuery.
      Query = initialQuery;

      ExplanationText = _GetExplanationText(hasLocalClinicalConnection, noneSelectedReason, searchType);
      ExplanationVisible = ExplanationText != null;
      // The button is enabled only when a resolve action was supplied.
      ResolutionButton = new ButtonViewModel(new RelayCommand(fnResolveAction), fnResolveAction != null, "More info");

      // Emits true when a search starts and false after it ends; it is the second input of the
      // CombineLatest below.
      var subjectSearching = DisposeSafe.CreateSubject<bool>();
      SearchButton = new ButtonViewModel(new AsyncRelayCommand(async () =>
      {
        ExplanationVisible = false;
        subjectSearching.SafeOnNext(true);
        // When parameters are null, such as a PDS search with an unparsable date, no search runs
        // and the flag just returns to false.
        var newQuery = _GenerateSearchParams();
        if (newQuery != null)
        {
          await fnSearchPatients(newQuery);
        }
        subjectSearching.SafeOnNext(false);
      }), true, "Search");


      UseStructuredSearch = searchType == SearchType.Structured;
      UseQuerySearch = searchType == SearchType.QueryString;
      UsePdsSearch = searchType == SearchType.Pds;
      // The explanation starts expanded when there is no local connection or when no search can be
      // made at all.
      InitiallyExpandExplanation = !hasLocalClinicalConnection || searchType == SearchType.UnknownClinicalSystem || searchType == SearchType.NoSearchSupported;

      IsProgressIndicatorVisible = false;
      SearchResultsViewModel = new PatientSearchResultsViewModel(
        _searchResults,
        x => fnSelectPatient(x.PatientInfo,false));

      FocusManager = new FocusManager
      {
        IsFocused = true
      };

      // Suggestions are applied on the dispatcher: a non-empty list is shown under
      // suggestionsText, an empty one clears and hides the list.
      var subSuggestions = obsSuggestions
        .ObserveOn(schedulerProvider.Dispatcher)
        .Subscribe(suggestions =>
        {
          if (suggestions.Any())
          {
            SuggestionsViewModel.ShowResults(suggestionsText, suggestions.ToImmutableList(_ToPatientDetailsViewModel));
          }
          else
          {
            SuggestionsViewModel.ClearAndHideResults();
          }
        });

      // The initial false gives CombineLatest a flag value before any button press, so the first
      // search result is shown as soon as it arrives.
      var obsSuggestionsSearching = subjectSearching.SafeObservable()
        .WithInitialValue(() => false);

      // CombineLatest waits for both inputs, so the progress ring first appears on the search
      // after the first result. Trace of a later search: the flag turns true and the old data
      // re-emits, clearing results and showing the ring; the new data arrives while the flag is
      // still true; then the flag turns false and _OnResultData gets the new data.
      var subResults = obsSearchData
        .CombineLatest(obsSuggestionsSearching, (a, b) => new { SearchData = a, IsSearching = b })
        .ObserveOn(schedulerProvider.Dispatcher)
        .Subscribe(data =>
        {
          if (data.IsSearching)
          {
            SearchResultsViewModel.ClearAndHideResults();
            IsProgressIndicatorVisible = true;
            ErrorMessage = "";
          }
          else
          {
            _OnResultData(data.SearchData);
          }
        });

      // Runs after both subscriptions exist, so an initial query's result reaches the screen.
      _TriggerInitialPatientSearch();

      // The factory's own cleanup runs last, after this view model's subscriptions and flag
      // subject are gone.
      _dispose = Disposable.Create(() =>
      {
        subSuggestions.Dispose();
        subjectSearching.Dispose();
        subResults.Dispose();
        fnOnDispose();
      });
    }

    /// <summary>
    /// This is the equivalent of searching when on the screen
    /// </summary>
    private void _TriggerInitialPatientSearch()
    {
      // this is safe because the query is always going to be null/empty for structured and PDS cases
      if (!string.IsNullOrEmpty(Query))
      {
        SearchButton.Command.Execute(null);
      }
    }

    public IPatientSearchResultsViewModel SuggestionsViewModel { get; }

    public bool ExplanationVisible
    {
      get => _explanationVisible;
      private set => SetProperty(ref _explanationVisible, value);
    }

    public string ExplanationText { get; }

    public ButtonViewModel ResolutionButton { get; }

    public ButtonViewModel SearchButton { get; }

    public bool UseStructuredSearch { get; }
    public bool UseQuerySearch { get; }
    public bool UsePdsSearch { get; }
    public bool InitiallyExpandExplanation { get; }

    public string Query
    {
      get => _query;
      // Each field setter hands its value to SetPropertyWithAction with _updateSearch, keeping the
      // factory's latest parameters in step with the fields.
      set => SetPropertyWithAction(ref _query, value, _ => _updateSearch());
    }

    public string NhsNumber
    {
      get => _nhsNumber;
      set => SetPropertyWithAction(ref _nhsNumber, value, _ => _updateSearch());
    }

    public string FirstName
    {
      get => _firstName;
      set => SetPropertyWithAction(ref _firstName, value, _ => _updateSearch());
    }

    public string LastName
    {
      get => _lastName;
      set => SetPropertyWithAction(ref _lastName, value, _ => _updateSearch());
    }

    public string DateOfBirth
    {
      get => _dateOfBirth;
      set => SetPropertyWithAction(ref _dateOfBirth, value, _ => _updateSearch());
    }

    public bool IsProgressIndicatorVisible
    {
      get => _isProgressRingVisible;
      private set => SetProperty(ref _isProgressRingVisible, value);
    }

    public IPatientSearchResultsViewModel SearchResultsViewModel { get; }

    public string ErrorMessage
    {
      get => _errorMessage;
      private set => SetProperty(ref _errorMessage, value);
    }

    public FocusManager FocusManager { get; }

    public override void Dispose()
    {
      base.Dispose();
      _dispose.Dispose();
    }

    /// <summary>
    /// A missing local connection takes precedence over any search type or reason; a null return
    /// keeps the explanation hidden.
    /// </summary>
    private string _GetExplanationText(bool hasLocalClinicalConnection, NoneSelectedReason? noneSelectedReason, SearchType searchType)
    {
      if (!hasLocalClinicalConnection)
      {
        return
          "It looks like you have connected to this Organisation through the 'Organisation Switcher' and don't have a connection to your local Clinical System.\n\n" +
          "Please ensure your local Clinical System is running.\n" +
          "Once it is, then go to your initials in the toolbar, open the 'Settings' menu and make sure your Clinical System settings are correct.";
      }

      switch (searchType)
      {
        case SearchType.NoSearchSupported:
          return noneSelectedReason == NoneSelectedReason.NoPatientSelected
            ? $"There is no patient selected in {_principalSystem}. Please select one."
            : $"`Search for Patient` is not supported in {_principalSystem}.";

        case SearchType.UnknownClinicalSystem:
          return
            "There is no connection to a Clinical System currently so `Search for Patient` is not supported.";

        case SearchType.QueryString:
        case SearchType.Structured:
        case SearchType.Pds:
        default:

          // Gives null when no reason is given or when the reason is not one of the listed cases.
          if (noneSelectedReason.HasValue)
          {
            switch (noneSelectedReason.Value)
            {
              case NoneSelectedReason.NoPatientSelected:
                return $"There is no patient selected in {_principalSystem}. Please select one in {_principalSystem} or search above.";

              case NoneSelectedReason.MultipleALTATECWindows:
                return
                  "It looks like more than one ALTATEC Web window is open, or one has crashed in the background.\n\n" +
                  "To continue you can either search for a patient above, or follow the link below for more information.";

              case NoneSelectedReason.AltatecNotRunning:
                return "ALTATEC Web is not running. Please open ALTATEC Web and select a Patient or search above.";

              case NoneSelectedReason.AltatecNotResponding:
                return "ALTATEC Web is not responding. Please restart ALTATEC Web and select a Patient or search above.";
            }
          }

          return null;
      }
    }

    /// <summary>
    /// Only one Use* flag can be true for a given search type; other search types get null, and so
    /// does a PDS search without a valid date.
    /// </summary>
    private SearchParams _GenerateSearchParams()
    {
      if (UseQuerySearch)
      {
        return new SearchParamsQuery(Query ?? string.Empty);
      }

      if (UseStructuredSearch)
      {
        return new SearchParamsStructured(NhsNumber ?? string.Empty, FirstName ?? string.Empty, LastName ?? string.Empty);
      }

      if (UsePdsSearch)
      {
        // The date must parse with the yyyy-MM-dd format; a value such as "2001-02-03" gives
        // parameters, one that fails to parse gives null.
        var dateOfBirth = DateOfBirth?.TryParseDateTime("yyyy-MM-dd");
        return dateOfBirth.HasValue
          ? new SearchParamsPds(NhsNumber ?? string.Empty, dateOfBirth.Value)
          : null; // user will fix it and trigger another search
      }

      return null;
    }

    private void _OnResultData(PatientSearchData data)
    {
      IsProgressIndicatorVisible = false;

      // Holds either a result list or an error text, chosen by Success.
      var enumSearchResults = data.Results;

      if (enumSearchResults.Success)
      {
        var ssrDisplayText = _GetDisplayText(data.ResultSearch);
        // A list item keeps its previous instance when AreModelsSame finds it unchanged, so a
        // repeated search only updates the rows that differ.
        var resultPatients = enumSearchResults.Result.ToImmutableList(_ToPatientDetailsViewModel)
          // preserve equal references where all the values are the same. this helps the control update only where changes are made
          .FromNewWithExistingIfSame(SearchResultsViewModel.SearchResults.ToImmutableList(), (a,b) => a.AreModelsSame(b));

        // Preselects the first matched result that identifies the same patient as the data's
        // selected patient; unmatched identities are never preselected.
        var selectedPatient = resultPatients.FirstOrDefault(x =>
          !x.PatientInfo.PatientIdentity.IsUnmatched() &&
          x.PatientInfo.PatientIdentity.IdentifiesSamePatient(data.SelectedPatient));
        SearchResultsViewModel.ShowResults(ssrDisplayText, resultPatients, selectedPatient);
      }
      else
      {
        SearchResultsViewModel.ClearAndHideResults();
        ErrorMessage = enumSearchResults.Error;
      }

      // Only the cast that matches the parameter type succeeds; the others give null, which clears
      // the fields of the other search modes.
      var stringQuery = data.CurrentQuery as SearchParamsQuery;
      var structuredSearch = data.CurrentQuery as SearchParamsStructured;
      var pdsSearch = data.CurrentQuery as SearchParamsPds;
      // Each assignment here runs _updateSearch again, so the factory's latest parameters are
      // rebuilt from the values just written back.
      Query = stringQuery?.Query;
      NhsNumber = structuredSearch?.NhsNumber ?? pdsSearch?.NhsNumber;
      FirstName = structuredSearch?.FirstName;
      LastName = structuredSearch?.LastName;
      DateOfBirth = pdsSearch?.DateOfBirth.ToString("yyyy-MM-dd");
    }

    /// <summary>
    /// Example: structured search with FirstName "Ann", an empty LastName and NhsNumber "123" gives
    /// "Search Results: 'Ann 123'"; PDS with "123" and 3 Feb 2001 gives "Search Results: '123
    /// (2001-02-03)'".
    /// </summary>
    private static string _GetDisplayText(SearchParams resultSearch)
    {
      switch (resultSearch?.Type)
      {
        case null:
        case SearchType.UnknownClinicalSystem:
        case SearchType.NoSearchSupported:
          return string.Empty;

        case SearchType.QueryString:
          var querySearch = (SearchParamsQuery)resultSearch;
          return querySearch.Query.IsNullOrEmpty() ? "" : $"Search Results: '{querySearch.Query}'";

        case SearchType.Structured:
          var structuredSearch = (SearchParamsStructured)resultSearch;
          var seperated = new[] { structuredSearch.FirstName, structuredSearch.LastName, structuredSearch.NhsNumber }.Where(x => !x.IsNullEmptyOrWhiteSpace()).ToSeperatedString(" ");
          return $"Search Results: '{seperated}'";
        
        case SearchType.Pds:
          var pdsResultSearch = (SearchParamsPds)resultSearch;
          return $"{_searchResults}: '{pdsResultSearch.NhsNumber} ({pdsResultSearch.DateOfBirth:yyyy-MM-dd})'";

        default:
          // Reached only for a search type that none of the cases above handles.
          throw new ArgumentOutOfRangeException();
      }
    }

    private static IPatientDetailsViewModel _ToPatientDetailsViewModel(PatientInfo info)
    {
      return new PatientDetailsViewModel(info, true, false);
    }
  }
}
