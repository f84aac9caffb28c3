/*
 * Renames one entity mapping, reporting NoChange when the name already matches and Fail when the
 * entity id is not mapped.
 */
using System.Collections.Immutable;
using System.Linq;

namespace Valvirel.Desktop.PublicDto
{
    public class UpdateEntityNameContentCommand : EntityContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateEntityName;

        public UpdateEntityNameContentCommand(string entityId, string name) : base(entityId)
        {
            Name = name;
        }

        public string Name { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // Names are not checked for uniqueness; the found mapping is replaced in the list by
            // its renamed copy.
            return _PerformUpdateOnExisting(model, x => x.EntityName == Name, (list, found) => { return list.Replace(found, found.WithUpdatedName(Name)); });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            // An unknown entity gives an empty old name, e.g. Update entity name from '' to
            // 'Ward'.
            string existing = model.EntityMappings.FirstOrDefault(x => x.EntityId == EntityId)?.EntityName ?? "";
            return new ContentCommandDescription($@"Update entity name from '{existing}' to '{Name}'", ImmutableArray.Create(existing), ImmutableArray.Create(Name));
        }
    }
}
