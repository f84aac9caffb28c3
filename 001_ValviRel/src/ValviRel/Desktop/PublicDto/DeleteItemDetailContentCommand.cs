/*
 * Removes one section from an entry by DetailId. The check delegate never objects, so a missing
 * item or section is reported by _PerformOnExistingDetail itself. The update delegate drops the
 * found section by reference.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;

    public class DeleteItemDetailContentCommand : ItemDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.DeleteDetail;

        public DeleteItemDetailContentCommand(string id, string detailId) : base(id, detailId)
        {
        }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformOnExistingDetail(model,
                                                 (_, __) => null,
                                                 (found, details) => details.Remove(found));
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            var (itemTitle, detailTitle, _) = this._GetTitles(model);
            return _CreateCommandDescription($"Delete section '{detailTitle}' in '{itemTitle}'", null, null);
        }
    }
}
