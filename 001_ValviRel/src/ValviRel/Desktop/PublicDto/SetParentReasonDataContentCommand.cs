/*
 * Replaces the entity details of one entry wholesale with the details it carries, skipping the
 * change when JSONHelpers.SerializeAreSame reports the two as the same.
 */
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class SetParentReasonDataContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.SetParentReasonData;

        public SetParentReasonDataContentCommand(string id, ContentEntityDetails entityDetails) : base(id)
        {
            EntityDetails = entityDetails;
        }

        public ContentEntityDetails EntityDetails { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // A missing entry fails in _PerformOnExisting before the comparison runs.
            return _PerformOnExisting(model,
                found =>
                {
                    // The whole details object is compared, not entity by entity, so any
                    // difference leads to a full replacement.
                    if (JSONHelpers.SerializeAreSame(found.EntityDetails, EntityDetails))
                        return ContentCommandProcessResult.NoChange(this, model, "Entity details identical");
                    return null;
                },
                (found, entries) => { return entries.Replace(found, found.WithUpdatedDetails(EntityDetails)); });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            string title = _FindItem(model)?.Title ?? Id;
            // The before and after are shown as placeholders because the details are a bulk value.
            return _CreateCommandDescription($@"Update entity definitions for '{title}'", "<bulk set>", "<bulk set>");
        }
    }
}
