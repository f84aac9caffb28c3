/*
 * Shows a list of email contacts that is filtered and sorted by fuzzy search scores against a
 * search term, and grouped by organisation display name. The SearchTerm setter's action shows the
 * spinner, records a start time and pushes the term into a typing subject. That stream is
 * throttled, then moved to the thread pool, where every contact's four scores are rewritten under
 * a lock. A second subject then signals the dispatcher to refresh the view under the same lock and
 * to recompute the no-results message and the email button. Clicking a contact records analytics
 * about the search and the visible list before the supplied callback runs.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.UI.ExternalEmail.AddContact;
using valviRel.UI.Shared.Dialogs;
using DynamicData;

namespace valviRel.UI.ExternalEmail
{
    public class DirectoryViewModel : ViewModelWithView<Directory>, IDirectoryViewModel, IDisposable
    {
        private readonly IDesktopSchedulerProvider            _schedulerProvider;
        private readonly IExternalEmailService                _externalEmailService;
        private readonly IDialogService                       _dialogService;
        private readonly Action<EmailContact>                 _onContactClicked;
        private readonly IFuzzySearchService                  _fuzzySearchService;
        /// <summary>
        /// Denominator for the visible-contacts percentage sent with contact-click analytics.
        /// </summary>
        private readonly int                                  _totalContactsCount;
        /// <summary>
        /// Denominator for the visible-groups percentage sent with contact-click analytics.
        /// </summary>
        private readonly int                                  _totalInstitutionsCount;
        /// <summary>
        /// Static, so one tracker is shared by every instance of this view model.
        /// </summary>
        static readonly AnalyticsEmailTracker                 _tracker = DesktopAnalytics.Tracker.Email();
        /// <summary>
        /// Threshold used by _FilterByScores: a contact stays visible only when its HighestScore is
        /// at least 80.
        /// </summary>
        const int                                             _filterLimit = 80;
        /// <summary>
        /// Quiet period in milliseconds before a typed term is scored; it is also subtracted from
        /// the measured typing-to-render time in analytics.
        /// </summary>
        const int                                             _throttle    = 300;

        /// <summary>
        /// Receives each search term from the SearchTerm setter and feeds the throttled scoring
        /// pipeline.
        /// </summary>
        private readonly DisposeSafeSubject<string> _typingSubject           = DisposeSafe.CreateSubject<string>();
        /// <summary>
        /// Raised from the thread pool once scores are rewritten, so the dispatcher pipeline knows
        /// the view can be refreshed.
        /// </summary>
        private readonly DisposeSafeSubject<string> _searchScoresUpdatedSubject = DisposeSafe.CreateSubject<string>(); 
        /// <summary>
        /// Guards the score fields: the worker writes them while ContactsListView.Refresh reads
        /// them through the filter and sort.
        /// </summary>
        private readonly object                     _scoresLock                 = new object();

        /// <summary>
        /// Set on each SearchTerm change; paired with _uiRendersAfterTyping to measure latency for
        /// analytics.
        /// </summary>
        private DateTimeOffset _startTyping;
        private DateTimeOffset _uiRendersAfterTyping;

        public DirectoryViewModel(IDesktopSchedulerProvider schedulerProvider,
                                  IExternalEmailService externalEmailService,
                                  IDialogService dialogService,
                                  IFuzzySearchService fuzzySearchService,
                                  Func<string, bool> isSecureEmailFn,
                                  ImmutableArray<EmailContact> contacts,
                                  string searchTerm,
                                  string directorySelector,
                                  Action<EmailContact> onContactClicked,
                                  Action onSelectNonContact,
                                  Func<bool> isSearchTermValid,
                                  Func<string, bool> isUrlValidSecureFn)
        {
            _schedulerProvider    = schedulerProvider;
            _externalEmailService = externalEmailService;
            _dialogService        = dialogService;
            _onContactClicked     = onContactClicked;
            _fuzzySearchService     = fuzzySearchService;

            // Scored with an empty term, so every contact starts with MaximumScore in all four
            // fields. These entries' scores are rewritten by the typing pipeline and read by the
            // view's filter and sort.
            var contactsWithSearchScores = contacts.ToImmutableArray(_GetContactWithSearchScores); 

            _totalContactsCount     = contacts.Length;
            // Counts distinct Institution values using their default equality; contacts with a
            // null Institution form one group of their own.
            _totalInstitutionsCount = contacts.GroupBy(x => x.Institution).Count();

            // The default view of an ObservableCollection is a ListCollectionView, which is what
            // makes the cast, CustomSort and grouping possible.
            ContactsListView =
                (ListCollectionView) CollectionViewSource.GetDefaultView(new System.Collections.ObjectModel.ObservableCollection<EmailContactWithSearchScores>(contactsWithSearchScores));
            ContactsListView.CustomSort = EmailContactWithSearchScores.ToComparable();
            ContactsListView.Filter     = _FilterByScores;
            // These groups are what ContactsListView.Groups counts in the click analytics.
            ContactsListView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(EmailContact.DisplayOrganisationName)));
            // Assigned before the pipelines below subscribe; StartWith(searchTerm) is what feeds
            // this initial term into scoring.
            SearchTerm                = searchTerm;
            ResultsHeaderInfo         = directorySelector;
            ContactClickedCommand     = new RelayCommand<EmailContact>(_OnContactClickedTrackAndAction);
            NonContactSelected        = new RelayCommand(onSelectNonContact);
            // The lambda reads SearchTerm at click time, so the wizard is prefilled with the
            // current term, not the initial one.
            OnFooterClickCommand      = new RelayCommand(() => _OpenAddContactWizard(isSecureEmailFn, SearchTerm, isUrlValidSecureFn));
            // Stays on until the first refresh on the dispatcher turns it off.
            ShowSpinner               = true;

            // Throttle emits a term only after 300 ms pass without a newer one. For example,
            // typing "ann" quickly produces one scoring pass for "ann" rather than three.
            _typingSubject.SafeObservable()
                          .StartWith(searchTerm)
                          .Throttle(TimeSpan.FromMilliseconds(_throttle), schedulerProvider.ThreadPool) //Smooths out typing 
                          .ObserveOn(schedulerProvider.ThreadPool)               //Move this work off the UI thread
                          .Subscribe(search =>
                                     {
                                         lock (_scoresLock)
                                         {
                                             // Scores use the SearchTerm property as it is at this
                                             // moment, not the throttled value passed in, so the
                                             // latest term always wins.
                                             contactsWithSearchScores.ForEach(x => _UpdateScores(x, SearchTerm)); //Update Scores First, and we then wait for update to be rendered. 
                                         }
                                         _searchScoresUpdatedSubject.SafeOnNext(search); //Emit anything to watch for when UI desires filter

                                     });


            _searchScoresUpdatedSubject.SafeObservable()
                                       .ObserveOn(schedulerProvider.Dispatcher) //Must be done on the Dispatcher thread (UI)    
                                       .Subscribe(search =>
                                                  {
                                                      ShowSpinner = false;
                                                      // Taking the same lock keeps a concurrent scoring
                                                      // pass from changing scores while the view filters,
                                                      // sorts and groups them.
                                                      lock (_scoresLock)
                                                      {
                                                          ContactsListView.Refresh(); //Should be done on the Dispatcher thread! Blocks UI in case of no item in view, treated by ShowSelectEmailButton
                                                      }
                                                      // An empty term never shows the message. For
                                                      // example, with term "zz", if every contact's
                                                      // HighestScore is below 80, Count is 0 and the
                                                      // message reads: No results for "zz".
                                                      var displaySelectEmailNoResults = !string.IsNullOrEmpty(SearchTerm) && ContactsListView.Count == 0;
                                                      NoContactsMessage               = displaySelectEmailNoResults ? $"No results for \"{SearchTerm}\"" : null;
                                                      SelectEmailButtonText           = $"Email \"{SearchTerm}\"";
                                                      // The button shows when there are no results, or
                                                      // when no contact's address equals the term ignoring
                                                      // case, and in both cases only if isSearchTermValid
                                                      // returns true. A term that exactly matches an
                                                      // existing address, with results on screen, hides
                                                      // it.
                                                      ShowSelectEmailButton =
                                                          (displaySelectEmailNoResults
                                                           || contactsWithSearchScores.None(x => x.EmailContact.EmailAddress.Equals(SearchTerm, StringComparison.InvariantCultureIgnoreCase)))
                                                          && isSearchTermValid.Invoke();
                                                      // Closes the latency window opened by _startTyping;
                                                      // the difference minus _throttle goes into click
                                                      // analytics.
                                                      _uiRendersAfterTyping   = DateTimeOffset.UtcNow;
                                                  });
        }

        public void Dispose()
        {
            _typingSubject?.Dispose();
            _searchScoresUpdatedSubject?.Dispose();
        }

        public RelayCommand<EmailContact> ContactClickedCommand { get; } 
        public ListCollectionView         ContactsListView      { get; }
        public string                     ResultsHeaderInfo     { get; }
        public RelayCommand               NonContactSelected    { get; }
        public RelayCommand               OnFooterClickCommand  { get; }

        #region Bindable Props

        public string ResultsHeaderTitle => "All contacts";

        public string SearchTerm {
            get => _searchTerm;
            set {
                this.SetPropertyWithAction(ref _searchTerm, value,
                                           searchTerm =>
                                           {
                                               ShowSpinner                    = true;
                                               // Restamped on every change, so the measured latency
                                               // runs from the latest term to the render that
                                               // follows it.
                                               _startTyping          = DateTimeOffset.UtcNow;
                                               
                                               _typingSubject.SafeOnNext(searchTerm);
                                           });
            }
        }

        public bool ShowSpinner
        {
            get => _showSpinner;
            private set => SetProperty(ref _showSpinner, value);
        }

        public bool ShowSelectEmailButton
        {
            get => _showSelectEmailButton;
            private set => SetProperty(ref _showSelectEmailButton, value);
        }

        public string NoContactsMessage
        {
            get => _noContactsMessage;
            private set => SetProperty(ref _noContactsMessage, value);
        }

        public string SelectEmailButtonText
        {
            get => _selectEmailButtonText;
            private set => SetProperty(ref _selectEmailButtonText, value);
        }

        #endregion

        /// <summary>
        /// Both wizard callbacks only close the dialog: the first one returns an already completed
        /// task, and the second ignores the contact it receives.
        /// </summary>
        private void _OpenAddContactWizard(Func<string, bool> isSecureEmailFn, string emailAddress, Func<string, bool> isUrlValidSecureFn)
        {
            _tracker.TrackAddContactFlowStarted();
            _dialogService
               .CreateAndShowModalDialog<AddContactWizardViewModel>("Add contact wizard", dialog =>
                                                                                              new AddContactWizardViewModel(isSecureEmailFn,
                                                                                                                            _schedulerProvider,
                                                                                                                            _externalEmailService,
                                                                                                                            _dialogService,
                                                                                                                            emailAddress,
                                                                                                                            () =>
                                                                                                                            {
                                                                                                                                dialog.Close();
                                                                                                                                return
                                                                                                                                    Task.CompletedTask;
                                                                                                                            },
                                                                                                                            contact => dialog.Close(),
                                                                                                                            isUrlValidSecureFn));
        }

        private bool _showSpinner;
        private bool _showSelectEmailButton;
        private string _noContactsMessage;
        private string _selectEmailButtonText;
        private string _searchTerm;
        private void _OnContactClickedTrackAndAction(EmailContact contact)
        {
            // Returns 0 when the denominator is 0 and treats a null numerator as 0. For example, 3
            // of 8 gives 37.5, which rounds away from zero to 38.
            double GetSafePercentageRoundedUp(int? numerator, int denominator) => denominator == 0 ? 0 : Math.Round(((double) numerator.GetValueOrDefault() / denominator) * 100, 0, MidpointRounding.AwayFromZero);
            // When the term is blank, every term-based metric below reports 0 or false instead of
            // being computed.
            var isSearchTermNullEmptyOrWhitespace = SearchTerm.IsNullEmptyOrWhiteSpace(); 
            // Word count splits on single spaces and drops empty pieces, so "ann  lee" counts 2.
            // The exact-match flag compares the lowercased address with the lowercased, trimmed
            // term. The position is 1-based within the filtered, sorted view, and both percentages
            // compare the visible items and groups with the totals taken at construction.
            _tracker.TrackClinicianContactMenuItemClick(
                                                        contact.ExternalEmailContactId,
                                                        isSearchTermNullEmptyOrWhitespace ? 0 : SearchTerm.Length,
                                                        isSearchTermNullEmptyOrWhitespace ? 0 : SearchTerm.Split(' ')
                                                                       .WhereNot(s => s.IsNullOrEmpty())
                                                                       .Count(),
                                                        !isSearchTermNullEmptyOrWhitespace && contact.EmailAddress.ToLower().Equals(SearchTerm.ToLower().Trim()),
                                                        !isSearchTermNullEmptyOrWhitespace && _ContactMatchesOnDisplayName(contact),
                                                        !isSearchTermNullEmptyOrWhitespace && _ContactMatchesOnEmailAddress(contact),
                                                        !isSearchTermNullEmptyOrWhitespace && _ContactMatchesOnServiceName(contact),
                                                        !isSearchTermNullEmptyOrWhitespace && _ContactMatchesOnInstitutionName(contact),
                                                        ContactsListView.Cast<EmailContactWithSearchScores>().Select(x=>x.EmailContact).IndexOf(contact)+1,
                                                        ContactsListView.Count,
                                                        GetSafePercentageRoundedUp(ContactsListView?.Count, _totalContactsCount),
                                                        ContactsListView.Groups?.Count ?? 0,
                                                        GetSafePercentageRoundedUp(ContactsListView.Groups?.Count, _totalInstitutionsCount),
                                                        contact.ContactSourceType.ToString(),
                                                        nameof(DirectoryType.ComponentDirectory),
                                                        (_uiRendersAfterTyping - _startTyping).TotalMilliseconds - _throttle 
                                                       );

            // Runs only after the tracking call, so the analytics see the list exactly as it was
            // clicked.
            _onContactClicked(contact);
        }

        /// <summary>
        /// A null Institution or Name makes the lifted comparison null &gt;= 0, which is false.
        /// </summary>
        private bool _ContactMatchesOnInstitutionName(EmailContact contact) =>
            contact.Institution?.Name?.IndexOf(SearchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0;

        /// <summary>
        /// Case-insensitive substring test of the term within the service display name.
        /// </summary>
        private bool _ContactMatchesOnServiceName(EmailContact contact) => contact.DisplayServiceName.IndexOf(SearchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0;

        /// <summary>
        /// Case-insensitive substring test of the term within the email address.
        /// </summary>
        private bool _ContactMatchesOnEmailAddress(EmailContact contact) => contact.EmailAddress.IndexOf(SearchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0;

        /// <summary>
        /// A null DisplayName yields false through the lifted comparison.
        /// </summary>
        private bool _ContactMatchesOnDisplayName(EmailContact contact) => contact.DisplayName?.IndexOf(SearchTerm, StringComparison.InvariantCultureIgnoreCase) >= 0;

        /// <summary>
        /// Items of any other type are rejected as well.
        /// </summary>
        private static bool _FilterByScores(object item) => item is EmailContactWithSearchScores x && x.HighestScore >= _filterLimit;
        
        /// <summary>
        /// The empty term makes each score method return MaximumScore, so every contact passes the
        /// filter before the first scoring pass.
        /// </summary>
        private EmailContactWithSearchScores _GetContactWithSearchScores(EmailContact emailContact) =>
            new(emailContact)
            {
                EmailAddressScore = _GetEmailAddressScore(emailContact, string.Empty),
                DisplayNameScore  = _GetDisplayNameScore(emailContact, string.Empty),
                ServiceScore      = _GetServiceScore(emailContact, string.Empty),
                InstitutionScore  = _GetInstitutionScore(emailContact, string.Empty)
            };

        /// <summary>
        /// All four scores are replaced together under the caller's lock, so the filter never sees
        /// a mix of old and new scores for one term.
        /// </summary>
        private void _UpdateScores(EmailContactWithSearchScores contactWithScores, string searchTerm)
        {
            contactWithScores.EmailAddressScore = _GetEmailAddressScore(contactWithScores.EmailContact, searchTerm);
            contactWithScores.DisplayNameScore  = _GetDisplayNameScore(contactWithScores.EmailContact, searchTerm);
            contactWithScores.ServiceScore      = _GetServiceScore(contactWithScores.EmailContact, searchTerm);
            contactWithScores.InstitutionScore  = _GetInstitutionScore(contactWithScores.EmailContact, searchTerm);
        }

        /// <summary>
        /// A null, empty or whitespace term gives MaximumScore; otherwise both the term and the
        /// address are lowercased before scoring.
        /// </summary>
        private int _GetEmailAddressScore(EmailContact emailContact, string searchTerm)
        {
            return searchTerm.IsNullEmptyOrWhiteSpace() ? _fuzzySearchService.MaximumScore : _fuzzySearchService.GetScore(searchTerm.ToLower(), emailContact.EmailAddress.ToLower());
        }

        /// <summary>
        /// A contact with no display name scores MinimumScore for any non-blank term.
        /// </summary>
        private int _GetDisplayNameScore(EmailContact emailContact, string searchTerm)
        {
            return searchTerm.IsNullEmptyOrWhiteSpace()
                       ? _fuzzySearchService.MaximumScore
                       : emailContact.DisplayName is null
                           ? _fuzzySearchService.MinimumScore
                           : _fuzzySearchService.GetScore(searchTerm.ToLower(), emailContact.DisplayName.ToLower());
        }

        /// <summary>
        /// Scores against Service.Name; a missing Service scores MinimumScore for any non-blank
        /// term.
        /// </summary>
        private int _GetServiceScore(EmailContact emailContact, string searchTerm)
        {
            return searchTerm.IsNullEmptyOrWhiteSpace()
                       ? _fuzzySearchService.MaximumScore
                       : emailContact.Service is null
                           ? _fuzzySearchService.MinimumScore
                           : _fuzzySearchService.GetScore(searchTerm.ToLower(), emailContact.Service.Name.ToLower());
        }

        /// <summary>
        /// Scores against Institution.Name; a missing Institution scores MinimumScore for any
        /// non-blank term.
        /// </summary>
        private int _GetInstitutionScore(EmailContact emailContact, string searchTerm)
        {
            return searchTerm.IsNullEmptyOrWhiteSpace()
                       ? _fuzzySearchService.MaximumScore
                       : emailContact.Institution is null
                           ? _fuzzySearchService.MinimumScore
                           : _fuzzySearchService.GetScore(searchTerm.ToLower(), emailContact.Institution.Name.ToLower());
        }
    }
}
