/*
 * Renames one entry while keeping titles unique across the model's entries.
 */
using System.Linq;

namespace Valvirel.Desktop.PublicDto
{
    public class UpdateTitleContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateTitle;

        public UpdateTitleContentCommand(string id, string title) : base(id)
        {
            Title = title;
        }

        public string Title { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return _PerformOnExisting(model, 
                found =>
                {
                    // Checked first, so an unchanged title gives NoChange rather than tripping the
                    // uniqueness check below on the entry itself.
                    if (found.Title == Title)
                        return ContentCommandProcessResult.NoChange(this, model, $@"Title is already '{Title}'");

                    // By this point the found entry's title differs, so any match is another
                    // entry.
                    if (model.Entries.Any(x => x.Title == Title))
                    {
                        return ContentCommandProcessResult.Fail(this, model, $@"Another item already has the title '{Title}'");
                    }

                    return null;
                },
                (found, entries) => { return entries.Replace(found, found.WithUpdatedTitle(Title));});
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            string title = _FindItem(model)?.Title ?? Id;
            // The current title, or the id when the entry is missing, becomes the before text.
            return _CreateCommandDescription($@"Update title for '{title}'", title, Title);
        }
    }
}
