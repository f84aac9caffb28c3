/*
 * Converts a raw cell to text: strings pass through, numbers use culture-dependent ToString, and
 * anything else, including null, becomes an empty string.
 */
using System.Collections.Immutable;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using ExcelDataReader;

namespace valviRel.ServiceLayer.Content {
    public partial class ContentExcelFileParser {
        private static string _CellToString(object cell) {
            switch (cell) {
                case string x: return x;
                case double x: return x.ToString();
                default: return "";
            }
        }
    }
}
