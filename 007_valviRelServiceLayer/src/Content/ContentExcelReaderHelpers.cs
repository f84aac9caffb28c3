/*
 * Reads every worksheet of an Excel workbook into typed rows, using a caller-supplied function
 * that turns one row's cell values into a WrappedResult. Each sheet first has row 0 built to learn
 * how many columns data rows need. Rows are then read from the starting row until too many fail in
 * a row or the sheet ends, and the successful rows are returned per sheet with the sheet's name.
 */
using Valvirel.Library.Extensions;
using ExcelDataReader;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Data;
using System.IO;
using System.Linq;

namespace valviRel.ServiceLayer.Content
{
    public class ContentExcelReaderHelpers
    {
        public static ImmutableArray<WorksheetData<T>> GetDataFromFile<T>(
            string path,
            int startingRow,
            int allowedSuccessiveEmptyRows,
            Func<ImmutableArray<object>, WrappedResult<T>> fnCreateFromRow,
            Func<T, int> fnGetColumnCountFromFirstRow)
        {
            var worksheetDataList = new List<WorksheetData<T>>();

            using (var stream = File.Open(path, FileMode.Open, FileAccess.Read))
            {
                // Only a .xls extension, in any letter case, selects the binary reader; every
                // other extension is read as OpenXml.
                var reader = Path.GetExtension(path).ToUpper() == ".XLS"
                    ? ExcelReaderFactory.CreateBinaryReader(stream)
                    : ExcelReaderFactory.CreateOpenXmlReader(stream);

                using (reader)
                {
                    foreach (var worksheet in reader.AsDataSet().Tables.OfType<DataTable>())
                    {
                        var cellCount = worksheet.Columns.Count;

                        // Row 0 is always built with the sheet's full column count, whatever
                        // startingRow is, and is used only to find the column count for data rows.
                        var firstRow = _BuildRow(worksheet, 0, cellCount, fnCreateFromRow);

                        if (!firstRow.Success)
                        {
                            // A failed first row on any sheet ends the whole call with an empty
                            // array, discarding sheets already read.
                            return [];
                        }

                        var requiredCellCount = fnGetColumnCountFromFirstRow(firstRow.Result); 

                        var rowData = new List<T>();

                        // startingRow is 1-based: a value of 2 begins reading at row index 1.
                        var rows = startingRow - 1;
                        var consecutiveEmptyRows = 0;

                        // A failed row counts as empty. With allowedSuccessiveEmptyRows at 2,
                        // reading stops after the third failed row in a row, and any successful
                        // row resets the count.
                        while (consecutiveEmptyRows <= allowedSuccessiveEmptyRows && rows < worksheet.Rows.Count)
                        {
                            var row = _BuildRow(worksheet, rows, requiredCellCount, fnCreateFromRow);
                            if (row.Success)
                            {
                                rowData.Add(row.Result);
                                consecutiveEmptyRows = 0;
                            }
                            else
                            {
                                consecutiveEmptyRows++;
                            }

                            rows++;
                        }

                        worksheetDataList.Add(new WorksheetData<T>(worksheet.TableName, rowData.ToImmutableArray()));
                    }
                }    
            }

            return worksheetDataList.ToImmutableArray();
        }

        private static WrappedResult<T> _BuildRow<T>(DataTable worksheet, int rowIndex, int numberOfColumns, Func<ImmutableArray<object>, WrappedResult<T>> fnCreateFromRow)
        {
            var cellData = Enumerable.Range(0, numberOfColumns).ToImmutableArray(c => worksheet.Rows[rowIndex][c]);
            return fnCreateFromRow.Invoke(cellData);
        }

        /// <summary>
        /// Holds the sheet's TableName and the rows that built successfully, in sheet order.
        /// </summary>
        public class WorksheetData<T>(string worksheetName, ImmutableArray<T> rows)
        {
            public string WorksheetName { get; } = worksheetName;
            public ImmutableArray<T> Rows { get; } = rows;
        }
    }
}
