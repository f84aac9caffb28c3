/*
 * Base for commands that target one section (detail) inside one content entry, identified by the
 * inherited Id plus DetailId. _PerformOnExistingDetail runs the shared steps: find the entry, then
 * find the section. Next, it asks the subclass's check delegate for a failure or no-change result.
 * Finally, it applies the subclass's list update and rebuilds the detail data, entry and model.
 * _GetTitles gives description code readable names with fallbacks.
 */
namespace Valvirel.Desktop.PublicDto
{
    using System;
    using System.Collections.Immutable;
    using System.Linq;

    public abstract class ItemDetailContentCommand : ItemContentCommand
    {
        protected ItemDetailContentCommand(string id, string detailId) : base(id)
        {
            this.DetailId = detailId;
        }

        public string DetailId { get; }

        /// <summary>
        /// Example: Id 'item1' and DetailId 'd2' give 'item1 - d2'.
        /// </summary>
        public override string ComparisonIdentityKey => $"{this.Id} - {this.DetailId}";

        protected ContentCommandProcessResult _PerformOnExistingDetail(ContentModel model,
                                                                       Func<ContentEntityDetails, ContentDetail, ContentCommandProcessResult> fnAnalyseForFailure,
                                                                       Func<ContentDetail, ImmutableArray<ContentDetail>, ImmutableArray<ContentDetail>> fnUpdateDetails)
        {
            // The first entry whose Id matches is used.
            var foundEntry = model.Entries.FirstOrDefault(x => x.Id == this.Id);
            if (foundEntry == null)
            {
                return ContentCommandProcessResult.Fail(this, model, $"Item with id {this.Id} could not be found");
            }

            var details = foundEntry.EntityDetails;
            var foundDetail = details.Details.FirstOrDefault(x => x.Id == this.DetailId);
            if (foundDetail == null)
            {
                return ContentCommandProcessResult.Fail(this, model, $"Detail with id {this.DetailId} could not be found");
            }

            // The check runs only after both lookups succeed, so it can rely on a non-null entry
            // and section; it may return NoChange as well as Fail, and either one stops the
            // update.
            var failure = fnAnalyseForFailure(details, foundDetail);
            if (failure != null)
            {
                return failure;
            }

            // The delegate receives the found section and the whole section list and returns the
            // new list; the found instance is the one Replace or Remove must match.
            var applyDetails = fnUpdateDetails(foundDetail, details.Details);
            var updateDetailData = details.WithUpdatedDetails(applyDetails);
            var updateEntry = foundEntry.WithUpdatedDetails(updateDetailData);
            // Rebuilding from the inside out shares every untouched part; the input model is not
            // altered and comes back as InputModel of the Success result.
            var updatedModel = model.WithEntries(model.Entries.Replace(foundEntry, updateEntry));

            return ContentCommandProcessResult.Success(this, model, updatedModel);
        }

        protected (string itemTitle, string detailTitle, ContentDetail foundDetail) _GetTitles(ContentModel model)
        {
            var entry = this._FindItem(model);
            // With no matching entry, itemTitle falls back to Id, detailTitle to the empty string
            // and foundDetail to null.
            var itemTitle = entry?.Title ?? this.Id;
            var foundDetail = entry?.EntityDetails.Details.FirstOrDefault(x => x.Id == this.DetailId);
            var detailTitle = foundDetail?.SectionTitle ?? "";

            return (itemTitle, detailTitle, foundDetail);
        }
    }
}
