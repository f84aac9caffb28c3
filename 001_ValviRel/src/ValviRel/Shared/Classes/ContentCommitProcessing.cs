/*
 * Keeps an immutable snapshot of content editing state: the commits confirmed by the server, the
 * model they produce, and local commands replayed on top of it to give the latest model, plus undo
 * and redo stacks. Each Add/With method returns a new state, or the same instance when nothing
 * changed, and recomputes models through ContentCommitProcessor. Server-side changes replay the
 * net local commands on the new server model, while local edits replay the undo stack on the
 * unchanged server model. The deserialiser turns the server's raw commit blobs into typed
 * commands, using each blob's CommandType to pick a concrete class and dropping blobs it cannot
 * map or parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;

namespace valviRel.Shared.Classes
{
    public class ContentCommandStackState : IContentCommandStackState
    {
        /// <summary>
        /// Private, so every instance comes from Empty or from one of the Add/With methods below.
        /// </summary>
        private ContentCommandStackState(ImmutableArray<ContentCommitResult> serverCommitResults,
                                         ImmutableArray<ContentCommandProcessResult> localCommandResults,
                                         ContentModel serverModel,
                                         ContentModel latestModel,
                                         ImmutableArray<ContentCommandData> localHeadCollapsedCommands,
                                         ImmutableArray<ContentCommandData> redoCommands)
        {
            ServerCommitResults = serverCommitResults;
            LocalCommandResults = localCommandResults;
            ServerModel = serverModel;
            LatestModel = latestModel;
            // Taken from LocalCommandResults, so it lists the commands whose results this state
            // holds, in the same order.
            NetLocalCommands = LocalCommandResults.ToImmutableArray(x => x.Command);
            _localHeadCollapsedCommands = localHeadCollapsedCommands;
            _redoCommands = redoCommands;
        }

        public ImmutableArray<ContentCommitResult> ServerCommitResults { get; }

        public ImmutableArray<ContentCommandProcessResult> LocalCommandResults { get; }

        public ContentModel ServerModel { get; }

        public ContentModel LatestModel { get; }

        public ImmutableArray<ContentCommandData> NetLocalCommands { get; }

        /// <summary>
        /// Depends only on the head-collapsed stack, not on NetLocalCommands.
        /// </summary>
        public bool CanUndo() => _localHeadCollapsedCommands.Any();

        public bool CanRedo() => _redoCommands.Any();

        public static IContentCommandStackState Empty { get; } = new ContentCommandStackState(ImmutableArray<ContentCommitResult>.Empty,
                                                                                              ImmutableArray<ContentCommandProcessResult>.Empty,
                                                                                              ContentModel.Empty,
                                                                                              ContentModel.Empty,
                                                                                              ImmutableArray<ContentCommandData>.Empty,
                                                                                              ImmutableArray<ContentCommandData>.Empty);

        public IContentCommandStackState AddLocalCommands(params ContentCommandData[] commands)
        {
            // New commands are stacked onto the current undo stack, and any redo history is
            // discarded.
            return _WithLocalResultClearRedo(_localHeadCollapsedCommands, commands.ToImmutableArray());
        }

        public IContentCommandStackState WithClearedLocalState()
        {
            return _WithServerStateOnly(ServerCommitResults, ServerModel);
        }

        public IContentCommandStackState WithClearedEntryCommands(string entryId)
        {
            // Drops the local commands on this entry, as ContentStateManager selects them by reason.
            var kept = _localHeadCollapsedCommands.RemoveAll(x => x is ItemContentCommand c && c.Id == entryId);
            // Returns the same instance when no command matched. Otherwise the kept commands are
            // re-stacked from an empty base through StackLocalCommandsHeadReplace, which also
            // clears redo.
            return kept.Length == _localHeadCollapsedCommands.Length ? this : _WithLocalResultClearRedo(ImmutableArray<ContentCommandData>.Empty, kept);
        }

        public IContentCommandStackState WithUndo()
        {
            if (!CanUndo()) return this;
            var last = _localHeadCollapsedCommands.Last();
            // Example: undo stack [A,B,C] with empty redo becomes [A,B] with redo [C]; WithRedo
            // then moves C back, giving [A,B,C] and empty redo.
            return _WithLocalResultComplete(_localHeadCollapsedCommands.RemoveAt(_localHeadCollapsedCommands.Length - 1), _redoCommands.Add(last));
        }

        public IContentCommandStackState WithRedo()
        {
            if (!CanRedo()) return this;
            var next = _redoCommands.Last();
            return _WithLocalResultComplete(_localHeadCollapsedCommands.Add(next), _redoCommands.RemoveAt(_redoCommands.Length - 1));
        }

        public IContentCommandStackState WithServerUpdate(ImmutableArray<ContentCommitStructured> serverCommits)
        {
            // Hack to stop us rebuilding commits when the last server response matches our local version already
            if (serverCommits.Length == ServerCommitResults.Length)
            {
                // When both arrays are empty, both sides are null, the comparison is true and the
                // state is returned unchanged.
                if (serverCommits.LastOrDefault()?.Identity.Id == ServerCommitResults.LastOrDefault()?.Identity.Id) return this;
            }

            // The server model is rebuilt from empty on every accepted update, then the net local
            // commands are replayed on top of it.
            var serverCommitResult = ContentCommitProcessor.ApplyCommitsFromEmpty(serverCommits);
            return _WithServerAndLocalCommands(serverCommitResult, NetLocalCommands);
        }

        public IContentCommandStackState WithManuallyLoadedCommands(ImmutableArray<ContentCommandData> commands)
        {
            return _WithLocalResultClearRedo(ImmutableArray<ContentCommandData>.Empty, commands);
        }

        public IContentCommandStackState ReplaceLocalCommandsWithCommit(ContentPostStateStructured commit)
        {
            var hashCommands = commit.Commands.ToImmutableHashSet();
            // Splits the net local commands by whether the commit contains them, using the
            // commands' own equality through the hash set.
            var collection = NetLocalCommands.ToFiltered(hashCommands.Contains);
            var incl = collection.Included;
            var excl = collection.Excluded;

            // No local command is in the commit, so there is nothing to move to the server side.
            if (incl.IsEmpty) return this; // Avoid return a new object;

            // Provisional identity with random ids and a placeholder user, so the sent commands
            // appear as a server commit until real server commits replace it.
            var identity = new CommitIdentity(Guid.NewGuid().ToString(), new ContentUser(Guid.NewGuid().ToString(), "Waiting for server..."), DateTimeOffset.UtcNow, commit.CommitDetails);
            // Appended to the existing server results rather than rebuilt from empty; only the
            // excluded commands stay local.
            var serverResult = ContentCommitProcessor.ApplyCommits(ServerCommitResults,
                                                                   ServerModel,
                                                                   ImmutableArray.Create(new ContentCommitStructured(identity, incl)));

            return _WithServerAndLocalCommands(serverResult, excl);
        }

        private IContentCommandStackState _WithServerAndLocalCommands(ContentApplyCommitResult serverResult, ImmutableArray<ContentCommandData> netLocalCommands)
        {
            // When no local commands remain, the state collapses to server-only, which also
            // empties the undo and redo stacks.
            if (netLocalCommands.None())
            {
                return _WithServerStateOnly(serverResult.CommitResults, serverResult.OutputModel);
            }

            var commandResult = ContentCommitProcessor.ApplyCommands(serverResult.OutputModel, netLocalCommands);

            // Otherwise the undo and redo stacks are carried over unchanged from this state, while
            // LocalCommandResults are rebuilt from the given commands.
            return new ContentCommandStackState(serverResult.CommitResults, commandResult.CommandResults, serverResult.OutputModel, commandResult.OutputModel, _localHeadCollapsedCommands, _redoCommands);
        }

        /// <summary>
        /// Both models are the same server model, and local results, undo and redo are all empty.
        /// </summary>
        private ContentCommandStackState _WithServerStateOnly(ImmutableArray<ContentCommitResult> serverCommits, ContentModel serverState)
        {
            // Faster shortcut
            return new ContentCommandStackState(serverCommits, ImmutableArray<ContentCommandProcessResult>.Empty, serverState, serverState, ImmutableArray<ContentCommandData>.Empty, ImmutableArray<ContentCommandData>.Empty);
        }

        private ContentCommandStackState _WithLocalResultClearRedo(ImmutableArray<ContentCommandData> existingLocal, ImmutableArray<ContentCommandData> additionalLocal)
        {
            var headCollapsed = ContentCommitProcessor.StackLocalCommandsHeadReplace(existingLocal, additionalLocal);
            return _WithLocalResultComplete(headCollapsed, ImmutableArray<ContentCommandData>.Empty);
        }

        private ContentCommandStackState _WithLocalResultComplete(ImmutableArray<ContentCommandData> headCollapsed, ImmutableArray<ContentCommandData> redoCommands)
        {
            // The whole undo stack is replayed from ServerModel on each call, so the cost grows
            // with the stack length; ServerCommitResults are kept as they are.
            var commandResult = ContentCommitProcessor.ApplyLocalCommandsDeepReplace(ServerModel, headCollapsed);

            return new ContentCommandStackState(ServerCommitResults, commandResult.CommandResults, ServerModel, commandResult.OutputModel, headCollapsed, redoCommands);
        }

        private readonly ImmutableArray<ContentCommandData> _localHeadCollapsedCommands;
        private readonly ImmutableArray<ContentCommandData> _redoCommands;
    }

    public static class ContentCommandDeserialiser
    {
        /// <summary>
        /// The result only chooses the log level for a type with no class: Verbose for listed
        /// types, Error for the rest.
        /// </summary>
        private static bool _IsExpectedMissingType(ContentCommandType enumType)
        {
            // These commands are expected to not have deserialisers
            // We should add any of them here so we don't report them when they are received.
            return enumType == ContentCommandType.SetDecisionSupportData;
        }

        private static T _DeserializeSafe<T>(Type type, string stringObject) where T : class
        {
            return PerformSafe.Perform(() =>
            {
                // With TypeNameHandling.None the target class comes only from the type argument,
                // not from type metadata in the JSON; PreserveReferencesHandling.Objects lets
                // $id/$ref markers be resolved.
                var jsonSerializerSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None, PreserveReferencesHandling = PreserveReferencesHandling.Objects };
                // The as-cast yields null when the result is null or not a T; that case is logged
                // and null is returned, and the caller filters nulls out.
                var obj = JsonConvert.DeserializeObject(stringObject, type, jsonSerializerSettings) as T;
                if (obj == null)
                {
                    Log.Error("Could not parse command to: " + type.Name);
                }
                return obj;
            }, "Error deserialising content commit", LogEventLevel.Error);
        }

        /// <summary>
        /// The server's content snapshot with each commit's command blobs read into typed commands.
        /// </summary>
        public static ContentGetStateStructured ToStructured(ContentGetObject content) =>
            new ContentGetStateStructured(
                content.Commits?.Select(_CommitFromDesktopCommit).ToImmutableArray() ?? ImmutableArray<ContentCommitStructured>.Empty,
                content.LatestCommandId);

        private static ContentCommitStructured _CommitFromDesktopCommit(ContentCommit commit)
        {
            // A commit with null Commands yields an empty command list.
            var sdo = commit.Commands?.Select(commitBlob =>
            {
                // Each blob is turned into a JSON string first so it can be deserialised again
                // into the concrete class chosen below.
                var commitJson = commitBlob.SerializeSimple();
                var enumType = commitBlob.EnumTypeFromObject(str =>
                {
                    var enumNumber = str.TryParseInt();
                    // The CommandType text is parsed as a number and matched against the enum's
                    // values; when nothing matches, the enum's default value is used.
                    return EnumExtensions.GetValues<ContentCommandType>().FirstOrDefaultStruct(x => (int)x == enumNumber).GetValueOrDefault();
                }, nameof(ContentCommandData.CommandType));

                var actualType = ContentCommandData.GetTypeFor(enumType);
                if (actualType == null)
                {
                    // Blobs whose type has no class are logged and skipped by returning null.
                    Log.Write(_IsExpectedMissingType(enumType) ? LogEventLevel.Verbose : LogEventLevel.Error, "Could not deserialise content type: {enumType}", enumType);
                    return null;
                }

                return _DeserializeSafe<ContentCommandData>(actualType, commitJson);
            }).FilterNotNullImmutableArray() ?? ImmutableArray<ContentCommandData>.Empty;
            // The commit keeps its identity even when every one of its commands was dropped.
            return new ContentCommitStructured(commit.Identity, sdo);
        }
    }
}
