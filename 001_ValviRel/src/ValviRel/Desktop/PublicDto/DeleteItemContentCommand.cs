/*
 * Removes the entry with the given id; it fails when no entry has that id.
 */
using System.Collections.Immutable;

namespace Valvirel.Desktop.PublicDto
{
    public class DeleteItemContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.DeleteItem;

        public DeleteItemContentCommand(string id) : base(id)
        {
        }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // The check step returns null, meaning no reason to stop, so every found entry is
            // removed.
            return _PerformOnExisting(model, 
                                      found => null,
                                      (found, entries) => { return entries.Remove(found);});
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            // Falls back to the id when the entry is already gone, so the description still reads,
            // e.g. Delete item 'x7'.
            string title = _FindItem(model)?.Title ?? Id;
            return _CreateCommandDescription($@"Delete item '{title}'", null, null);
        }
    }
}
