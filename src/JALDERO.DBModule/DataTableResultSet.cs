/*
 * Exposes a DataTable through IResultSet as a row count plus each row's values as an object array
 * in column order.
 */
using System.Data;

namespace JALDERO.DBModule
{
    /// <summary>
    /// 以DataTable承载的结果集
    /// </summary>
    public class DataTableResultSet : IResultSet
    {
        private readonly DataTable _table;

        public DataTableResultSet(DataTable table)
        {
            _table = table;
        }

        public int Rows
        {
            get { return _table.Rows.Count; }
        }

        public object GetRow(int index)
        {
            // An index outside 0 to Rows-1 throws.
            return _table.Rows[index].ItemArray;
        }
    }
}
