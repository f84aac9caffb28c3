/*
 * Sits between the UI and two collaborators: a content state manager that holds downloaded, local
 * and undoable state, and a reception content manager that talks to the server. InitialiseSystem
 * starts server polling and subscribes once, and each downloaded snapshot is turned into commits
 * and written into state. Edits become local commands that are later pushed as one commit.
 * Spreadsheet files are copied to a temp file, parsed, and diffed either against the downloaded
 * model or against an empty model. Search filters reasons by visibility unless validation mode is
 * on, requires every term to match, and orders results by rank, position and title.
 */
namespace valviRel.ServiceLayer.Services
{
    using System;
    using System.Collections.Generic;
    using Valvirel.Desktop.PublicDto;
    using Valvirel.Library.Extensions;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using valviRel.Domain;
    using valviRel.ServiceLayer.Content;
    using valviRel.ServiceLayer.Entities;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.ServiceLayer.WebContentManager;
    using valviRel.Shared.Classes;
    using Serilog.Events;

    public class ReceptionStreamService : IReceptionStreamService, IDisposable
    {
        public ReceptionStreamService(
            ISchedulerProvider schedulerProvider,
            ISystemCalls systemCalls,
            IReceptionContentManager receptionContentManager,
            IContentStateManager contentStateManager,
            IContentFileParser contentFileParser,
            IReadAppSettings appSettings,
            IIdentityProvider identityProvider)
        {
            this._systemCalls = systemCalls;
            this._receptionContentManager = receptionContentManager;
            this._contentStateManager = contentStateManager;
            this._contentFileParser = contentFileParser;
            this._appSettings = appSettings;
            this._identityProvider = identityProvider;
            // Nothing here contacts the server; the poll starts and the subscription is created
            // only when the lazy value is first evaluated. The subscription becomes the lazy value
            // so that Dispose can end it. Because of ObserveOn, _SetStateFromWeb runs on
            // thread-pool threads, not on the thread that called InitialiseSystem.
            this._lazyServerStateInitialise = LazyHelper.Create(() =>
            {
                this._receptionContentManager.StartServerPoll();
                return this._receptionContentManager.ObservableServerData().ObserveOn(schedulerProvider.ThreadPool).Subscribe(this._SetStateFromWeb);
            }, true);
        }

        public void InitialiseSystem()
        {
            // This is the only place the lazy value is evaluated, so until it is called no server
            // data reaches the state manager.
            LazyHelper.Evaluate(this._lazyServerStateInitialise);
        }

        public void Dispose()
        {
            // If InitialiseSystem never ran, no subscription exists and nothing is disposed. Only
            // the subscription is disposed here; StartServerPoll has no matching stop call in this
            // class.
            LazyHelper.IfCreatedDo(this._lazyServerStateInitialise, x => x.Dispose());
        }

        public ImmutableArray<ReasonForCalling> GetReasonsForCalling(string search)
        {
            var result = this._SearchReasonForCalling(search);
            // Every call is recorded, including empty searches, with the result count and local
            // time. Records stay in memory until ScrapeSearches takes and clears them.
            this._searchTracker.RegisterSearch(new SearchTrackResult(search, result.Length, DateTime.Now));
            return result;
        }

        /// <summary>
        /// Same lookup as GetReasonForCalling; both go to the state manager's GetReason.
        /// </summary>
        public ReasonForCalling BuildReasonItem(IReasonForCalling reason)
        {
            return this._contentStateManager.GetReason(reason);
        }

        public IObservable<CompleteReasonSet> GetObservableAllReasonsForCalling()
        {
            return this._contentStateManager.GetObservableAllReasonsForCalling();
        }

        public IObservable<ImmutableArray<ReasonEntity>> GetObservableEntities()
        {
            return this._contentStateManager.GetObservableEntities();
        }

        public ImmutableArray<ReasonEntity> GetAllEntities()
        {
            return this._contentStateManager.GetAllEntities();
        }

        public ReasonForCalling GetReasonForCalling(IReasonForCalling reason)
        {
            return this._contentStateManager.GetReason(reason);
        }

        public ReasonForCalling GetReasonForCallingAtCommit(IReasonForCalling reason, string commitId)
        {
            return this._contentStateManager.GetReasonAtCommit(reason, commitId);
        }

        public IObservable<ImmutableArray<ContentCommitDisplay>> GetObservableServerCommits()
        {
            return this._contentStateManager.GetObservableServerCommits();
        }

        public IObservable<ImmutableArray<ContentCommandDisplay>> GetObservableLocalCommands()
        {
            return this._contentStateManager.GetObservableLocalCommands();
        }

        public IObservable<CardHistory> GetObservableCardHistory(string reasonId)
        {
            return this._contentStateManager.GetObservableCardHistory(reasonId);
        }

        public ImmutableArray<ContentCommandDisplay> GetCommandsForCommit(string commitId)
        {
            return this._contentStateManager.GetCommandsForCommit(commitId);
        }

        public Result CreateReason(string reasonTitle)
        {
            // Null, empty or whitespace-only titles fail before any state is read.
            if (reasonTitle.IsNullEmptyOrWhiteSpace()) { return Result.Fail("Cannot create reason with empty text"); }
            // The check uses every reason, hidden ones included, and == is an exact,
            // case-sensitive match, so "Chest pain" and "chest pain" count as different reasons.
            var exists = this._contentStateManager.GetAllReasonsForCalling().FirstOrDefault(x => x.Reason == reasonTitle) != null;
            // A duplicate title still returns success, but no command is added.
            if (exists) { return Result.Succeed(); }
            // Each new reason gets a fresh Guid string as its id, and the command is processed
            // eagerly, as AddCommand does when processEagerly is true.
            this._contentStateManager.AddLocalCommand(new CreateItemContentCommand(Guid.NewGuid().ToString(), reasonTitle, true), true);
            return Result.Succeed();
        }

        public void AddCommand(ContentCommandData command, bool processEagerly = false)
        {
            this._contentStateManager.AddLocalCommand(command, processEagerly);
        }

        public bool UserHasLocalEdits()
        {
            return this._contentStateManager.UserHasLocalEdits();
        }

        public bool UserHasLocalEditsForReason(string reasonId)
        {
            return this._contentStateManager.UserHasLocalEditsForReason(reasonId);
        }

        public void DiscardLocalChanges()
        {
            this._contentStateManager.DiscardLocalChanges();
        }

        public void DiscardLocalChangesForReason(string reasonId)
        {
            this._contentStateManager.DiscardLocalChangesForReason(reasonId);
        }

        public async Task<Result> CommitChanges(string commitComment)
        {
            // Pushes all pending local commands in one commit; CommitChangesForReason sends only
            // the commands for one reason.
            var commands = this._contentStateManager.GetPendingCommands();
            return await this._PushChangeToServer(commitComment, commands);
        }

        public async Task<Result> CommitChangesForReason(string reasonId, string commitComment)
        {
            var commands = this._contentStateManager.GetPendingCommandsForReason(reasonId);
            return await this._PushChangeToServer(commitComment, commands);
        }

        public void Undo()
        {
            this._contentStateManager.Undo();
        }

        public void Redo()
        {
            this._contentStateManager.Redo();
        }

        public IObservable<bool> GetObservableCanUndo()
        {
            return this._contentStateManager.GetObservableCanUndo();
        }

        public IObservable<bool> GetObservableCanRedo()
        {
            return this._contentStateManager.GetObservableCanRedo();
        }

        public async Task<Result> LoadManualContent(string filePath)
        {
            // The file is read and parsed on a thread-pool thread so the caller is not blocked.
            var result = await Task.Run(() => this._LoadManualContent(filePath));
            if (!result.Success) { return result; }
            // Diffing against the downloaded model turns the file into the commands needed to go
            // from server state to file state. If the file matches the server, the commands are
            // empty.
            var commands = ContentModelComparer.GenerateDiffCommands(this._contentStateManager.GetDownloadedModel(), result.Result);
            this._contentStateManager.SetManuallyLoadedState(commands);
            return result;
        }

        public async Task<Result> UploadTemplateToOrganisations(ImmutableArray<string> nationalCodes, string filePath)
        {
            var resultData = await Task.Run(() => this._LoadModelFromFile(filePath));
            if (!resultData.Success) { return resultData; }
            // Diffing against ContentModel.Empty produces commands for everything in the file, so
            // an empty list means the file contributed nothing, and the upload is refused.
            var commands = ContentModelComparer.GenerateDiffCommands(ContentModel.Empty, resultData.Result);
            if (commands.None()) { return Result.Fail("No Changes Generated"); }
            // The commit title uses the UTC time, formatted with the invariant culture, followed
            // by " Template Upload".
            var date = DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return await this._receptionContentManager.UploadTemplateContent(new ContentPostStateStructured($"{date} Template Upload", commands), nationalCodes);
        }

        public Task ExportCardsToTextFile()
        {
            // All work runs through ISystemCalls.TaskRun, and any error inside is passed to
            // PerformSafe with the context text and Error level.
            return this._systemCalls.TaskRun(
                () =>
                    {
                        var context = "Export Cards to text file";
                        PerformSafe.Action(
                            () =>
                                {
                                    var tempFilePrefix = "CardExport";
                                    // Deletes earlier exports with the same prefix before writing
                                    // the new one, so old exports do not pile up in the temp
                                    // folder.
                                    this._systemCalls.DeleteTemporaryFilesSafe(tempFilePrefix, context);
                                    var reasons = this._contentStateManager.GetAllReasonsForCalling();
                                    // Each section's Details is a list of segment arrays that are
                                    // joined with a newline segment between them. For example, [a]
                                    // and [b] become [a, "\n", b], and then each segment's
                                    // OriginalText is taken. DefaultIfEmpty stops Aggregate from
                                    // throwing when there are no details. After serialising, any
                                    // line that contains an empty EntityData or SearchTerms array
                                    // is removed by text match, and that includes card text that
                                    // happens to contain the same substring.
                                    var stringified = JSONHelpers.SerializeSimpleIndent(
                                            new
                                                {
                                                    ExportTime = $"Card Export: {this._systemCalls.DateTimeNow:yyyy-MM-dd HH:mm:ss}",
                                                    Reasons = reasons.ToImmutableArray(
                                                        r => new
                                                                 {
                                                                     Name = r.Reason,
                                                                     Description = r.Description,
                                                                     SearchTerms = r.SearchTerms,
                                                                     Sections = r.Sections.ToImmutableArray(
                                                                             sec => new
                                                                             {
                                                                                 Heading = sec.Heading,
                                                                                 Content = sec.Details.DefaultIfEmpty(ImmutableArray<TextSegment>.Empty).Aggregate(
                                                                                         (x, y) => x.ConcatItems(TextSegment.CreateTextOnly("\n")).Concat(y)
                                                                                                 .ToImmutableArray()).ToImmutableArray(z => z.OriginalText),
                                                                                 EntityData = sec.EntityData
                                                                             }),
                                                                     IsVisible = r.IsVisible
                                                                 }
                                                            )
                                                })
                                        .SplitOnNewline()
                                        .WhereNot(x => x.Contains("\"EntityData\": []")).WhereNot(x => x.Contains("\"SearchTerms\": []")).ToJoinedWithNewline();
                                    var path = this._systemCalls.CreateTemporaryFilePath(tempFilePrefix, "txt");
                                    this._systemCalls.FileWriteAllText(path, stringified);
                                    // Opens the written text file as a started process, so the
                                    // user sees the export straight away.
                                    this._systemCalls.StartProcess(path);
                                },
                            context,
                            LogEventLevel.Error);
                    });
        }

        #region Implementation

        private readonly ISystemCalls _systemCalls;
        private readonly IReceptionContentManager _receptionContentManager;
        private readonly IContentStateManager _contentStateManager;
        private readonly IContentFileParser _contentFileParser;
        private readonly IReadAppSettings _appSettings;
        private readonly IIdentityProvider _identityProvider;
        /// <summary>
        /// Holds the server subscription once InitialiseSystem has run; it is also the marker
        /// Dispose checks.
        /// </summary>
        private readonly Lazy<IDisposable> _lazyServerStateInitialise;
        /// <summary>
        /// Shared by _CopyToTempFile and _DeleteTempFiles, so deletion removes every temp copy with
        /// this prefix, not only the latest.
        /// </summary>
        private const string _temporaryFilePrefix = "valviRel_ContentSourceTemp";

        /// <summary>
        /// An empty command list is checked before the comment, so with no edits the user sees "No
        /// local commands" even when the comment is missing too.
        /// </summary>
        private async Task<Result> _PushChangeToServer(string commitDetails, ImmutableArray<ContentCommandData> commands)
        {
            if (commands.IsEmpty) { return Result.Fail("No local commands"); }
            if (commitDetails.IsNullOrEmpty()) { return Result.Fail("Please add a Commit Comment"); }
            var webData = new ContentPostStateStructured(commitDetails, commands);
            var result = await this._receptionContentManager.PushDataToServer(webData);
            if (!result.Success) { return result; }
            // The temporary commit is added only after the server reports success; a failed push
            // returns early and leaves the pending commands in state.
            this._contentStateManager.AddTemporaryCommit(webData);
            return Result.Succeed();
        }

        private void _SetStateFromWeb(ContentGetObject webData)
        {
            // Each server emission is turned into structured commits and replaces the downloaded
            // state as a whole.
            var data = ContentCommandDeserialiser.ToStructured(webData);
            this._contentStateManager.SetDownloadedState(data.Commits);
        }

        private WrappedResult<ContentModel> _LoadManualContent(string filePath)
        {
            var result = this._LoadModelFromFile(filePath);
            if (!result.Success) { return result; }
            var contentModel = result.Result;
            // The condition is true both when the model is null (null?.Entries gives null, and
            // null != false is true) and when it has no entries. Both cases fail with the same
            // message.
            if (contentModel?.Entries.IsEmpty != false) { return WrappedResult.Fail<ContentModel>("Could not load data from file"); }
            return WrappedResult.Create(contentModel);
        }

        private WrappedResult<ContentModel> _LoadModelFromFile(string filePath)
        {
            // A blank path or a missing file fails before any copy is made.
            if (filePath.IsNullEmptyOrWhiteSpace() || !this._systemCalls.FileExists(filePath)) { return WrappedResult.Fail<ContentModel>("Invalid File Path"); }
            try
            {
                // The parser reads the temp copy, not the original file.
                var contentSource = this._CopyToTempFile(filePath);
                return this._contentFileParser.LoadContentModel(contentSource);
            }
            finally
            {
                // Runs even when copying or parsing throws, so temp copies are cleaned up on every
                // path out of the method.
                this._DeleteTempFiles();
            }
        }

        private string _CopyToTempFile(string contentSource)
        {
            // Each call gets a new temp path with an .xlsx extension, and the copy does not
            // overwrite an existing file. Failures are reported through PerformSafe with this
            // message at Error level.
            return PerformSafe.Perform(
                () =>
                    {
                        var temporaryFilePath = this._systemCalls.CreateTemporaryFilePath(_temporaryFilePrefix, "xlsx");
                        this._systemCalls.FileCopy(contentSource, temporaryFilePath, false);
                        return temporaryFilePath;
                    },
                "Error copying reception stream content to temporary file",
                LogEventLevel.Error);
        }

        private void _DeleteTempFiles()
        {
            this._systemCalls.DeleteTemporaryFilesSafe(_temporaryFilePrefix, "Error deleting temporary reception stream file");
        }

        /// <summary>
        /// Keeps every search made through GetReasonsForCalling.
        /// </summary>
        private readonly SearchTracker _searchTracker = new SearchTracker();

        private class SearchTrackResult
        {
            public SearchTrackResult(string search, int resultCount, DateTime time)
            {
                this.Search = search;
                this.ResultCount = resultCount;
                this.Time = time;
            }

            public string Search { get; }

            public int ResultCount { get; }

            public DateTime Time { get; }
        }

        private class SearchTracker
        {
            private readonly List<SearchTrackResult> _searches = new List<SearchTrackResult>();

            public void RegisterSearch(SearchTrackResult search)
            {
                this._searches.Add(search);
            }

            /// <summary>
            /// Returns the searches so far and empties the list, so each record is returned by one
            /// call only.
            /// </summary>
            public ImmutableArray<SearchTrackResult> ScrapeSearches()
            {
                var searches = this._searches.ToImmutableArray();
                this._searches.Clear();
                return searches;
            }
        }

        #region Search

        /// <summary>
        /// One matched reason with its sort keys: a lower Rank sorts first, and Location is the
        /// character index of the term in the matched text.
        /// </summary>
        private class SearchResult
        {
            public SearchResult(ReasonForCalling reason, int rank, int location)
            {
                this.Reason = reason;
                this.Rank = rank;
                this.Location = location;
            }

            public ReasonForCalling Reason { get; }

            public int Rank { get; }

            public int Location { get; }
        }

        private ImmutableArray<ReasonForCalling> _SearchReasonForCalling(string search)
        {
            var fullReasons = this._contentStateManager.GetAllReasonsForCalling();
            // In validation mode hidden reasons are searchable and listed; otherwise only reasons
            // with IsVisible set are used.
            var baseReasons = this._appSettings.IsValidationMode ? fullReasons : fullReasons.FilterToImmutableArray(x => x.IsVisible);
            // A null or empty search returns every reason in the base set, sorted alphabetically
            // by title.
            if (search.IsNullOrEmpty()) { return baseReasons.OrderBy(x => x.Reason).ToImmutableArray(); }
            // Terms are split on whitespace and lowercased, so "Chest  PAIN" becomes ["chest",
            // "pain"].
            var searches = search.SplitOnWhitespace().Select(x => x.ToLower()).Where(s => s.Length > 0).ToArray();
            // Catches input made only of whitespace, which yields no terms, and treats it like an
            // empty search.
            if (searches.None()) { return baseReasons.OrderBy(x => x.Reason).ToImmutableArray(); }

            // Reasons missing any term are dropped (null results). The rest are sorted by best
            // rank, then by match position, then by title.
            return baseReasons
                .Select(x => this._GetSearchMatchResult(x, searches))
                .WhereNotNull()
                .OrderBySafe(x => x.Rank)
                .ThenBySafe(x => x.Location)
                .ThenBySafe(x => x.Reason.Reason)
                .ToImmutableArray(x => x.Reason);
        }

        /// <summary>
        /// Every term must appear in at least one of the reason's ranked texts, or the reason is
        /// excluded. Matching uses string.Contains, which is case-sensitive, against texts as the
        /// state manager supplies them.
        /// </summary>
        private SearchResult _GetSearchMatchResult(ReasonForCalling dto, string[] searches)
        {
            var qualifiedRanks = this._contentStateManager.GetSearchRanks(dto);

            if (qualifiedRanks.None()) { return null; }
            var bestRank = int.MaxValue;
            var bestLocation = int.MaxValue;
            foreach (var search in searches)
            {
                // For each term, the ranked text with the lowest rank that contains the term is
                // chosen.
                var res = qualifiedRanks.Where(sr => sr.Text.Contains(search)).OrderBySafe(x => x.Rank).FirstOrDefault();
                if (res == null) { return null; }
                // Only a strictly better rank replaces the stored rank and location, so on ties
                // the earlier term's location is kept. For example, if "chest" is found at rank 2,
                // index 0 and "pain" at rank 1, index 6, the result has rank 1 and location 6.
                if (res.Rank < bestRank)
                {
                    bestRank = res.Rank;
                    bestLocation = res.Text.IndexOf(search, StringComparison.InvariantCulture);
                }
            }

            return new SearchResult(dto, bestRank, bestLocation);
        }

        #endregion

        #endregion
    }
}
