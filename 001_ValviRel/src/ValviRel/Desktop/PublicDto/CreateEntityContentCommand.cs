/*
 * Adds a new entity mapping to the model, refusing when the entity id is already mapped. It does
 * not touch any entry, and its description always shows the change as a new entity.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class CreateEntityContentCommand : EntityContentCommand
    {
        /// <summary>
        /// Starts an entity as the User type with an empty name.
        /// </summary>
        public static CreateEntityContentCommand CreateEmpty(string entityId)
        {
            return new CreateEntityContentCommand(entityId, ContentEntityType.User, "");
        }
        
        public override ContentCommandType CommandType { get; } = ContentCommandType.CreateEntity;

        public CreateEntityContentCommand(string entityId, ContentEntityType type, string name) : base(entityId)
        {
            Type = type;
            Name = name;
        }

        public ContentEntityType Type { get; }
        public string Name { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // Only the id is checked for clashes; two entities may share a name or a type.
            if(model.EntityMappings.Any(x => x.EntityId == EntityId))
                return ContentCommandProcessResult.Fail(this, model, $@"Entity with Id {EntityId} already exists");

            // The new mapping starts with an empty list of external entities.
            ContentModel updated = model.WithMappings(model.EntityMappings.Add(new ContentEntityMappingData(EntityId, Type, Name, ImmutableArray<ContentMapExternalEntity>.Empty)));
            return ContentCommandProcessResult.Success(this, model, updated);
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            return new ContentCommandDescription($@"Create Entity '{Type.GetDescription()}' '{Name}'", ImmutableArray<string>.Empty, ImmutableArray.Create("<new>"));
        }
    }
}
