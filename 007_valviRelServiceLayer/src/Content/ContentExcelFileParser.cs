using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Serilog;


namespace valviRel.ServiceLayer.Content {
    /// <summary>
    /// Excel file schema
    /// "Data" should have the following columns
    /// Reason
    /// Hide (Y to hide)
    /// Alternative Terms
    /// Comment
    /// One column per mapped entity
    /// valviRel Internal
    /// "EntityMapping" must have the following columns
    /// Type
    /// Name
    /// External Id
    /// External Name
    /// </summary>
    public partial class ContentExcelFileParser : IContentFileParser {
        /// <summary>
        /// Returns an empty model on any failure, including a missing "EntityMapping" or "Data"
        /// sheet, so callers cannot tell a broken file from an empty one.
        /// </summary>
        public WrappedResult<ContentModel> LoadContentModel(string excelFilePath) {
            try {
                var worksheets = ContentExcelReaderHelpers
                    .GetDataFromFile(excelFilePath, startingRow: 1, allowedSuccessiveEmptyRows: 10,
                        cells => {
                            // Rows whose cells are all null come back as failed "Empty Row"
                            // results; non-string, non-number cells become empty strings.
                            return cells.All(x => x == null)
                                ? WrappedResult.FailStruct(ImmutableArray<string>.Empty, "Empty Row")
                                : WrappedResult.Create(cells.ToImmutableArray(_CellToString));
                        },
                        row => row.Length
                               - row.Reverse().TakeWhile(x => x == null).Count());

                // First() throws when a sheet is missing, which lands in the catch below.
                var gpEntityMapping = worksheets.First(x => x.WorksheetName == "EntityMapping");
                var gpData = worksheets.First(x => x.WorksheetName == "Data");

                var mappings = _LoadEntityMappingSheet(gpEntityMapping.Rows);
                var mapper = new EntityMapper(mappings);
                var excelRows = _LoadExcelReasonData(
                    "Data",
                    mapper,
                    gpData.Rows);

                // Duplicate titles keep only the first row in sheet order; later rows with the
                // same reason are dropped after being logged.
                var groupedRows = excelRows
                    .GroupBy(x => x.Title)
                    .Select(x => new {title = x.Key, item = x.First(), count = x.Count()})
                    .ToImmutableArray();

                foreach (var duplicate in groupedRows.Where(x => x.count > 1)) {
                    Log.Error("Error reading excel: duplicated row: " + duplicate.title + " Count: " + duplicate.count);
                }

                return WrappedResult.Create(new ContentModel(groupedRows
                    .Select(x => x.item)
                    .ToImmutableArray(), mappings));
            }
            catch (Exception e) {
                // Serilog treats the extra argument as a property value rather than the exception,
                // so the stack trace is logged separately.
                Log.Error("Error parsing excel: " + e.Message, e);
                Log.Error("Stack trace: " + e.StackTrace);
                return WrappedResult.Create(ContentModel.Empty);
            }
        }
    }
}
