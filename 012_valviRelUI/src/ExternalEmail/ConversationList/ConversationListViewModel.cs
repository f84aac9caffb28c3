/*
 * Keeps a paged, filtered, live-updating list of clinician email conversations ready for binding.
 * Two commands fetch pages into one keyed cache: one loads automatically when the current filter
 * shows nothing, and the other loads more through the marker item. Conversations pushed by the
 * messaging service update the same cache. A request state for each filter records the oldest
 * loaded timestamp and whether more pages exist, and the list shows only conversations at or after
 * that timestamp, so gaps in unloaded history never appear. Each change to a request state is
 * pushed through a subject, which makes the list predicate and load-more availability be evaluated
 * again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces.ClinicianMessaging;
using valviRel.ServiceLayer.Services;
using valviRel.Shared.Classes;
using valviRel.Shared.Patient;
using DynamicData;
using DynamicData.Binding;
using ReactiveUI;

namespace valviRel.UI.ExternalEmail.ConversationList
{
    public class ConversationListViewModel : ViewModelBase, IDisposable
    {
        private static readonly AnalyticsEmailTracker _tracker = AnalyticsTrackerExtensions.Email(DesktopAnalytics.Tracker);
        private readonly CompositeDisposable _compositeDisposable = new CompositeDisposable();
        private readonly IClinicianMessagingService _clinicianMessagingService;
        private readonly int _conversationsPerRequest;

        /// <summary>
        /// Keyed by the filter's FolderId. An id outside these three keys makes the dictionary
        /// indexer in _FilterIncludesConversation throw.
        /// </summary>
        private readonly Dictionary<string, Func<ConversationSummary, bool>> _folderFilters;
        private readonly LoadingMoreMarker _loadingMoreMarker;
        private valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter _currentFilter;
        private bool _isLoadingConversations;
        private bool _loadingConversationsFailed;
        private bool _loadMoreFailed;
        /// <summary>
        /// Not readonly, because a hub disconnect replaces it with a pruned copy. A filter with no
        /// entry here has its whole list hidden by _CreateFilterPredicate.
        /// </summary>
        private Dictionary<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter, valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationRequestState> _requestStates = new Dictionary<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter, valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationRequestState>();
        /// <summary>
        /// Each emission makes the list filter predicate and LoadMoreCommand's canExecute be
        /// evaluated again against the updated request state.
        /// </summary>
        private readonly Subject<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationRequestState> _latestRequest = new Subject<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationRequestState>();
        /// <summary>
        /// Holds the ConversationSummary items and the single LoadingMoreMarker, keyed by Id, so a
        /// pushed update for a known id replaces or updates its entry rather than duplicating it.
        /// </summary>
        private readonly SourceCache<IConversationListItem, string> _conversations = new SourceCache<IConversationListItem, string>(x => x.Id);
        private ConversationSummary _selectedConversation;

        public ConversationListViewModel(
            IClinicianMessagingService clinicianMessagingService,
            IDesktopSchedulerProvider schedulerProvider,
            UserIdentity userIdentity,
            valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter conversationFilter,
            int conversationsPerRequest,
            string workspaceName)
        {
            _clinicianMessagingService = clinicianMessagingService;
            _conversationsPerRequest = conversationsPerRequest;
            _currentFilter = conversationFilter;
            _folderFilters = _CreateFolderFilters(clinicianMessagingService, userIdentity);
            // The lambda reads LoadMoreCommand only when the marker is invoked, so the marker can
            // be built before the command exists.
            _loadingMoreMarker = new LoadingMoreMarker(new RelayCommand(() => ((ICommand)LoadMoreCommand).Execute(CurrentFilter)));
            // Must run before _CreateLoadMoreCommand, whose canExecute observes Conversations.
            Conversations = _DefineConversationList(schedulerProvider);
            // WhenAnyValue also emits the current value, so the selection is cleared once during
            // construction as well as on every filter change.
            this.WhenAnyValue(x => x.CurrentFilter).Subscribe(_ => SelectedConversation = null).DisposeWith(_compositeDisposable);
            // Subscribing the trigger inside _CreateLoadWhenEmptyCommand starts the initial load
            // immediately, because WhenAnyValue emits the starting filter. Later filter changes
            // reload only if that filter has no state or none of its cached conversations are
            // visible.
            LoadWhenEmptyCommand = _CreateLoadWhenEmptyCommand(schedulerProvider, this.WhenAnyValue(x => x.CurrentFilter).Where(filter =>
                !_requestStates.TryGetValue(filter, out ConversationRequestState requestState) ||
                !_HasConversations(requestState)
            ));
            // Created after LoadWhenEmptyCommand because its canExecute observes
            // LoadWhenEmptyCommand.IsExecuting.
            LoadMoreCommand = _CreateLoadMoreCommand(schedulerProvider, _loadingMoreMarker);
            // Failed results are dropped here and only clear or set the failure flags. The request
            // state is updated before the page is added, and the new items then pass through the
            // refreshed predicate as they arrive.
            LoadWhenEmptyCommand.Merge(LoadMoreCommand)
                .Where(r =>
                    r.Success)
                .Do(_UpdateRequestState)
                .Subscribe(result =>
                {
                    _conversations.AddOrUpdate(result.Conversations.Map(workspaceName));
                })
                .DisposeWith(_compositeDisposable);
            clinicianMessagingService.ConversationUpdates.Subscribe(conversation =>
                {
                    // The conversation must be in the cache before _UpdateRequestStates looks it
                    // up by id.
                    _AddOrUpdateConversation(conversation);
                    _UpdateRequestStates(conversation);
                })
                .DisposeWith(_compositeDisposable);
            // While the hub is not Open, every filter change (and the current filter at the moment
            // of disconnecting) prunes the states to the one for that filter, or to none.
            // Switching to Never when Open stops the pruning.
            clinicianMessagingService.HubConnectionStatus.Select(status =>
                    status == HubConnectionState.Open ? Observable.Never<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter>() : this.WhenAnyValue(x => x.CurrentFilter)
                )
                .Switch()
                .Subscribe(filter =>
                {
                    _requestStates = _requestStates.Keys
                        .Where(x => x.Equals(filter))
                        .ToDictionary(x => x, x => _requestStates[x]);
                })
                .DisposeWith(_compositeDisposable);
            // Each time the hub reports Connected, all request states are cleared. Filter
            // predicates then hide every conversation until a load for the current filter rebuilds
            // its state, so a reconnect reloads it; the initial value (index 0) needs no reload, as
            // the initial load is already running.
            clinicianMessagingService.HubConnectionStatus.Select((status, index) => (status, index))
                .Where(x => x.status == HubConnectionState.Open)
                .Subscribe(x =>
                {
                    _requestStates.Clear();
                    // The first emission of the status stream has index 0.
                    if (x.index > 0)
                        ((ICommand)LoadWhenEmptyCommand).Execute(CurrentFilter);
                })
                .DisposeWith(_compositeDisposable);
        }

        public ReadOnlyObservableCollection<IConversationListItem> Conversations { get; }

        public valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter CurrentFilter
        {
            get => _currentFilter;
            set => SetProperty(ref _currentFilter, value);
        }

        public ReactiveCommand<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter, GetConversationsResult> LoadWhenEmptyCommand { get; }

        public ReactiveCommand<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter, GetConversationsResult> LoadMoreCommand { get; }

        public bool IsLoadingConversations
        {
            get => _isLoadingConversations;
            set => SetProperty(ref _isLoadingConversations, value);
        }

        public bool LoadingConversationsFailed
        {
            get => _loadingConversationsFailed;
            set => SetProperty(ref _loadingConversationsFailed, value);
        }

        private bool LoadMoreFailed
        {
            get => _loadMoreFailed;
            // Mirrors the failure onto the marker item so the list can show a load-more error.
            set => SetPropertyWithAction(ref _loadMoreFailed, value, failed => _loadingMoreMarker.LoadingError = failed);
        }

        public ConversationSummary SelectedConversation
        {
            get => _selectedConversation;
            set => SetProperty(ref _selectedConversation, value);
        }

        private Dictionary<string, Func<ConversationSummary, bool>> _CreateFolderFilters(IClinicianMessagingService clinicianMessagingService, UserIdentity userIdentity)
        {
            // If no to-assign group exists, the id stays null and the "Unassigned" predicate
            // matches nothing.
            var unassignedGroupId = clinicianMessagingService.GetToAssignUserGroup()?.UserGroupId;
            return new Dictionary<string, Func<ConversationSummary, bool>>
            {
                ["Assigned to you"] = conversation => userIdentity?.Id != null && conversation.AssignedUserId == userIdentity.Id,
                ["Unassigned"] = conversation => unassignedGroupId != null && conversation.AssignedGroupId == unassignedGroupId,
                ["All"] = _ => true,
            };
        }

        /// <summary>
        /// True only when something has been loaded for the filter and at least one cached
        /// conversation is visible under it. A null MinLastUpdated, as after an empty first page,
        /// counts as nothing loaded.
        /// </summary>
        private bool _HasConversations(ConversationRequestState requestState) =>
            requestState.MinLastUpdated.HasValue &&
            _conversations.Items.OfType<ConversationSummary>().Any(c => _FilterIncludesConversation(requestState.Filter, c) && c.LastUpdated >= requestState.MinLastUpdated);

        private bool _FilterIncludesConversation(
            valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter conversationFilter,
            ConversationSummary conversation,
            bool includeSelectedRead = false)
        {
            // includeSelectedRead lets the selected conversation stay listed under ExcludeRead
            // after it becomes read. Without it, reading the conversation would remove it from the
            // list while it is open.
            return _folderFilters[conversationFilter.FolderId](conversation) &&
                conversationFilter.Subfolder.IncludesConversation(conversation) &&
                (!conversationFilter.ExcludeRead || conversation.UnreadCount > 0 || includeSelectedRead) &&
                (conversationFilter.Patient == null || _PatientMatches(conversationFilter.Patient.PatientIdentity, conversation.PatientIdentity));
        }

        private static bool _PatientMatches(PatientIdentity a, PatientIdentity b)
        {
            // An unmatched identity matches only another unmatched identity; otherwise identity
            // comparison decides.
            return a.IsUnmatched() ? b.IsUnmatched() : a.IdentifiesSamePatient(b);
        }

        private Func<IConversationListItem, bool> _CreateFilterPredicate(
            valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter filter,
            ConversationSummary selectedConversation)
        {
            // No state means nothing has been loaded for this filter, so every item, the marker
            // included, is hidden.
            if (!_requestStates.TryGetValue(filter, out var state))
            {
                return _ => false;
            }

            return item =>
            {
                switch (item)
                {
                    case LoadingMoreMarker _:
                        // The marker is always kept, and the view shows its loading or error
                        // flags.
                        return true;
                    // Conversations older than the oldest loaded timestamp may have unloaded
                    // neighbours, so they are hidden. When MinLastUpdated is null the lifted
                    // comparison is false, so every conversation is hidden.
                    case ConversationSummary c when c.LastUpdated >= state.MinLastUpdated:
                        return _FilterIncludesConversation(filter, c, c.Id == selectedConversation?.Id);
                    default:
                        return false;
                }
            };
        }

        private ReactiveCommand<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter, GetConversationsResult> _CreateLoadWhenEmptyCommand(
            IDesktopSchedulerProvider schedulerProvider,
            IObservable<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter> commandTrigger)
        {
            var command = ReactiveCommand.CreateFromObservable((valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter filter) =>
                Observable.FromAsync(cancellationToken =>
                        _GetConversations(filter, null, cancellationToken), schedulerProvider.Dispatcher)
                    .TakeUntil(this.WhenAnyValue(x => x.CurrentFilter).Where(f => !f.Equals(filter))), null, schedulerProvider.Dispatcher);
            command.IsExecuting.Subscribe(isExecuting =>
            {
                if (isExecuting)
                {
                    // A new load clears both failure flags, so earlier errors do not linger during
                    // the retry.
                    LoadMoreFailed = false;
                    LoadingConversationsFailed = false;
                }

                IsLoadingConversations = isExecuting;
            }).DisposeWith(_compositeDisposable);
            // Sets the failure flag from each completed result; a request cancelled by a filter
            // change emits nothing and leaves the flag unchanged.
            command.Select(r => r.Success).Subscribe(success => LoadingConversationsFailed = !success).DisposeWith(_compositeDisposable);
            commandTrigger.Subscribe(filter => ((ICommand)command).Execute(filter)).DisposeWith(_compositeDisposable);
            return command;
        }

        private ReactiveCommand<valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter, GetConversationsResult> _CreateLoadMoreCommand(
            IDesktopSchedulerProvider schedulerProvider,
            LoadingMoreMarker loadingMoreMarker)
        {
            // Load-more is allowed only when the filter has state, HasMore is set and something is
            // visible, no empty-load is running, and the last load-more has not failed. The filter
            // comes from either a filter change or the latest request.
            var canExecute = Observable.CombineLatest(
                Observable.Merge(
                    this.WhenAnyValue(x => x.CurrentFilter),
                    _latestRequest.Select(r => r.Filter)
                ).CombineLatest(
                    Conversations.ToObservableChangeSet(),
                    (filter, _) => _CanRequestMore(filter)
                ),
                LoadWhenEmptyCommand.IsExecuting,
                this.WhenAnyValue(x => x.LoadMoreFailed),
                (canRequest, isLoading, loadMoreFailed) => canRequest && !isLoading && !loadMoreFailed);
            var command = ReactiveCommand.CreateFromObservable((valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter filter) =>
                Observable.FromAsync(cancellationToken =>
                        _GetConversations(filter, _requestStates.GetOrAdd(filter, f => new ConversationRequestState(f)).MinLastUpdated, cancellationToken), schedulerProvider.Dispatcher)
                    .TakeUntil(this.WhenAnyValue(x => x.CurrentFilter).Where(f => !f.Equals(filter))), canExecute, schedulerProvider.Dispatcher);
            command.IsExecuting.Subscribe(isExecuting =>
            {
                if (isExecuting)
                {
                    LoadMoreFailed = false;
                    LoadingConversationsFailed = false;
                }

                loadingMoreMarker.IsLoading = isExecuting;
            }).DisposeWith(_compositeDisposable);
            // A filter change emits true here, clearing LoadMoreFailed so load-more is enabled
            // again for the new filter.
            Observable.Merge(
                    command.Select(r => r.Success),
                    this.WhenAnyValue(x => x.CurrentFilter).Select(_ => true)
                )
                .Subscribe(success => LoadMoreFailed = !success).DisposeWith(_compositeDisposable);
            return command;
        }

        private async Task<GetConversationsResult> _GetConversations(
            valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter filter,
            DateTimeOffset? updatedBefore,
            CancellationToken cancellationToken)
        {
            var stopwatch = Stopwatch.StartNew();
            var result = await _clinicianMessagingService.GetConversations(
                filter,
                updatedBefore,
                _conversationsPerRequest,
                cancellationToken);
            // Records the page outcome, size, filter shape and elapsed time, including whether the
            // request was cancelled.
            _tracker.TrackClinicianConversationsPageLoaded(
                result.Success,
                result.Conversations.Count,
                filter.FolderId,
                filter.Subfolder.ToString(),
                filter.ExcludeRead,
                filter.Patient != null,
                filter.Patient?.PatientIdentity != null,
                _conversationsPerRequest,
                updatedBefore,
                stopwatch.Elapsed.TotalMilliseconds,
                cancellationToken.IsCancellationRequested);
            return result;
        }

        private void _UpdateRequestState(GetConversationsResult result)
        {
            var requestState = _requestStates.GetOrAdd(result.Filter, f => new ConversationRequestState(f));
            // An empty page leaves MinLastUpdated unchanged, so the visible range does not move.
            if (result.Conversations.Any())
            {
                requestState.MinLastUpdated = _MinNotNull(requestState.MinLastUpdated, result.MinLastUpdated);
            }

            // A full page implies more may exist. For example, with 20 per request, a page of 20
            // sets HasMore and a page of 7 clears it. An exact final page of 20 needs one more
            // request returning 0 to clear it.
            requestState.HasMore = result.Conversations.Count == _conversationsPerRequest;
            _latestRequest.OnNext(requestState);
        }

        /// <summary>
        /// Minimum of two nullable times where null means unknown rather than smallest. For
        /// example, null and 10:00 give 10:00.
        /// </summary>
        private static DateTimeOffset? _MinNotNull(DateTimeOffset? a, DateTimeOffset? b)
        {
            if (a == null)
            {
                return b;
            }

            if (b == null)
            {
                return a;
            }

            return new[] { a.Value, b.Value }.Min();
        }

        private ReadOnlyObservableCollection<IConversationListItem> _DefineConversationList(IDesktopSchedulerProvider schedulerProvider)
        {
            // The marker is added first and stays in the cache for the whole lifetime, so the
            // filter predicate alone decides whether it shows.
            _conversations.AddOrUpdate(_loadingMoreMarker);
            // The filter and sort run again for a conversation whenever its LastUpdated,
            // IsArchived or PatientIdentity changes. The marker contributes no refresh signals.
            var lastUpdateChanges = _conversations.Connect().AutoRefreshOnObservable(x =>
            {
                return x is ConversationSummary summary ? summary.WhenAnyValue(y => y.LastUpdated, y => y.IsArchived, y => y.PatientIdentity) : Observable.Empty<(DateTimeOffset, bool, PatientIdentity)>();
            });

            // The predicate is rebuilt whenever the current filter, the latest request state or
            // the selected conversation changes.
            lastUpdateChanges.Filter(Observable.CombineLatest(
                Observable.Merge(
                    this.WhenAnyValue(x => x.CurrentFilter),
                    _latestRequest.Select(r => r.Filter)
                ),
                this.WhenAnyValue(x => x.SelectedConversation),
                _CreateFilterPredicate
            )).Sort(SortExpressionComparer<IConversationListItem>.Descending(x => x.LastUpdated)).ObserveOn(schedulerProvider.Dispatcher)
                .Bind(out var conversations).Subscribe()
                .DisposeWith(_compositeDisposable);
            return conversations;
        }

        private void _AddOrUpdateConversation(PatientEmailConversation conversation)
        {
            _conversations.Edit(updater =>
            {
                // An existing summary is updated in place so its property notifications drive the
                // auto-refresh above. Otherwise a new summary is created and added.
                if (updater.Lookup(conversation.Id) is var item && item.HasValue && item.Value is ConversationSummary conversationSummary)
                {
                    conversationSummary.UpdateFrom(conversation);
                }
                else
                {
                    updater.AddOrUpdate(new ConversationSummary(conversation));
                }
            });
        }

        private void _UpdateRequestStates(PatientEmailConversation conversation)
        {
            if (_conversations.Lookup(conversation.Id) is var result &&
                result.HasValue && result.Value is ConversationSummary conversationSummary)
            {
                // Only states with no further pages can safely extend downward, because for those
                // every older conversation has already been loaded. The loop lowers MinLastUpdated
                // to the pushed conversation's time when it is older and matches the filter. A
                // state with a null timestamp, as after an empty result, also takes this time, so
                // the conversation becomes visible.
                foreach (var state in _requestStates.Values.Where(s => !s.HasMore && (s.MinLastUpdated == null || conversationSummary.LastUpdated < s.MinLastUpdated) && _FilterIncludesConversation(s.Filter, conversationSummary)))
                {
                    state.MinLastUpdated = conversationSummary.LastUpdated;
                }

                if (_requestStates.TryGetValue(CurrentFilter, out var filterState))
                {
                    // Re-emits the current filter's state so the list predicate picks up the
                    // lowered timestamp.
                    _latestRequest.OnNext(filterState);
                }
            }
        }

        /// <summary>
        /// Requires existing state, a further page and at least one visible conversation. The last
        /// condition leaves an empty list to LoadWhenEmptyCommand.
        /// </summary>
        private bool _CanRequestMore(valviRel.ServiceLayer.Entities.ClinicianMessaging.ConversationFilter filter) => _requestStates.TryGetValue(filter, out var requestState) && requestState.HasMore && _HasConversations(requestState);

        public void Dispose()
        {
            _compositeDisposable?.Dispose();
            _latestRequest?.Dispose();
            _conversations?.Dispose();
            LoadWhenEmptyCommand?.Dispose();
            LoadMoreCommand?.Dispose();
        }
    }
}
