/*
 * Adds a new, empty section to a content entry. AdvanceModel uses the base _PerformOnExisting with
 * two delegates. The check delegate rejects a duplicate detail id or section title. The update
 * delegate appends the new ContentDetail and replaces the entry in the entries array.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System.Collections.Immutable;
    using System.Linq;

    public class CreateItemDetailContentCommand : ItemDetailContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.CreateDetail;

        public CreateItemDetailContentCommand(string id, string detailId, string detailTitle) : base(id, detailId)
        {
            this.DetailTitle = detailTitle;
        }

        public string DetailTitle { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return this._PerformOnExisting(model,
                                           found =>
                                           {
                                               // Id is checked before title, so when both clash the
                                               // message names the id.
                                               if (found.EntityDetails.Details.Any(x => x.Id == this.DetailId))
                                               {
                                                   return ContentCommandProcessResult.Fail(this, model, $"Detail id '{this.DetailId}' already exists");
                                               }

                                               if (found.EntityDetails.Details.Any(x => x.SectionTitle == this.DetailTitle))
                                               {
                                                   return ContentCommandProcessResult.Fail(this, model, $"Detail title '{this.DetailTitle}' already exists");
                                               }

                                               // Returning null reports no failure from this check.
                                               return null;
                                           },
                                           (found, entries) =>
                                           {
                                               var foundDetails = found.EntityDetails;
                                               // New sections start with an empty body array.
                                               var updateDetails = foundDetails.Details.Add(new ContentDetail(this.DetailId, this.DetailTitle, ImmutableArray<string>.Empty));
                                               var updateDetail = foundDetails.WithUpdatedDetails(updateDetails);
                                               // found must be the instance taken from entries,
                                               // because Replace matches by reference.
                                               return entries.Replace(found, found.WithUpdatedDetails(updateDetail));
                                           });
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            // Uses the item's title when the item exists, else the command's Id, e.g. "Create
            // section 'Dosage' in 'item-7'".
            var titleOfItem = this._FindItem(model)?.Title ?? this.Id;
            return _CreateCommandDescription($"Create section '{this.DetailTitle}' in '{titleOfItem}'", null, null);
        }
    }
}
