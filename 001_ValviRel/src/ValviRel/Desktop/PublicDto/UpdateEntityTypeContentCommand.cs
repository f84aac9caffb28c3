/*
 * Changes the type of one entity mapping, reporting NoChange when the type already matches and
 * Fail when the entity id is not mapped; the description shows both types through their
 * GetDescription text.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class UpdateEntityTypeContentCommand : EntityContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateEntityType;

        public UpdateEntityTypeContentCommand(string entityId, ContentEntityType type) : base(entityId)
        {
            Type = type;
        }

        public ContentEntityType Type { get; }
        
        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // The found mapping is replaced in the list by a copy carrying the new type.
            return _PerformUpdateOnExisting(model, x => x.EntityType == Type, (list, found) => { return list.Replace(found, found.WithUpdatedType(Type)); });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            // Falls back to an empty string when the entity id is not mapped.
            string existing = model.EntityMappings.FirstOrDefault(x => x.EntityId == EntityId)?.EntityType.GetDescription() ?? "";
            string updatedName = Type.GetDescription();
            
            return new ContentCommandDescription($@"Update entity type from '{existing}' to '{updatedName}'", ImmutableArray.Create(existing), ImmutableArray.Create(updatedName));
        }
    }
}
