/*
 * Replaces the search terms of one entry, reporting NoChange when the existing terms already equal
 * the new ones and Fail when the entry is missing.
 */
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace Valvirel.Desktop.PublicDto
{
    public class UpdateSearchTermsContentCommand : ItemContentCommand
    {
        public override ContentCommandType CommandType { get; } = ContentCommandType.UpdateSearchTerms;

        public UpdateSearchTermsContentCommand(string id, ImmutableArray<string> searchTerms) : base(id)
        {
            SearchTerms = searchTerms;
        }

        public ImmutableArray<string> SearchTerms { get; }

        public override ContentCommandProcessResult AdvanceModel(ContentModel model)
        {
            return _PerformOnExisting(model,
                found =>
                    {
                        // SequenceEqual compares in order, so the same terms in a different order
                        // count as a change, e.g. [a,b] against [b,a].
                        if(found.SearchTerms.SequenceEqual(SearchTerms))
                            return ContentCommandProcessResult.NoChange(this, model, $@"Search terms already '{SearchTerms.ToCommaSeperated()}'");

                        return null;
                    },
                (found, entries) => entries.Replace(found, found.WithUpdatedSearch(SearchTerms)));
        }

        public override ContentCommandDescription DescribeCommand(ContentModel model)
        {
            ContentEntry foundItem = _FindItem(model);
            string title = foundItem?.Title ?? Id;
            // The description lists the current terms as before, or none when the entry is
            // missing, and the new terms as after.
            return new ContentCommandDescription($@"Update search terms for '{title}'", foundItem?.SearchTerms ?? ImmutableArray<string>.Empty, SearchTerms);
        }
    }
}
