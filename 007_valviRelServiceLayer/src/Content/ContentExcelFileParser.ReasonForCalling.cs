/*
 * Turns the Data sheet rows into content entries, one per reason row. The header row fixes how
 * many columns count and names the entity behind each column after the comment column. The second
 * row is skipped, and reading stops at the first all-blank row. Each row's entity cells are
 * resolved through the EntityMapper, ordered by the number on their first line and bundled with
 * the row's comments. Headers without a mapping are logged and left out instead of failing the
 * row.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Content {
    public partial class ContentExcelFileParser {
        /// <summary>
        /// The default indexes follow the Data schema: reason, hide flag, alternative terms and
        /// comment, with entity columns after these.
        /// </summary>
        private ImmutableArray<ContentEntry> _LoadExcelReasonData(
            string sheetContext,
            EntityMapper mapper,
            ImmutableArray<ImmutableArray<string>> rows,
            int reasonIndex = 0,
            int hideIndex = 1,
            int alternativeTermIndex = 2,
            int commentIndex = 3,
            bool filterIfEmpty = true
        ) {
            var firstRow = rows.FirstOrDefault();
            // A sheet without a header row yields no entries.
            if (firstRow.IsDefaultOrEmpty) { return ImmutableArray<ContentEntry>.Empty; }

            // Columns stop at the first blank header or at "valviRel Internal", so anything to the
            // right is ignored.
            var numberOfColumns = firstRow.TakeWhile(x => !x.IsNullEmptyOrWhiteSpace() && x.ToLower() != "valvirel internal").Count();

            // Counting stops at the first row whose cells are all blank, so any rows below it are
            // ignored even if filled.
            var numberOfRows = rows.TakeWhile(x => !x.All(y => y.IsNullEmptyOrWhiteSpace())).Count();
            var headers = firstRow.Take(numberOfColumns).ToImmutableArray();

            return rows
                .Take(numberOfRows)
                .Skip(2)
                .Select(row => _ParseExcelRow(sheetContext, mapper, row, headers, numberOfColumns, reasonIndex, hideIndex, alternativeTermIndex, commentIndex, filterIfEmpty))
                .FilterNotNullImmutableArray();
        }

        private ContentEntry _ParseExcelRow(
            string sheetContext,
            EntityMapper mapper,
            ImmutableArray<string> excelRow,
            ImmutableArray<string> headers,
            int numberOfColumns,
            int reasonIndex,
            int hideIndex,
            int alternativeTermIndex,
            int commentIndex,
            bool filterIfEmpty
        ) {
            // Each row needs at least commentIndex + 1 cells, or the indexing here throws.
            var reason = excelRow[reasonIndex];
            var hideText = excelRow[hideIndex];
            // Only "y", in any case, hides the reason; blank or other text leaves it visible.
            var isProductionVisible = hideText.IsNullOrEmpty() || hideText.ToLower() != "y";
            var alternativeTerms = _SplitAlternativeTerms(excelRow[alternativeTermIndex]);
            var comments = _SanitiseComments(_SplitByNewline(excelRow[commentIndex], false));
            var start = commentIndex + 1;

            // SelectWithIndexes keeps each cell's real column index for the header lookup; e.g.
            // with six counted columns and commentIndex 3, only columns 4 and 5 are read.
            var filterResult = excelRow
                .SelectWithIndexes()
                .Take(numberOfColumns)
                .Skip(start)
                .Select(rowItemIndex => {
                    if (rowItemIndex.Item.IsNullEmptyOrWhiteSpace()) { return null; }
                    var text = rowItemIndex.Item.Trim();
                    var contents = _SplitByNewline(text, filterEmptyLines: true);
                    var personName = headers[rowItemIndex.Index] ?? string.Empty;
                    var comment = contents.Skip(1).Select(x => x.Trim()).WhereNot(x => x.IsNullOrEmpty()).ToImmutableArray();
                    var isEmptyText = text.IsNullEmptyOrWhiteSpace();
                    // Only a cell reading exactly "n", in any case, marks the entity as not
                    // visible.
                    var isVisibilityAllowed = text.ToLower() != "n";

                    // The first line is tried as the rank and later non-blank lines become the
                    // entity's comments; e.g. "2\nCall first" gives rank 2 and the comment "Call
                    // first".
                    return new {
                        isRowEmpty = isEmptyText,
                        isVisibilityAllowed = isVisibilityAllowed,
                        rank = contents.FirstOrDefault()?.TryParseInt(),
                        person = personName,
                        mapped = mapper.TryGetFromString(personName),
                        comments = comment,
                    };
                })
                .WhereNotNull()
                .WhereNot(x => x.isRowEmpty)
                .ToFiltered(x => x.mapped != null);


            // Unmapped headers are logged again for every row that has a value under them.
            if (filterResult.Excluded.Any()) {
                var personNames = filterResult.Excluded.Select(x => x.person).ToJoinedWithNewline();
                Log.Error("Error reading excel: " + sheetContext + ": Could not find Header keys:\n" + personNames);
            }

            // Unranked entities sort last because a missing rank is treated as int.MaxValue; e.g.
            // ranks 3, none, 1 come out as 1, 3, none.
            var topLevelEntityDetails = filterResult.Included
                .OrderBySafe(x => x.rank.GetValueOrDefault(int.MaxValue))
                .Select(x => new ContentEntityData(x.mapped.EntityId, x.isVisibilityAllowed, x.rank, x.comments))
                .ToImmutableArray();


            // With filterIfEmpty set, a row with no comments and no mapped entity data returns
            // null and is dropped by the caller.
            if (filterIfEmpty && comments.None() && topLevelEntityDetails.None()) { return null; }
            var topLevelReasonData = new ContentEntityDetails(
                comments.Any()
                    ? ImmutableArray.Create(new ContentDetail("Comment", "Comment", comments))
                    : ImmutableArray<ContentDetail>.Empty,
                topLevelEntityDetails);

            return _CreateReasonForCallingData(reason, isProductionVisible, alternativeTerms, topLevelReasonData);
        }

        /// <summary>
        /// Removes blank lines only at the start and end; blank lines between comment lines are
        /// kept, because the lines were split with filtering off.
        /// </summary>
        private static ImmutableArray<string> _SanitiseComments(ImmutableArray<string> comments) {
            return comments
                .SkipWhile(x => x.IsNullEmptyOrWhiteSpace())
                .Reverse()
                .SkipWhile(x => x.IsNullEmptyOrWhiteSpace())
                .Reverse()
                .ToImmutableArray();
        }
    }
}
