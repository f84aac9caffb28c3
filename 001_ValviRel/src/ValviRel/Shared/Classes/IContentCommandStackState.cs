/*
 * Holds a content-editing state: the server model, local commands and their results that produce
 * the latest model, and undo and redo. Each Add, With and Replace method returns an
 * IContentCommandStackState, so callers should keep and use the returned state.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using valviRel.Shared.DTO;

namespace valviRel.Shared.Classes
{
    public interface IContentCommandStackState
    {
        ImmutableArray<ContentCommitResult> ServerCommitResults { get; }
        
        ImmutableArray<ContentCommandProcessResult> LocalCommandResults { get; }

        ContentModel ServerModel { get; }

        ContentModel LatestModel { get; }

        ImmutableArray<ContentCommandData> NetLocalCommands { get; }
        
        bool CanUndo();
        bool CanRedo();

        /// <summary>
        /// params lets one call pass zero, one or several commands.
        /// </summary>
        IContentCommandStackState AddLocalCommands(params ContentCommandData[] commands);

        IContentCommandStackState WithClearedLocalState();

        IContentCommandStackState WithClearedEntryCommands(string entryId);

        /// <summary>
        /// Takes the server's structured commits to move the server side of the state forward.
        /// </summary>
        IContentCommandStackState WithServerUpdate(ImmutableArray<ContentCommitStructured> serverCommits);

        IContentCommandStackState WithManuallyLoadedCommands(
            ImmutableArray<ContentCommandData> commands);

        IContentCommandStackState ReplaceLocalCommandsWithCommit(ContentPostStateStructured commit);

        IContentCommandStackState WithUndo();

        IContentCommandStackState WithRedo();
    }
}
