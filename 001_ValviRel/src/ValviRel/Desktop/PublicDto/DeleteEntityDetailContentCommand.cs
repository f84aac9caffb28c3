/*
 * Removes one entity data record, matched by EntityId, from a content entry. Its pre-check
 * delegate never objects. The not-found case is handled inside the update delegate, which returns
 * a Fail result itself instead of a new model.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;
    using System.Linq;

    public class DeleteEntityDetailContentCommand : EntityDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.DeleteEntityDetail;

        public DeleteEntityDetailContentCommand(string id, string entityId) : base(id, entityId)
        {
        }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformUpdateWithEntry(model,
                                                _ => null,
                                                foundEntry =>
                                                {
                                                    var details = foundEntry.EntityDetails;
                                                    // FirstOrDefault takes the first record with this
                                                    // EntityId, so if several share it only that one is
                                                    // removed.
                                                    var foundEntity = details.Entities.FirstOrDefault(x => x.EntityId == this.EntityId);
                                                    if (foundEntity == null)
                                                    {
                                                        return ContentCommandProcessResult.Fail(this, model, $"Could not find entity with id {this.EntityId}");
                                                    }

                                                    // Remove matches by reference, so it drops exactly
                                                    // foundEntity.
                                                    var updateEntities = details.Entities.Remove(foundEntity);
                                                    var updatedEntry = foundEntry.WithUpdatedDetails(details.WithUpdatedEntities(updateEntities));

                                                    var updatedModel = model.WithEntries(model.Entries.Replace(foundEntry, updatedEntry));
                                                    return ContentCommandProcessResult.Success(this, model, updatedModel);
                                                });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            var titleOrId = this._FindItem(model)?.Title ?? this.Id;
            var entityName = this._FindEntityFromMap(model)?.EntityName;

            // The entity's name is the original value and the updated value is empty; with no
            // matching mapping, the name is null and the original array holds one null element.
            return new ContentCommandDescription($"Delete '{entityName}' from '{titleOrId}'", ImmutableArray.Create(entityName), ImmutableArray<string>.Empty);
        }
    }
}
