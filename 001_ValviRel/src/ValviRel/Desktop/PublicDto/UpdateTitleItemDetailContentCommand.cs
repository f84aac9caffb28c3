/*
 * Renames one section of an entry. The check delegate keeps section titles unique within the entry
 * and turns a rename to the current title into NoChange. The update delegate replaces the section
 * with a retitled copy.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;
    using System.Linq;

    public class UpdateTitleItemDetailContentCommand : ItemDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateDetailTitle;

        public UpdateTitleItemDetailContentCommand(string id, string detailId, string detailTitle) : base(id, detailId)
        {
            this.DetailTitle = detailTitle;
        }

        public string DetailTitle { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformOnExistingDetail(model,
                                                 (parent, found) =>
                                                 {
                                                     // This must come before the uniqueness check,
                                                     // because the section itself carries the title and
                                                     // the Any below would match it and report Fail.
                                                     // Example: with sections 'A' and 'B', renaming 'A'
                                                     // to 'A' gives NoChange, and renaming 'A' to 'B'
                                                     // gives Fail.
                                                     if (found.SectionTitle == this.DetailTitle)
                                                     {
                                                         return ContentCommandProcessResult.NoChange(this, model, $"Title is already '{this.DetailTitle}'");
                                                     }

                                                     // The == comparison is ordinal and case-sensitive,
                                                     // so 'Notes' and 'notes' can both exist.
                                                     if (parent.Details.Any(x => x.SectionTitle == this.DetailTitle))
                                                     {
                                                         return ContentCommandProcessResult.Fail(this, model, $"Another section already has the title '{this.DetailTitle}'");
                                                     }

                                                     return null;
                                                 },
                                                 (found, details) => details.Replace(found, found.WithUpdatedTitle(this.DetailTitle)));
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            var (itemTitle, detailTitle, _) = this._GetTitles(model);
            // Passes the old title and the new title as the before and after values; the old one
            // is empty when the section is missing.
            return _CreateCommandDescription($"Edit section title '{detailTitle}' in '{itemTitle}'", detailTitle, this.DetailTitle);
        }
    }
}
