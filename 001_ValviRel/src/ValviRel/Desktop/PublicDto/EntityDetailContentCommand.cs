/*
 * Base for commands that act on one entity within one entry's entity details, identified by the
 * entry's Id and an EntityId. _PerformUpdateWithEntry checks that the entry exists and that the
 * entity is in the model's mappings before handing the entry to the subclass's check and update
 * functions. _ReplaceEntityWith then swaps one entity inside the entry and rebuilds the entry and
 * the model around it.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public abstract class EntityDetailContentCommand : ItemContentCommand
    {
        protected EntityDetailContentCommand(string id, string entityId) : base(id)
        {
            EntityId = entityId;
        }

        public string EntityId { get; }

        /// <summary>
        /// Combines both ids, e.g. Id a1 and EntityId e2 give "a1 - e2", so commands on different
        /// entities of the same entry get different keys.
        /// </summary>
        public override string ComparisonIdentityKey => $@"{Id} - {EntityId}";

        protected ContentCommandProcessResult _PerformUpdateWithEntry(ContentModel model, 
                                                              Func<ContentEntry, ContentCommandProcessResult> fnAnalyseForFailure,
                                                              Func<ContentEntry, ContentCommandProcessResult> fnPerformUpdate)
        {
            var found = _FindItem(model);
            
            if (found == null) {
                return ContentCommandProcessResult.Fail(this, model, $@"Item with id {Id} could not be found");
            }

            // Only the mapping list is checked here; whether the entry itself holds the entity is
            // left to _ReplaceEntityWith or the subclass.
            if (_FindEntityFromMap(model) == null) {
                return ContentCommandProcessResult.Fail(this, model, $@"Entity with id {EntityId} could not be found");
            }
            
            // A non-null result from the check is returned as is and stops the update.
            var result = fnAnalyseForFailure(found);
            
            if(result != null)
                return result;
            
            return fnPerformUpdate(found);
        }

        protected ContentCommandProcessResult _ReplaceEntityWith(ContentModel model, ContentEntry foundEntry, Func<ContentEntityData, ContentEntityData> fnUpdate)
        {
            ContentEntityDetails entityDetails = foundEntry.EntityDetails;
            // This looks in the entry's own entity list, not in the mapping list checked earlier.
            ContentEntityData foundEntity = entityDetails.Entities.FirstOrDefault(x => x.EntityId == EntityId);

            if (foundEntity == null)
            {
                return ContentCommandProcessResult.Fail(this, model, $@"Could not find entity with id {EntityId}");
            }
            
            // Replace swaps the first element equal to foundEntity, which came from this same
            // array and so is present.
            ImmutableArray<ContentEntityData> updated = entityDetails.Entities.Replace(foundEntity, fnUpdate(foundEntity));
            ContentEntry updatedEntry = foundEntry.WithUpdatedDetails(entityDetails.WithUpdatedEntities(updated));
            // The rebuilt entry is swapped into the model's entries the same way, giving the new
            // model reported as Success.
            ContentModel updatedModel = model.WithEntries(model.Entries.Replace(foundEntry, updatedEntry));
            
            return ContentCommandProcessResult.Success(this, model, updatedModel);
        }

        protected ContentEntityMappingData _FindEntityFromMap(ContentModel model)
        {
            return _FindEntityFromMap(model, EntityId);
        }

        /// <summary>
        /// Static so it can look up an id other than this command's EntityId.
        /// </summary>
        protected static ContentEntityMappingData _FindEntityFromMap(ContentModel model, string entityId)
        {
            return model.EntityMappings.FirstOrDefault(x => x.EntityId == entityId);
        }
    }
}
