/*
 * Base for commands aimed at one entry, found by Id in the model's entries. _PerformOnExisting
 * fails on a missing entry, lets the subclass stop with its own result, and otherwise hands the
 * entry list to the subclass's update, which _WithEntryUpdate turns into a Success.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public abstract class ItemContentCommand : ContentCommandData
    {
        protected ItemContentCommand(string id)
        {
            Id = id;
        }
        
        public string Id { get; }
        /// <summary>
        /// The key is the raw Id, with no null fallback.
        /// </summary>
        public override string ComparisonIdentityKey => Id;

        protected ContentCommandProcessResult _PerformOnExisting(ContentModel model, 
                                                                 Func<ContentEntry, ContentCommandProcessResult> fnAnalyseForFailure,
                                                                 Func<ContentEntry, ImmutableArray<ContentEntry>, ImmutableArray<ContentEntry>> fnUpdateEntries)
        {
            var found = _FindItem(model);
            
            if (found == null) {
                return ContentCommandProcessResult.Fail(this, model, $@"Item with id {Id} could not be found");
            }

            // Subclasses return NoChange or Fail here to stop, or null to go on.
            ContentCommandProcessResult result = fnAnalyseForFailure(found);
            
            if(result != null)
                return result;

            // The update function receives the found entry and the current entries and returns the
            // new list.
            return _WithEntryUpdate(model, ents => { return fnUpdateEntries(found, ents); });
        }
        
        protected ContentEntry _FindItem(ContentModel model)
        {
            // The first entry with a matching Id wins; null when none match.
            return model.Entries.FirstOrDefault(x => x.Id == Id);
        }
        
        /// <summary>
        /// Reports Success whatever list the update returns; a NoChange outcome has to be decided
        /// before this is called.
        /// </summary>
        protected ContentCommandProcessResult _WithEntryUpdate(ContentModel model, Func<ImmutableArray<ContentEntry>, ImmutableArray<ContentEntry>> fnUpdateEntries)
        {
            var updatedModel = model.WithEntries(fnUpdateEntries(model.Entries));
            return ContentCommandProcessResult.Success(this, model, updatedModel);
        }
    }
}
