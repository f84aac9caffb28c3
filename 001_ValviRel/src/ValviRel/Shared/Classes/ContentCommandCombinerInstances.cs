using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;

namespace valviRel.Shared.Classes
{
    /// <summary>
    /// Shared combiners for queued content commands. The item delete combiner groups by Id; every
    /// other combiner here groups by ComparisonIdentityKey.
    /// </summary>
    public static class ContentCommandCombinerInstances
    {
        /// <summary>
        /// Create-plus-update merges keep every field of the create except the one the update
        /// changes. Entity type and name therefore need separate combiners, since each update
        /// carries one field. Delete-then-create on an entity detail becomes a comment update built
        /// from the create's Id, EntityId and Comments. This happens only when the delete has the
        /// lower index.
        /// </summary>
        public static ImmutableArray<ContentCommandCombiner> Instances { get; } = new ContentCommandCombiner[]
        {
            //For these combiner from the presently known we may either replace a command with the latest version
            // Or, for the pairwise, we combine a pair of commands into a single combined command,
            //  or return nothing (eg a Create followed by a Delete means the entire pair can be thrown awayt)
            new ContentCommandEnumReplacePairWiseCombiner(),

            //For create + update title -- combine them into a single Create
            //New User creates an item, but is not happy with it, ie changes its title to something else
            //Can be collapsed to a single create with the new title...
            new ContentCommandTypedPairWiseCombiner<ItemContentCommand, CreateItemContentCommand, UpdateTitleContentCommand>(
                (c, u) => CommandIndexPair.WithPrevious(new CreateItemContentCommand(c.Id, u.Title, c.Visible))),

            new ContentCommandTypedPairWiseCombiner<ItemDetailContentCommand, CreateItemDetailContentCommand, UpdateTitleItemDetailContentCommand>(
                (c, u) => CommandIndexPair.WithPrevious(new CreateItemDetailContentCommand(c.Id, c.DetailId, u.DetailTitle))),

            new ContentCommandTypedPairWiseCombiner<EntityDetailContentCommand,CreateEntityDetailContentCommand,UpdateCommentEntityDetailContentCommand>(
            (c, u) => CommandIndexPair.WithPrevious(new CreateEntityDetailContentCommand(c.Id, c.EntityId, c.CanBeUsed, u.Comments))),

            new ContentCommandTypedPairWiseCombiner<EntityContentCommand,CreateEntityContentCommand,UpdateEntityTypeContentCommand>(
                (c, u) => CommandIndexPair.WithPrevious(new CreateEntityContentCommand(c.EntityId, u.Type, c.Name))),

            new ContentCommandTypedPairWiseCombiner<EntityContentCommand,CreateEntityContentCommand,UpdateEntityNameContentCommand>((c, u) => CommandIndexPair.WithPrevious(new CreateEntityContentCommand(c.EntityId, c.Type, u.Name))),


            // Deletes + Creates on Item types are handled by another version
            // which does no translation, just removal from the array or no commands at all

            new ContentCommandDeleteCombiner<ItemContentCommand, CreateItemContentCommand, DeleteItemContentCommand>(x => x.Id),
            new ContentCommandDeleteCombiner<ItemDetailContentCommand, CreateItemDetailContentCommand, DeleteItemDetailContentCommand>(),
            new ContentCommandDeleteCombiner<EntityDetailContentCommand, CreateEntityDetailContentCommand, DeleteEntityDetailContentCommand>(),
            new ContentCommandDeleteCombiner<EntityContentCommand, CreateEntityContentCommand, DeleteEntityContentCommand>(),

            // delete + create on a detail collapses to just updating its comments ...
            new ContentCommandTypedPairWiseCombiner<EntityDetailContentCommand,DeleteEntityDetailContentCommand,CreateEntityDetailContentCommand>(
                (del,cre) => CommandIndexPair.WithNext(new UpdateCommentEntityDetailContentCommand(cre.Id, cre.EntityId, cre.Comments)))
        }.ToImmutableArray();
    }
}
