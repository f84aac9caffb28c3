/*
 * Replaces the body lines of one section. The check delegate returns NoChange when the current
 * body already equals the new one element by element. Otherwise, the update delegate swaps in a
 * copy of the section carrying the new body.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;

    using Valvirel.Library.Extensions;

    public class UpdateBodyItemDetailContentCommand : ItemDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateDetailBody;

        public UpdateBodyItemDetailContentCommand(string id, string detailId, ImmutableArray<string> body) : base(id, detailId)
        {
            this.Body = body;
        }

        public ImmutableArray<string> Body { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformOnExistingDetail(model,
                                                 (parent, found) =>
                                                 {
                                                     // SequenceEqual compares the lengths and each string
                                                     // in order, so the same lines in a different order
                                                     // count as a change.
                                                     if (found.Body.SequenceEqual(this.Body))
                                                     {
                                                         return ContentCommandProcessResult.NoChange(this, model, $"Body is already '{this.Body.ToCommaSeperated()}'");
                                                     }

                                                     return null;
                                                 },
                                                 (found, details) => details.Replace(found, found.WithUpdatedBody(this.Body)));
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            var (itemTitle, _, foundDetail) = this._GetTitles(model);
            // OriginalValue is the current body, or empty when the section cannot be found; the
            // section title then shows as blank in the text.
            return new ContentCommandDescription($"Edit body on section '{foundDetail?.SectionTitle}' in '{itemTitle}'", foundDetail?.Body ?? ImmutableArray<string>.Empty, this.Body);
        }
    }
}
