/*
 * Entity for any table, with its values held in one DataRow whose table gives the column list.
 * CreateDT loads either an empty row with the table's columns or the row for a key. SetValue and
 * the indexer setter convert values to each column's type. The database connection is created
 * lazily on first use.
 */
using System.Collections.Generic;
using System.Data;
using JALDERO.Common;
using JALDERO.DAL;

namespace JALDERO.DBModule
{
    /// <summary>
    /// 任意表的实体，数据放在一个DataRow中
    /// </summary>
    public class DataTableBaseEntity : BaseEntity
    {
        #region 属性

        string _tableName;
        string _keyFieldDataType = "";
        string _entityJson;
        object _fieldValue;
        DataRow _dRow;
        DbSql _db;

        public string TableName { get { return _tableName; } set { _tableName = value; } }
        public string KeyFieldDataType { get { return _keyFieldDataType; } set { _keyFieldDataType = value; } }
        public string EntityJson { get { return _entityJson; } set { _entityJson = value; } }
        public object FieldValue { get { return _fieldValue; } set { _fieldValue = value; } }
        public DataRow DRow { get { return _dRow; } set { _dRow = value; } }

        public object this[string field]
        {
            // Reads DRow directly, so a missing column or unloaded row throws. The setter goes
            // through SetValue, which ignores both.
            get { return DRow[field]; }
            set { SetValue(field, value); }
        }

        #endregion

        #region 方法

        public override string GetTableName()
        {
            return TableName;
        }

        /// <summary>
        /// 设置数据库连接
        /// </summary>
        public void SetConn()
        {
            _db = new DbSql();
        }

        private DbSql Db
        {
            get
            {
                // Creates a DbSql on first use, so SetConn need not be called first.
                if (_db == null)
                {
                    SetConn();
                }
                return _db;
            }
        }

        /// <summary>
        /// 创建一个含本表各列的空行
        /// </summary>
        public void CreateDT()
        {
            var dt = Db.GetDataTable(string.Format("select * from {0} where 1=0", DbSql.QuoteName(TableName)));
            DRow = dt.NewRow();
            // The new row is added to its table, so it has RowState Added and DRow.Table carries
            // the column list that SetValue and HasField check.
            dt.Rows.Add(DRow);
        }

        /// <summary>
        /// 取主键为id的行
        /// </summary>
        public void CreateDT(string id)
        {
            var dt = Db.GetDataTable(string.Format("select * from {0} where {1}='{2}'", TableName, GetTableKeyField(), id.Replace("'", "''")));
            if (dt.Rows.Count == 0)
            {
                // When no row has that key, it falls back to an empty row, so DRow is set either
                // way.
                CreateDT();
                return;
            }
            DRow = dt.Rows[0];
        }

        public void SetValue(string field, object value)
        {
            if (DRow != null && DRow.Table.Columns.Contains(field))
            {
                // The value is converted to the column's DataType; a null result is stored as
                // DBNull.
                DRow[field] = Globals.ConvertValue(value, DRow.Table.Columns[field].DataType) ?? System.DBNull.Value;
            }
        }

        public void SetValue(Dictionary<string, object> values)
        {
            foreach (var item in values)
            {
                SetValue(item.Key, item.Value);
            }
        }

        public void Delete(string key)
        {
            // Quotes in the key are doubled before it goes into the literal.
            Db.ExecuteSql(string.Format("delete from {0} where {1}='{2}'", TableName, GetTableKeyField(), key.Replace("'", "''")));
        }

        #endregion
    }
}
