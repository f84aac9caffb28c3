/*
 * Deletes an entity mapping and strips that entity from the entity details of every entry in the
 * same step, so no entry keeps referring to a mapping that is gone. A missing entity id fails
 * through the base helper.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class DeleteEntityContentCommand : EntityContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.DeleteEntity;

        public DeleteEntityContentCommand(string entityId) : base(entityId)
        {
        }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // The comparison always answers false, so a found entity is never reported as
            // NoChange.
            return _PerformUpdateOnExistingWholeModel(model, _ => false,
                                      found =>
                                      {
                                          // found came from this same list, so Remove drops
                                          // exactly that mapping.
                                          ImmutableArray<ContentEntityMappingData> updatedList = model.EntityMappings.Remove(found);
                                        
                                          // Every entry is passed through _WithRemovedEntity;
                                          // entries without the entity come back as the same
                                          // instance.
                                          ImmutableArray<ContentEntry> updatedEntries = model.Entries.ToImmutableArray(x => { return _WithRemovedEntity(x, found); });

                                          return model.WithMappings(updatedList).WithEntries(updatedEntries);
                                      });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            return new ContentCommandDescription($@"Delete Entity", ImmutableArray.Create("<previous entity>"), ImmutableArray<string>.Empty);
        }

        /// <summary>
        /// Filters the entry's entity list by id with WhereNot and compares lengths to decide
        /// whether anything was removed.
        /// </summary>
        private ContentEntry _WithRemovedEntity(ContentEntry contentEntry, ContentEntityMappingData entity)
        {
            var details = contentEntry.EntityDetails;
            var entities = details.Entities.WhereNot(x => x.EntityId == entity.EntityId).ToImmutableArray();

            // Equal lengths mean nothing matched, so the original entry is returned instead of a
            // rebuilt copy.
            if (entities.Length == details.Entities.Length) // No change
                return contentEntry;

            return contentEntry.WithUpdatedDetails(details.WithUpdatedEntities(entities));
        }
    }
}
