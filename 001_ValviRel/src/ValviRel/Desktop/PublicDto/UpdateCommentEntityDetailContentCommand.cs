/*
 * Replaces the comment list on one entity data record of a content entry. The check delegate
 * returns NoChange when the record exists with equal comments. The update delegate hands the new
 * comments to the base _ReplaceEntityWith. DescribeCommand reports the old and new comment lists.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;
    using System.Linq;

    using Valvirel.Library.Extensions;

    public class UpdateCommentEntityDetailContentCommand : EntityDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateCommentEntityDetail;

        public UpdateCommentEntityDetailContentCommand(string id, string entityId, ImmutableArray<string> comments) : base(id, entityId)
        {
            Comments = comments;
        }

        public ImmutableArray<string> Comments { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformUpdateWithEntry(model,
                                                foundEntry =>
                                                {
                                                    var foundEntity = foundEntry.EntityDetails.Entities.FirstOrDefault(x => x.EntityId == this.EntityId);
                                                    // If no record has this EntityId, ?. yields null and
                                                    // `is true` gives false, so this check returns null
                                                    // and does not report the missing record.
                                                    if (foundEntity?.Comments.SequenceEqual(this.Comments) is true)
                                                    {
                                                        return ContentCommandProcessResult.NoChange(this, model, "No change in Comment");
                                                    }

                                                    return null;
                                                },
                                                foundEntry => this._ReplaceEntityWith(model, foundEntry, x => x.WithUpdatedComment(this.Comments)));
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            var entry = this._FindItem(model);
            var titleOrId = entry?.Title ?? this.Id;
            // The mapping is looked up directly here with FirstOrDefault; with no match, the name
            // is null and shows as blank in the text.
            var entityData = model.EntityMappings.FirstOrDefault(x => x.EntityId == this.EntityId);
            var entityName = entityData?.EntityName;
            // Holds the old comments, or empty when the entry or the record is missing.
            var originalValue = entry?.EntityDetails.Entities.FirstOrDefault(x => x.EntityId == this.EntityId)?.Comments ?? ImmutableArray<string>.Empty;
            return new ContentCommandDescription($"Update comments on '{entityName}' from '{titleOrId}'", originalValue, this.Comments);
        }
    }
}
