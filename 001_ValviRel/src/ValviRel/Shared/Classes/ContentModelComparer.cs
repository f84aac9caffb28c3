/*
 * Builds a list of commands that turns baseModel into updatedModel, matching entries by Title
 * rather than by Id. Base titles missing from the update get a delete, new titles get a create
 * followed by update commands, and titles present in both get update commands. A single
 * entity-mappings command is added last. The candidate list is then replayed against baseModel,
 * and only commands that return Success are kept, so the returned list applies in order.
 */
using Valvirel.Desktop.PublicDto;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Classes
{
    public static class ContentModelComparer
    {
        public static ImmutableArray<ContentCommandData> GenerateDiffCommands(ContentModel baseModel, ContentModel updatedModel)
        {
            if (updatedModel == null)
                return ImmutableArray<ContentCommandData>.Empty;

            var baseEntries = baseModel.Entries;
            var updatedEntries = updatedModel.Entries;

            // Because entries are matched by title, renaming an entry produces a delete of the old
            // entry and a create of a new one, not an update.
            var mapExistingByTitle = baseModel.Entries.ToImmutableDictionaryOnKey(x => x.Title);
            var mapUpdatedByTitle = updatedModel.Entries.ToImmutableDictionaryOnKey(x => x.Title);

            var commands = new List<ContentCommandData>();
            baseEntries
                .WhereNot(x => mapUpdatedByTitle.ContainsKey(x.Title))
                .ForEach(x => commands.Add(new DeleteItemContentCommand(x.Id)));

            updatedEntries
                .WhereNot(x => mapExistingByTitle.ContainsKey(x.Title))
                .ForEach(entry =>
                {
                    // New entries are created with the updated entry's own Id, and their update
                    // commands target that same Id.
                    commands.Add(new CreateItemContentCommand(entry.Id, entry.Title, entry.IsVisible));
                    commands.AddRange(_GenerateUpdateCommandsFor(entry.Id, entry));
                });

            baseEntries
                .Select(x => new { baseItem = x, updateItem = mapUpdatedByTitle.TryGet(x.Title) })
                .Where(x => x.updateItem != null)
                .ForEach(pair => commands.AddRange(_GenerateUpdateCommandsFor(pair.baseItem.Id, pair.updateItem)));

            commands.Add(new SetEntityMappingsContentCommand(updatedModel.EntityMappings));

            // A command whose result is anything other than Success, such as NoChange, is left
            // out, and the model is not advanced for it. Later commands are therefore checked
            // against a model without its effect.
            return commands.Aggregate(
                    new { model = baseModel, commands = ImmutableArray<ContentCommandData>.Empty },
                    (aggData, cmnd) =>
                    {
                        var advance = cmnd.AdvanceModel(aggData.model);
                        if (advance.ResultType != ContentResultType.Success)
                            return aggData;
                        
                        return new 
                        { 
                            model = advance.OutputModel, 
                            commands = aggData.commands.Add(cmnd) 
                        }; 
                    })
                .commands;
        }

        static IEnumerable<ContentCommandData> _GenerateUpdateCommandsFor(string updateId, ContentEntry updateTo) 
        {
            yield return new UpdateVisibleContentCommand(updateId, updateTo.IsVisible);
            yield return new UpdateSearchTermsContentCommand(updateId, updateTo.SearchTerms);
            // Every detail gets a create and then a body update. If the create does not succeed on
            // replay it is dropped, but the body update is still tried on its own.
            foreach (var detail in updateTo.EntityDetails.Details)
            {
                yield return new CreateItemDetailContentCommand(updateId, detail.Id, detail.SectionTitle);
                yield return new UpdateBodyItemDetailContentCommand(updateId, detail.Id, detail.Body);
            }
            // Parent reason data is set from the whole EntityDetails, after all of its details
            // have been handled.
            yield return new SetParentReasonDataContentCommand(updateId, updateTo.EntityDetails);
        }
    }
}
