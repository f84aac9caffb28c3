/*
 * Replays content commands over immutable content models, and compacts queued local commands
 * before they are replayed. Each commit's commands are folded in order, so every command's output
 * model feeds the next command and every commit's output model feeds the next commit. Per-command
 * and per-commit results are collected along the way. Local edits are compacted in two ways:
 * StackLocalCommandsHeadReplace can overwrite the last queued command, and DeepReplaceCommands
 * runs every combiner from ContentCommandCombinerInstances while keeping commands in their
 * original relative order. ApplyLocalCommandsDeepReplace chains that compaction, a replay onto a
 * server model, and the removal of NoChange results.
 */
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using System;
using System.Collections.Immutable;
using System.Linq;

namespace valviRel.Shared.Classes
{
    public static class ContentCommitProcessor
    {
        public static ContentApplyCommitResult ApplyCommitsFromEmpty(ImmutableArray<ContentCommitStructured> commits)
            => ApplyCommits(ImmutableArray<ContentCommitResult>.Empty, ContentModel.Empty, commits);

        public static ContentApplyCommitResult ApplyCommits(
            ImmutableArray<ContentCommitResult> inputCommitResults, 
            ContentModel inputModel, 
            ImmutableArray<ContentCommitStructured> commits)
        {
            // The accumulator carries the running model and the growing commit result list, and
            // each commit starts from the previous commit's output. With no commits, the output
            // model is inputModel itself and the commit results are inputCommitResults exactly as
            // passed.
            var result = commits.Aggregate(
                new { latestModel = inputModel, commitResults = inputCommitResults },
                (outerAgg, commit) =>
                {
                    var commandResult = ApplyCommands(outerAgg.latestModel, commit.Commands);
                    var commitResult = new ContentCommitResult(commit.Identity, commandResult.InputModel, commandResult.CommandResults, commandResult.OutputModel);
                    return new
                    {
                        latestModel = commandResult.OutputModel,
                        commitResults = outerAgg.commitResults.Add(commitResult),
                    };
                }
            );
            // The returned result keeps the original inputModel rather than the last commit's
            // input, so it spans the whole batch.
            return new ContentApplyCommitResult(inputModel, result.commitResults, result.latestModel);
        }

        public static ContentApplyCommandResult ApplyCommands(ContentModel inputModel, ImmutableArray<ContentCommandData> commands)
        {
            var result = commands.Aggregate(
                new { latestModel = inputModel, commandResults = ImmutableArray<ContentCommandProcessResult>.Empty },
                (innerAgg, command) => 
                {
                    // Each command sees the model produced by the commands before it, and its
                    // result is recorded whatever its ResultType.
                    var applyResult = command.AdvanceModel(innerAgg.latestModel);
                    return new { latestModel = applyResult.OutputModel, commandResults = innerAgg.commandResults.Add(applyResult) };
                }
            );
            return new ContentApplyCommandResult(inputModel, result.commandResults, result.latestModel);
        }

        public static ContentApplyCommandResult ApplyLocalCommandsDeepReplace(
            ContentModel serverModel, 
            ImmutableArray<ContentCommandData> localCommands
            ) 
        { 
            var replacedCommands = DeepReplaceCommands(localCommands);
            var commandsResult = ApplyCommands(serverModel, replacedCommands);
            // NoChange results are dropped only from the reported list; the output model still
            // comes from replaying every compacted command.
            var commandResults = commandsResult.CommandResults.FilterToImmutableArray(x => x.ResultType != ContentResultType.NoChange);
            return new ContentApplyCommandResult(commandsResult.InputModel, commandResults, commandsResult.OutputModel);
        }

        public static ImmutableArray<ContentCommandData> StackLocalCommandsHeadReplace(
            ImmutableArray<ContentCommandData> existingLocal, 
            ImmutableArray<ContentCommandData> additionalLocal
            )
        {
            if (additionalLocal.None())
                return existingLocal;

            // Only the current last command is compared with each new one. For example, existing
            // [A] and additional [B, C], where CanReplace(A, B) is true and CanReplace(B, C) is
            // false, gives [B] and then [B, C]. An empty existing list simply takes the first new
            // command.
            return additionalLocal.Aggregate(existingLocal, (agg, cmd) =>
                agg.IsEmpty ? ImmutableArray.Create(cmd) : 
                    ContentCommandEnumReplacePairWiseCombiner.CanReplace(agg.Last(), cmd) ? agg.SetItem(agg.Length - 1, cmd) : agg.Add(cmd));
        }

        /// <summary>
        /// Each command is paired with its original position so the combiners can regroup commands
        /// and their outputs can still be put back in order. Each combiner works on the output of
        /// the one before it.
        /// </summary>
        public static ImmutableArray<ContentCommandData> DeepReplaceCommands(ImmutableArray<ContentCommandData> localCommands) =>
            ContentCommandCombinerInstances.Instances
                .Aggregate(
                    localCommands.SelectWithIndexes().ToImmutableArray(),
                    (commandIndexes, combiner) => _CollapseCommands(commandIndexes, combiner))
                .ToImmutableArray(x => x.Item);

        static ImmutableArray<ItemIndex<ContentCommandData>> _CollapseCommands(ImmutableArray<ItemIndex<ContentCommandData>> commandIndexes, ContentCommandCombiner combiner)
        {
            // Commands for which the combiner gives a null key are left untouched. The others are
            // grouped by key, and the combiner decides what each group becomes, receiving the
            // group's items in their current order.
            var filter = commandIndexes.Select(x => 
                new 
                { 
                    key = combiner.GetKeyForType(x.Item),
                    data = x
                }).ToFiltered(x => x.key != null);

            // When no command has a key, the list is returned as is, which skips the regrouping
            // and sort.
            if (filter.Included.None())
                return commandIndexes;

            var combined = filter.Included
                .GroupBy(x => x.key)
                .SelectMany(grp => combiner.CombineOrderedCommands(grp.Select(x => x.data).ToImmutableArray()));

            // Untouched and combined commands are merged and sorted by their carried index, which
            // restores the original relative order of whatever survives.
            return filter.Excluded.Select(x => x.data)
                .Concat(combined)
                .OrderBySafe(x => x.Index)
                .ToImmutableArray();
        }
    }
}
