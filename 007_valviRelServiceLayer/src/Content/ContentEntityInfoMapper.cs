/*
 * Turns one content entry's comments and its mapped entity data into an ordered list of display
 * sections. Usable entities go into an "appropriate" section and the rest into a "not appropriate"
 * section, each entity shown by name plus its comments. Every text line is split into plain and
 * hyperlink segments, and clicking a link passes its URL to the supplied callback. Sections with
 * no text and no entity data are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;
using valviRel.ServiceLayer.Entities;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Content
{
    public static class ContentEntityInfoMapper
    {
        /// <summary>
        /// Comment sections come first, in input order, followed by the appropriate section and
        /// then the not appropriate section. The returned set keeps the full unfiltered
        /// entityInfos, not just the usable ones.
        /// </summary>
        public static ContentQuerySectionSet MapReasonInfoSet(ImmutableArray<ContentDetail> comments, ImmutableArray<ContentDataMap> entityInfos, Action<string> runHyperlink)
        {
            // Splits by CanBeUsed and maps both halves the same way. Within each half, entities
            // are ordered by rank and then by type before grouping. LINQ GroupBy keeps groups in
            // the order of their first element, so the rank order carries over across types.
            var included = entityInfos
                .ToFiltered(x => x.Data.CanBeUsed)
                .PerformCollectionMap(col => col
                    .OrderBySafe(x => x.Data.Rank)
                    .ThenBySafe(x => x.Map.EntityType)
                    .GroupBy(x => x.Map.EntityType)
                    .SelectMany(grp =>
                    {
                        // Only SlotType entities get a label prefix, for example "Slot Type
                        // Morning".
                        var prefix = grp.Key == ContentEntityType.SlotType ? "Slot Type " : "";
                        return grp.ToImmutableArray(x =>
                        {
                            var map = x.Map;
                            var entityData = x.Data;        
                            var entityStats = new ReasonEntityData(map.EntityId, map.EntityType, map.EntityName, entityData.Rank, entityData.Comments);
                            // Comments are joined with ", " and a final " and ", then wrapped in
                            // parentheses after the name. An entity with no comments shows its
                            // bare name.
                            var entityDisplayString = map.EntityName + (entityData.Comments.Any() ? $" ({entityData.Comments.ToSeperatedStringDifferentFinal(", ", " and ")})" : string.Empty);
                            return (display: prefix + entityDisplayString, entityData: entityStats);
                        });
                    })
                    .ToImmutableArray()
                );
            
            var commentInfos = comments
                .Select(x => _CreateReasonSection(x.Id, ReasonInfoType.Comment, x.SectionTitle, x.Body, ImmutableArray<ReasonEntityData>.Empty, runHyperlink))
                .ToImmutableArray();
            var items = new []
            {
                _CreateReasonSection(ReasonInfoType.Appropriate.ToString(), ReasonInfoType.Appropriate, ReasonInfoType.Appropriate.GetDescription(), included.Included.ToImmutableArray(x => x.display), included.Included.ToImmutableArray(x => x.entityData), runHyperlink),
                _CreateReasonSection(ReasonInfoType.NotAppropriate.ToString(), ReasonInfoType.NotAppropriate, ReasonInfoType.NotAppropriate.GetDescription(), included.Excluded.ToImmutableArray(x => x.display), included.Excluded.ToImmutableArray(x => x.entityData), runHyperlink),
            }.FilterNotNullImmutableList();
            return new ContentQuerySectionSet(commentInfos.AddRange(items).FilterNotNullImmutableArray(), entityInfos);
        }
        
        /// <summary>
        /// Returns null when there are no text items and no entity data, so callers can filter out
        /// empty sections. A blank string still counts as an item, producing an empty segment list.
        /// </summary>
        private static ReasonSectionInfo? _CreateReasonSection(string id,ReasonInfoType type, string heading, ImmutableArray<string> stringItems, ImmutableArray<ReasonEntityData> entityData, Action<string> runHyperlink)
        {
            var items = stringItems
                .WhereNotNull()
                .ToImmutableArray(x => _CreateTextSegments(x, runHyperlink));
            return !items.Any() && !entityData.Any() ? null : new ReasonSectionInfo(id, type, heading, entityData, items);
        }

        private static ImmutableArray<TextSegment> _CreateTextSegments(string inputString, Action<string> runHyperlink)
        {
            if (inputString.IsNullEmptyOrWhiteSpace())
            {
                return ImmutableArray<TextSegment>.Empty;
            }
            
            // The link text may not contain square brackets and the URL may not contain
            // parentheses, so nested forms are not matched.
            var pattern = @"\[[^\[\]]*\]\([^()]*\)";
            ImmutableArray<string> matches = Regex.Matches(inputString, pattern).Cast<Match>().Select(x => x.Value).ToImmutableArray();
            var segments = Regex.Split(inputString, pattern);
            if (segments.Length != matches.Length + 1)
            {
                Log.Verbose("CreateTextSegments: Should split text into one more than number of hyperlinks found");
            }

            var textSegments = new List<TextSegment>();
            for (var i = 0; i < matches.Length; i++)
            {
                var hyperlinkTag = matches[i];
                // Extracts the text between the brackets and the URL between the parentheses of
                // the matched tag.
                var hyperlinkTextStr = hyperlinkTag.Split(']')[0].Split('[')[1];
                var hyperlinkUrl = hyperlinkTag.Split('(')[1].Split(')')[0];
                
                textSegments.Add(TextSegment.CreateTextOnly(segments[i]));
                // hyperlinkUrl is declared inside the loop, so each callback captures its own URL
                // rather than the last one.
                textSegments.Add(TextSegment.CreateComplete(hyperlinkTextStr, hyperlinkTag, () => runHyperlink.Invoke(hyperlinkUrl)));
            }
            textSegments.Add(TextSegment.CreateTextOnly(segments.Last()));
            return textSegments.ToImmutableArray();
        }
    }
}
