/*
 * Keeps two latest-value states: a command stack state (server commits, local commands, undo and
 * redo) and a query model built from that state's latest content model. Changes to commit state go
 * through _CommitStateUpdate, which replaces the state and can also tick an eager subject. Two
 * subscriptions made in the constructor rebuild the query model on the thread pool: one after a
 * one-second quiet period in commit state changes, and one at once on each eager tick. A rebuild
 * is skipped when the query model already wraps the same content model instance. Readers either
 * read the latest values or subscribe to projections of them.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Extensions;
using valviRel.Shared.Classes;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Unit = Valvirel.Library.Extensions.Unit;

#nullable enable
namespace valviRel.ServiceLayer.Content
{
    public class ContentStateManager : IDisposable, IContentStateManager
    {
        /// <summary>
        /// Throttle window: for example, three commands added 200 ms apart cause a single throttled
        /// rebuild about one second after the last one.
        /// </summary>
        private static readonly TimeSpan _queryModelUpdateThrottle = TimeSpan.FromSeconds(1);

        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IContentModelConverter _contenModelConverter;

        /// <summary>
        /// Holds the command stack state that all history, undo/redo and query rebuilds read from,
        /// starting from the empty state.
        /// </summary>
        private readonly LatestValueObservable<IContentCommandStackState> _obsCommitState = LatestValueObservable.CreateObjectEquality(ContentCommandStackState.Empty);
        /// <summary>
        /// Ticked by _CommitStateUpdate when processEagerly is true, so the query model is rebuilt
        /// without waiting for the throttle.
        /// </summary>
        private readonly DisposeSafeSubject<Unit> _subjectProcessEager = DisposeSafe.CreateSubject<Unit>();
        private readonly IDisposable _dispose;

        /// <summary>
        /// Query model derived from commit state, paired with a flag telling subscribers whether
        /// the last rebuild came from the eager path; it starts empty with that flag set.
        /// </summary>
        private readonly LatestValueObservable<ModelChange> _obsQueryState = LatestValueObservable.CreateObjectEquality(new ModelChange(ContentQueryModel.Empty, true));

        public ContentStateManager(ISchedulerProvider schedulerProvider, IContentModelConverter contenModelConverter)
        {
            _schedulerProvider = schedulerProvider;
            _contenModelConverter = contenModelConverter;

            // The throttled path emits only after commit state has been quiet for the full window,
            // and it times on the thread pool scheduler.
            var obsThrottled = _GetObservableCommitState()
                .Throttle(_queryModelUpdateThrottle, schedulerProvider.ThreadPool);
            var obsThrottledModelChanges = _ObserveModelChanges(obsThrottled, false);

            // Both paths write the same query state. Whichever runs second finds the content model
            // reference already matching and leaves the state unchanged.
            var obsEagerModelChanges = _ObserveModelChanges(_subjectProcessEager.SafeObservable(), true);

            // Collects teardown of both state holders, the eager subject and both rebuild
            // subscriptions, so that Dispose needs only one call.
            _dispose = Disposable.Create(() =>
            {
                _obsCommitState.Dispose();
                _obsQueryState.Dispose();
                _subjectProcessEager.Dispose();
                obsThrottledModelChanges.Dispose();
                obsEagerModelChanges.Dispose();
            });
        }

        /// <summary>
        /// A null reason gives null; otherwise the reason is looked up by Id in the current query
        /// model and may also be null.
        /// </summary>
        public ReasonForCalling? GetReason(IReasonForCalling? reason)
        {
            if (reason == null) return null;
            return _GetReasonData(reason.Id)?.Reason;
        }

        public ReasonForCalling? GetReasonAtCommit(IReasonForCalling reason, string commitId)
        {
            var commit = _LatestCommitState().ServerCommitResults.FirstOrDefault(x => x.Identity.Id == commitId);
            if (commit == null)
            {
                Log.Error("Could not find Commit\nId: " + commitId + "\nReason: " + reason.Reason);
                return null;
            }

            // Prefers the entry as it stood after the commit and falls back to its state before
            // it, which covers an entry that the commit removed.
            var origEntry = commit.OutputModel.Entries.FirstOrDefault(x => x.Id == reason.Id) ?? commit.InputModel.Entries.FirstOrDefault(x => x.Id == reason.Id);
            if (origEntry == null)
            {
                Log.Error("Could not find Reason: " + reason.Reason);
                return null;
            }

            var title = origEntry.Title + "\nHistoric Version: " + _DisplayDate(commit.Identity.CommitTime);
            // The clone gets a fresh Guid Id so it sits beside the live entry without replacing
            // it. Its title carries the commit time.
            var clonedNewId = new ContentEntry(Guid.NewGuid().ToString(), title, origEntry.IsVisible, origEntry.SearchTerms, origEntry.EntityDetails);

            // Only the query state changes here, and the commit state is left alone. Because the
            // new content model is a different instance, the next rebuild from commit state drops
            // the clone.
            _obsQueryState.UpdateFromExisting(mc =>
            {
                var queryModel = mc.Model;
                var contentModel = queryModel.ContentModel;

                // Entries cloned by earlier calls are found by the Ids in HistoricVersions and
                // removed, so only the newest clone is kept.
                var pastClones = queryModel.HistoricVersions.Any()
                    ? contentModel.Entries.FilterToImmutableArray(ce => queryModel.HistoricVersions.Any(hv => hv.Id == ce.Id))
                    : ImmutableArray<ContentEntry>.Empty;

                var updatedEntries = contentModel.Entries
                    .RemoveRange(pastClones)
                    .Add(clonedNewId);

                var final = _BuildQueryStateFromContentModel(contentModel.WithEntries(updatedEntries), new[] { clonedNewId.Id }.ToImmutableHashSet());
                // Marked as not eager, like a throttled rebuild.
                return new ModelChange(final, false);
            });

            // Reads the clone back through the rebuilt query model so that the returned reason is
            // the converted one rather than the raw entry.
            var newItem = _obsQueryState.LatestValue.Model.GetQueryModel(clonedNewId.Id);
            if (newItem == null)
            {
                Log.Error("Could not find Id after clone. Reason: {reason}", reason.Reason);
                return null;
            }

            return newItem.Reason;
        }

        public ContentQueryItem? GetQueryModel(string reasonId) => _GetReasonData(reasonId);

        /// <summary>
        /// Returns the item's single section set as a one-element array, or an empty array when the
        /// reason is unknown.
        /// </summary>
        public ImmutableArray<ContentQuerySectionSet> GetReachedSections(string reasonId)
        {
            var item = _GetReasonData(reasonId);
            return item == null ? ImmutableArray<ContentQuerySectionSet>.Empty : ImmutableArray.Create(item.SectionSet);
        }

        public ImmutableArray<ContentEntityMappingData> GetAllEntityMaps() => _GetCurrentQueryState().EntityMaps;

        /// <summary>
        /// Passes the eager flag through so subscribers can tell an immediate rebuild from a
        /// throttled one.
        /// </summary>
        public IObservable<CompleteReasonSet> GetObservableAllReasonsForCalling()
        {
            return _obsQueryState.GetObservable()
                .Select(x => new CompleteReasonSet(x.Model.AllReasonsForCalling, x.EagerRaise));
        }

        public IObservable<ImmutableArray<ReasonEntity>> GetObservableEntities()
        {
            return _obsQueryState.GetObservable()
                .Select(mc => _MapAllEntities(mc.Model.ContentModel));
        }

        public ImmutableArray<ReasonEntity> GetAllEntities() => _MapAllEntities(_GetCurrentQueryState().ContentModel);

        /// <summary>
        /// ImmutableArray equality compares the underlying array instance, so mapping reruns only
        /// when the commit list itself is replaced.
        /// </summary>
        public IObservable<ImmutableArray<ContentCommitDisplay>> GetObservableServerCommits()
        {
            return _GetObservableCommitState()
                .Select(x => x.ServerCommitResults)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .DistinctUntilChangedStruct()
                .Select(_MapServerCommits);
        }

        public IObservable<ImmutableArray<ContentCommandDisplay>> GetObservableLocalCommands()
        {
            return _GetObservableCommitState()
                .Select(x => x.LocalCommandResults)
                .ObserveOn(_schedulerProvider.ThreadPool)
                .DistinctUntilChangedStruct()
                .Select(_MapLocalCommands);
        }

        /// <summary>
        /// Pairs the server commits with whether this reason has pending local item commands, then
        /// builds the card's history on the thread pool.
        /// </summary>
        public IObservable<CardHistory> GetObservableCardHistory(string reasonId)
        {
            return _GetObservableCommitState()
                .Select(x => new
                {
                    x.ServerCommitResults,
                    AnyLocalChanges = _AnyCommandsByReason(reasonId, x.NetLocalCommands)
                })
                .ObserveOn(_schedulerProvider.ThreadPool)
                .DistinctUntilChangedReference()
                .Select(x => _MapCardHistory(reasonId, x.ServerCommitResults, x.AnyLocalChanges));
        }

        /// <summary>
        /// An unknown commit Id gives an empty array. Unlike local commands, these displays are
        /// generated with the model converter.
        /// </summary>
        public ImmutableArray<ContentCommandDisplay> GetCommandsForCommit(string commitId)
        {
            var commit = _LatestCommitState().ServerCommitResults.FirstOrDefault(x => x.Identity.Id == commitId);
            if (commit == null) return ImmutableArray<ContentCommandDisplay>.Empty;
            return commit.CommandResults.ToImmutableArray(x => x.GenerateDisplay(_contenModelConverter));
        }

        public ImmutableArray<ReasonForCalling> GetAllReasonsForCalling() => _GetCurrentQueryState().AllReasonsForCalling;

        public ImmutableArray<ContentCommandData> GetPendingCommands() => _LatestCommitState().NetLocalCommands;

        public ImmutableArray<ContentCommandData> GetPendingCommandsForReason(string reasonId) => _FilterCommandsByReason(reasonId, _LatestCommitState().NetLocalCommands);

        public ImmutableArray<SearchRank> GetSearchRanks(ReasonForCalling reason) => _GetCurrentQueryState().GetSearchRanks(reason);
        public ContentModel GetDownloadedModel() => _LatestCommitState().ServerModel;

        /// <summary>
        /// Server updates pass false, so they refresh the query model only through the throttled
        /// path.
        /// </summary>
        public void SetDownloadedState(ImmutableArray<ContentCommitStructured> commits)
        {
            _CommitStateUpdate(x => x.WithServerUpdate(commits), false);
        }

        public void SetManuallyLoadedState(ImmutableArray<ContentCommandData> commands)
        {
            // Uses the default of true, so the query model is rebuilt immediately.
            _CommitStateUpdate(x => x.WithManuallyLoadedCommands(commands));
        }

        public void AddTemporaryCommit(ContentPostStateStructured commit)
        {
            // Replaces the local commands with the given commit and rebuilds immediately through
            // the default eager tick.
            _CommitStateUpdate(x => x.ReplaceLocalCommandsWithCommit(commit));
        }

        /// <summary>
        /// Defaults to not eager, so a burst of edits is coalesced by the throttle unless the
        /// caller asks for an immediate rebuild.
        /// </summary>
        public void AddLocalCommand(ContentCommandData command, bool processEagerly = false)
        {
            _CommitStateUpdate(x => x.AddLocalCommands(command), processEagerly);
        }

        /// <summary>
        /// Counts net local commands, so edits that have been undone or discarded are not included.
        /// </summary>
        public bool UserHasLocalEdits() => _LatestCommitState().NetLocalCommands.Any();

        public bool UserHasLocalEditsForReason(string reasonId) => _AnyCommandsByReason(reasonId, _LatestCommitState().NetLocalCommands);

        /// <summary>
        /// Clears all local state and triggers an eager rebuild, so the discarded edits leave the
        /// query model at once.
        /// </summary>
        public void DiscardLocalChanges()
        {
            _CommitStateUpdate(x => x.WithClearedLocalState());
        }

        public void DiscardLocalChangesForReason(string reasonId)
        {
            _CommitStateUpdate(x => x.WithClearedEntryCommands(reasonId));
        }

        /// <summary>
        /// Undo and Redo both update eagerly, so the query model follows the stack at once.
        /// </summary>
        public void Undo()
        {
            _CommitStateUpdate(x => x.WithUndo());
        }

        public void Redo()
        {
            _CommitStateUpdate(x => x.WithRedo());
        }

        /// <summary>
        /// Emits only when the answer flips, not on every commit state change.
        /// </summary>
        public IObservable<bool> GetObservableCanUndo() => _GetObservableCommitState().Select(x => x.CanUndo()).DistinctUntilChangedStruct();

        public IObservable<bool> GetObservableCanRedo() => _GetObservableCommitState().Select(x => x.CanRedo()).DistinctUntilChangedStruct();

        public void Dispose() => _dispose.Dispose();

        #region Privates

        /// <summary>
        /// Immutable pair of a query model and the flag saying which rebuild path produced it.
        /// </summary>
        private class ModelChange
        {
            public ModelChange(ContentQueryModel model, bool eagerRaise)
            {
                Model = model;
                EagerRaise = eagerRaise;
            }

            public ContentQueryModel Model { get; }
            public bool EagerRaise { get; }
        }

        /// <summary>
        /// The emitted value is ignored. On each tick the latest commit model is read at run time,
        /// so a stale emission still builds from current state.
        /// </summary>
        private IDisposable _ObserveModelChanges<T>(IObservable<T> obs, bool eagerRaise)
        {
            return obs
                .ObserveOn(_schedulerProvider.ThreadPool)
                .Subscribe(_ =>
                {
                    _obsQueryState.UpdateFromExisting(tup =>
                    {
                        var contentModel = _obsCommitState.LatestValue.LatestModel;
                        // A reference check keeps the existing state instance, which avoids a
                        // rebuild and a new emission when nothing changed.
                        if (ReferenceEquals(tup.Model.ContentModel, contentModel)) return tup;
                        // A rebuild from commit state passes no historic Ids, so any clone made by
                        // GetReasonAtCommit is dropped here.
                        return new ModelChange(_BuildQueryStateFromContentModel(contentModel, ImmutableHashSet<string>.Empty), eagerRaise);
                    });
                });
        }

        private IObservable<IContentCommandStackState> _GetObservableCommitState() => _obsCommitState.GetObservable();
        private IContentCommandStackState _LatestCommitState() => _obsCommitState.LatestValue;

        /// <summary>
        /// The default is eager. Callers pass false to rely only on the one-second throttled
        /// rebuild.
        /// </summary>
        private void _CommitStateUpdate(Func<IContentCommandStackState, IContentCommandStackState> fnUpdate, bool processEagerly = true)
        {
            _obsCommitState.UpdateFromExisting(fnUpdate);
            if (processEagerly) _subjectProcessEager.TickUnit();
        }


        private static ImmutableArray<ContentCommitDisplay> _MapServerCommits(ImmutableArray<ContentCommitResult> serverCommits)
        {
            return serverCommits.ToImmutableArray(x =>
            {
                var commit = x.Identity;
                var user = _GetDisplayName(commit.User);
                var timeStr = _DisplayDate(commit.CommitTime);
                return new ContentCommitDisplay(commit.Id, user, timeStr, commit.CommitDetails, x.CommandResults.Length);
            });
        }

        private static string _DisplayDate(DateTimeOffset dto)
        {
            // Formats the local time as hours:minutes, abbreviated weekday, then
            // day/month/two-digit year.
            return string.Format("{0:HH:mm ddd dd/MM/yy}", dto.LocalDateTime);
        }

        private static string _GetDisplayName(ContentUser user)
        {
            // Uses the user's name if it is non-empty, otherwise the Id; when both are empty the
            // result is null.
            return new[] { user.Name, user.Id }.FirstOrDefault(t => !t.IsNullOrEmpty());
        }

        private static ImmutableArray<ContentCommandDisplay> _MapLocalCommands(ImmutableArray<ContentCommandProcessResult> localCommands)
        {
            // Local commands are displayed without a model converter.
            return localCommands.ToImmutableArray(x => x.GenerateDisplay(null));
        }


        private static CardHistory _MapCardHistory(string reasonId, ImmutableArray<ContentCommitResult> serverCommitResults, bool anyLocalChanges)
        {
            // Lists commits newest first and keeps only those with at least one item command for
            // this reason.
            var cardChanges = serverCommitResults
                .OrderByDescending(x => x.Identity.CommitTime)
                .Where(commit => _AnyCommandsByReason(reasonId, commit.CommandResults.Select(r => r.Command)))
                .ToImmutableArray(x =>
                {
                    var commit = x.Identity;
                    var user = _GetDisplayName(commit.User);
                    var timeStr = _DisplayDate(commit.CommitTime);
                    return new CardChange(commit.Id, user, timeStr, _MapLocalCommands(x.CommandResults));
                });

            return new CardHistory(reasonId, cardChanges, anyLocalChanges);
        }

        private static ImmutableArray<ReasonEntity> _MapAllEntities(ContentModel model)
        {
            return model.EntityMappings.ToImmutableArray(x =>
                new ReasonEntity(x.EntityId, x.EntityType, x.EntityName)
            );
        }

        private static bool _AnyCommandsByReason(string reasonId, IEnumerable<ContentCommandData> cmnds) => _FilterCommandsByReason(reasonId, cmnds).Any();

        /// <summary>
        /// Only ItemContentCommand instances whose Id equals the reason Id match; every other
        /// command type is ignored.
        /// </summary>
        private static ImmutableArray<ContentCommandData> _FilterCommandsByReason(string reasonId, IEnumerable<ContentCommandData> cmnds)
        {
            return cmnds
                .OfType<ItemContentCommand>()
                .Where(c => c.Id == reasonId)
                .ToImmutableArray<ContentCommandData>();
        }


        private ContentQueryItem? _GetReasonData(string reasonId) => _GetCurrentQueryState().GetQueryModel(reasonId);



        private ContentQueryModel _GetCurrentQueryState() => _obsQueryState.LatestValue.Model;

        /// <summary>
        /// historicVersionIds tells the converter which entries are historic clones; it is empty
        /// for normal rebuilds.
        /// </summary>
        private ContentQueryModel _BuildQueryStateFromContentModel(ContentModel contentModel, ImmutableHashSet<string> historicVersionIds)
        {
            return _contenModelConverter.CreateQueryModel(contentModel, historicVersionIds);
        }

        #endregion
    }
}
