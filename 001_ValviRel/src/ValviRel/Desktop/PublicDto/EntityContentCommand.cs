/*
 * Base for commands aimed at one entity mapping, found by EntityId in the model's mapping list.
 * _PerformUpdateOnExistingWholeModel runs the shared sequence of find, compare and update, and
 * _PerformUpdateOnExisting narrows it to commands that only rewrite the mapping list.
 */
using System;
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public abstract class EntityContentCommand : ContentCommandData
    {
        protected EntityContentCommand(string entityId) 
        {
            EntityId = entityId;
        }

        public string EntityId { get; }

        /// <summary>
        /// A null entity id compares as an empty string.
        /// </summary>
        public override string ComparisonIdentityKey => EntityId ?? "";

        /// <summary>
        /// performUpdate receives the current mapping list and the found mapping and returns the
        /// new list, which replaces the model's mappings.
        /// </summary>
        protected ContentCommandProcessResult _PerformUpdateOnExisting(ContentModel model, Func<ContentEntityMappingData, bool> fnAreSame,
            Func<System.Collections.Immutable.ImmutableArray<ContentEntityMappingData>, ContentEntityMappingData, System.Collections.Immutable.ImmutableArray<ContentEntityMappingData>> performUpdate)
        {
            return _PerformUpdateOnExistingWholeModel(model, fnAreSame,
                found =>
                {
                    var updatedList = performUpdate(model.EntityMappings, found);

                    return model.WithMappings(updatedList);
                });
        }

        protected ContentCommandProcessResult _PerformUpdateOnExistingWholeModel(ContentModel model, Func<ContentEntityMappingData, bool> fnAreSame,
                                                                      Func<ContentEntityMappingData, ContentModel> performUpdate)
        {
            // Only the first mapping with the id is used.
            ContentEntityMappingData found = model.EntityMappings.FirstOrDefault(x => x.EntityId == EntityId);
            
            // A missing mapping fails before the comparison runs.
            if(found == null)
                return ContentCommandProcessResult.Fail(this, model, $@"Could not find Entity with Id {EntityId}");

            // fnAreSame returning true yields NoChange with the model as given, and performUpdate
            // is not called.
            if (fnAreSame(found))
                return ContentCommandProcessResult.NoChange(this, model, "No Change");

            ContentModel updated = performUpdate(found);

            return ContentCommandProcessResult.Success(this, model, updated);
        }
    }
}
