/*
 * Imports Excel data into tables. GetExeclTable reads the first sheet into a DataTable whose
 * column names come from the first row. Import inserts each row into the named table, matching
 * DataTable columns to table columns by name, with one insert per row.
 */
using System.Data;
using System.IO;
using ExcelDataReader;
using JALDERO.Bussiness;
using JALDERO.DBModule;

namespace JALDERO.DataImport
{
    /// <summary>
    /// Excel导入
    /// </summary>
    public class DataImportBase
    {
        /// <summary>
        /// 第一个工作表，首行为列名
        /// </summary>
        public DataTable GetExeclTable(string path)
        {
            var dt = new DataTable();
            using (var stream = File.OpenRead(path))
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                // An empty sheet gives a table with no columns and no rows.
                if (!reader.Read())
                {
                    return dt;
                }
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    // Header cells become column names. A blank header gets a default name such as
                    // Column1, and two equal headers make Columns.Add throw
                    // DuplicateNameException.
                    dt.Columns.Add(System.Convert.ToString(reader.GetValue(i)), typeof(object));
                }
                while (reader.Read())
                {
                    var row = dt.NewRow();
                    // Only as many cells as there are header columns are read from each row.
                    for (var i = 0; i < dt.Columns.Count; i++)
                    {
                        row[i] = reader.GetValue(i);
                    }
                    dt.Rows.Add(row);
                }
            }
            return dt;
        }

        /// <summary>
        /// 把每行插入entity表(按列名对应)
        /// </summary>
        public void Import(DataTable data, string entity)
        {
            foreach (DataRow row in data.Rows)
            {
                var item = new DataTableBaseEntity { TableName = entity };
                item.CreateDT();
                foreach (DataColumn column in data.Columns)
                {
                    item.SetValue(column.ColumnName, row[column]);
                }
                new BaseBussnies(item).Insert();
            }
        }
    }
}
