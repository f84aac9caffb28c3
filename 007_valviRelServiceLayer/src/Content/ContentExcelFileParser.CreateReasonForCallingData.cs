/*
 * Wraps a parsed reason row in a ContentEntry, passing the reason text as both of the first two
 * constructor arguments, with its visibility, terms and details.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Content {
    public partial class ContentExcelFileParser {
        private static ContentEntry _CreateReasonForCallingData(
            string reason,
            bool isProductionVisible,
            ImmutableArray<string> alternativeTerms,
            ContentEntityDetails topLevelReasonData
        ) {
            return new ContentEntry(reason, reason, isProductionVisible, alternativeTerms, topLevelReasonData);
        }
    }
}
