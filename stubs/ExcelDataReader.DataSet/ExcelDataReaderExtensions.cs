// Stand-in for the ExcelDataReader.DataSet package (not served here). Only what the program calls:
// AsDataSet() reads every worksheet of an ExcelDataReader reader into a DataTable of the same
// name, one DataRow per sheet row and one column per field, values as the reader gives them.
using System.Data;

namespace ExcelDataReader
{
    public static class ExcelDataReaderExtensions
    {
        public static DataSet AsDataSet(this IExcelDataReader reader)
        {
            var dataSet = new DataSet();
            do
            {
                var table = new DataTable(reader.Name);
                while (reader.Read())
                {
                    while (table.Columns.Count < reader.FieldCount)
                    {
                        table.Columns.Add("Column" + table.Columns.Count, typeof(object));
                    }

                    var row = table.NewRow();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        row[i] = reader.GetValue(i) ?? System.DBNull.Value;
                    }

                    table.Rows.Add(row);
                }

                dataSet.Tables.Add(table);
            } while (reader.NextResult());

            return dataSet;
        }
    }
}
