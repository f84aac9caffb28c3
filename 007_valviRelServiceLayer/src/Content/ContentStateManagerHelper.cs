/*
 * Builds display and search data from content results. GenerateDisplay asks the command to
 * describe itself for its input model, then wraps that description with the command, result type
 * and message. BuildSearchRanks flattens a query item into search entries. Each entry is ranked by
 * where its text came from, so lower ranks mean stronger sources, and the entries are returned
 * sorted by rank.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.ServiceLayer.Content
{
    public static class ContentStateManagerHelper
    {
        public static ContentCommandDisplay GenerateDisplay(this ContentCommandProcessResult result, IContentModelConverter contentModelConverter)
        {
            ContentCommandDescription commandDescription =
                result.Command.DescribeCommand(result.InputModel);
            ContentCommandDisplay toReturn = new ContentCommandDisplay(result.Command, result.ResultType, result.Message, commandDescription);
            return toReturn;
        }

        /// <summary>
        /// Ranks are 0 for the reason name, 1 for each alternative term, 2 for each section
        /// detail's joined text and 3 for each section heading. For example, a name, two
        /// alternative terms and one applicable section with two details give six entries ranked 0,
        /// 1, 1, 2, 2, 3.
        /// </summary>
        public static ImmutableArray<SearchRank> BuildSearchRanks(ContentQueryItem data)
        {
            ReasonForCalling reason = data.Reason;

            ImmutableArray<SearchRank> resultsFromReasonName = _CreateSearchRanks(reason.Reason, 0);
            ImmutableArray<SearchRank> resultsFromAlternativeTerms = _CreateSearchRanks(data.AlternativeTerms, 1);

            // Sections marked NotAppropriate are dropped once here, so neither their detail text
            // nor their heading gets ranked.
            ImmutableArray<ReasonSectionInfo> applicableSections = reason.Sections
                                                                         .Where(x => x.Type != ReasonInfoType.NotAppropriate)
                                                                         .ToImmutableArray();
            ImmutableArray<SearchRank> resultsFromCompleteText = _CreateSearchRanks(
                applicableSections.SelectMany(x => x.Details.Select(_ExtractCompleteTextFromSegments)),
                2
            );

            ImmutableArray<SearchRank> resultsFromSectionHeadings = _CreateSearchRanks(
                applicableSections.Select(x => x.Heading),
                3
            );

            // The tiers are appended in rank order, so the sort afterwards keeps each source
            // grouped.
            ImmutableArray<SearchRank> result = resultsFromReasonName
                                                .AddRange(resultsFromAlternativeTerms);
            result = result.AddRange(resultsFromCompleteText);
            return result
                   .AddRange(resultsFromSectionHeadings)
                   .OrderBySafe(x => x.Rank)
                   .ToImmutableArray();
        }

        /// <summary>
        /// Joins every segment's Text then OriginalText with no separator, so segments (a, b) and
        /// (c, d) give abcd; an empty array gives an empty string.
        /// </summary>
        private static string _ExtractCompleteTextFromSegments(ImmutableArray<TextSegment> textSegments)
        {
            return textSegments.Aggregate(
                string.Empty,
                (agg, item) => agg + item.Text + item.OriginalText
            );
        }

        /// <summary>
        /// Gives every text in the sequence the same rank, one entry per text.
        /// </summary>
        private static ImmutableArray<SearchRank> _CreateSearchRanks(
            IEnumerable<string> texts,
            int rank)
        {
            return texts.ToImmutableArray(t => SearchRank.Create(t, rank));
        }

        private static ImmutableArray<SearchRank> _CreateSearchRanks(
            string text,
            int rank)
        {
            return ImmutableArray.Create(SearchRank.Create(text, rank));
        }
    }
}
