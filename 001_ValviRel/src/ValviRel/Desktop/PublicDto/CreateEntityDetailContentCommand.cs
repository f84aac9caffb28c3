/*
 * Adds a new entity data record to one content entry. AdvanceModel passes two delegates to the
 * base _PerformUpdateWithEntry. The first returns a Fail result when the entry already has a
 * record with this EntityId, and null otherwise. The second appends the record and builds the new
 * model. DescribeCommand summarises the addition with the entity name, the usage text and the
 * comments as remarks.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;

    using Valvirel.Library.Extensions;

    public class CreateEntityDetailContentCommand : EntityDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.CreateEntityDetail;

        public CreateEntityDetailContentCommand(string id, string entityId, bool canBeUsed, ImmutableArray<string> comments) : base(id, entityId)
        {
            CanBeUsed = canBeUsed;
            Comments = comments;
        }

        public bool CanBeUsed { get; }

        public ImmutableArray<string> Comments { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformUpdateWithEntry(model,
                                                foundEntry =>
                                                {
                                                    // The duplicate check looks at EntityId only, so the
                                                    // same entity cannot be added twice to one entry
                                                    // even with different flags or comments.
                                                    var alreadyAdded = foundEntry.EntityDetails.Entities.Any(x => x.EntityId == this.EntityId);
                                                    return !alreadyAdded ? null : ContentCommandProcessResult.Fail(this, model, $"Entity with id {this.EntityId} already exists");
                                                },
                                                foundEntry =>
                                                {
                                                    var details = foundEntry.EntityDetails;

                                                    // Rank starts as null; only EntityId, CanBeUsed and
                                                    // Comments come from the command.
                                                    var newEntityData = new ContentEntityData(this.EntityId, this.CanBeUsed, null, this.Comments);
                                                    var updateEntities = details.Entities.Add(newEntityData);
                                                    var updatedEntry = foundEntry.WithUpdatedDetails(details.WithUpdatedEntities(updateEntities));

                                                    // foundEntry must be the instance held in
                                                    // model.Entries, because Replace matches by
                                                    // reference and would throw for a copy.
                                                    var updatedModel = model.WithEntries(model.Entries.Replace(foundEntry, updatedEntry));
                                                    return ContentCommandProcessResult.Success(this, model, updatedModel);
                                                });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            var item = this._FindItem(model);
            var mappingData = this._FindEntityFromMap(model);

            // Falls back to the command's Id when the item is not in the model.
            var titleOrId = item?.Title ?? this.Id;
            var entityName = mappingData?.EntityName;
            var usage = this.CanBeUsed ? "Can be used" : "Cannot be used";
            // Remarks list the entity name first, then the usage text, then each comment, e.g.
            // ['A', 'Can be used', 'note'], before the WhereNot filter is applied; entityName is
            // null when no mapping is found.
            var remarks = new[] { entityName, usage }.Concat(this.Comments).WhereNot(x => x.IsNullEmptyOrWhiteSpace()).ToImmutableArray();
            // OriginalValue is empty because the record did not exist before the add.
            return new ContentCommandDescription($"Added '{entityName}' to '{titleOrId}'", ImmutableArray<string>.Empty, remarks);
        }
    }
}
