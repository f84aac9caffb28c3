/*
 * Adds an empty entry with the given id, title and visibility, after checking that both the id and
 * the title are unused across the model's entries.
 */
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class CreateItemContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.CreateItem;
        
        public CreateItemContentCommand(string id, string title, bool visible) : base(id)
        {
            Title = title;
            Visible = visible;
        }

        public string Title { get; }
        public bool Visible { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            // The id check comes first, so an input clashing on both id and title reports the id.
            if (model.Entries.Any(x => x.Id == Id)) {
                return ContentCommandProcessResult.Fail(this, model, $@"Item with id {Id} already exists");
            }

            if (model.Entries.Any(x => x.Title == Title)) {
                return ContentCommandProcessResult.Fail(this, model, $@"Item with title {Title} already exists");
            }

            // _WithEntryUpdate always reports Success once the checks above have passed.
            return _WithEntryUpdate(model, entries => entries.Add(ContentEntry.CreateEmpty(Id, Title, Visible)));
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            // Passing null for both sides gives empty original and updated lists.
            return _CreateCommandDescription($@"Create item '{Title}'", null, null);
        }
    }
}
