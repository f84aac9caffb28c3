/*
 * Replaces the model's whole entity mapping list with the one it carries, reporting NoChange when
 * JSONHelpers.SequenceSerializeAreSame finds the two lists the same.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class SetEntityMappingsContentCommand : ContentCommandData
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.SetEntityMappings;

        public SetEntityMappingsContentCommand(ImmutableArray<ContentEntityMappingData> entityMappings) 
        {
            EntityMappings = entityMappings;
        }

        public ImmutableArray<ContentEntityMappingData> EntityMappings { get; }

        /// <summary>
        /// Every instance shares the empty key, since the command has no single target.
        /// </summary>
        public override string ComparisonIdentityKey => "";

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            if(JSONHelpers.SequenceSerializeAreSame(model.EntityMappings, EntityMappings))
                return ContentCommandProcessResult.NoChange(this, model, "Entity mappings identical");

            // Only the mapping list is replaced; entity details inside entries are not adjusted,
            // unlike DeleteEntityContentCommand.
            ContentModel updated = model.WithMappings(EntityMappings);
            return ContentCommandProcessResult.Success(this, model, updated);
        }
        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            return _CreateCommandDescription($@"Update Entity mappings", "<bulk set>", "<bulk set>");
        }
    }
}
