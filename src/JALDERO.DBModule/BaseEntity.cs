/*
 * Base for entity classes that map to a table. It reads the table's primary key, foreign keys and
 * column rules from INFORMATION_SCHEMA through DbSql, and reads or writes values by column name
 * through Globals. The key column name is cached in TableKeyField after the first lookup.
 * CheckData and GetDataCheckMessage test current values against column nullability and length and
 * return the first failure message, or "" when all pass.
 */
using System.Collections.Generic;
using System.Data;
using JALDERO.Common;
using JALDERO.DAL;

namespace JALDERO.DBModule
{
    /// <summary>
    /// 实体基类：一个实体类对应一张表或视图，属性名即列名
    /// </summary>
    public abstract class BaseEntity
    {
        #region 属性

        string _tableKeyField;

        public string TableKeyField { get { return _tableKeyField; } set { _tableKeyField = value; } }

        #endregion

        #region 表结构

        /// <summary>
        /// 表名，默认为类名
        /// </summary>
        public virtual string GetTableName()
        {
            return GetType().Name;
        }

        public string GetTableKeyField()
        {
            // An empty cache is queried again, so a table with no key runs the schema query on
            // every call.
            if (string.IsNullOrEmpty(TableKeyField))
            {
                var key = GetKey();
                // Only the first row returned is kept, so with a composite key the other key
                // columns are ignored.
                TableKeyField = key == null ? "" : key[0];
            }
            return TableKeyField;
        }

        /// <summary>
        /// 主键：{列名, 数据类型}，没有主键时为null
        /// </summary>
        public string[] GetKey()
        {
            // Each primary-key column is joined to its data_type from the columns view.
            var dt = new DbSql().GetDataTable(string.Format("select k.column_name, c.data_type from information_schema.table_constraints t join information_schema.key_column_usage k on k.constraint_name = t.constraint_name and k.table_name = t.table_name join information_schema.columns c on c.table_name = k.table_name and c.column_name = k.column_name where t.constraint_type = 'PRIMARY KEY' and t.table_name = '{0}'", SqlText(GetTableName())));
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            return new string[] { dt.Rows[0][0].ToString(), dt.Rows[0][1].ToString() };
        }

        /// <summary>
        /// 本表的外键
        /// </summary>
        public IList<SysTableFKey> GetFKey()
        {
            // Maps each foreign-key column to the table that owns the referenced unique
            // constraint.
            var dt = new DbSql().GetDataTable(string.Format("select k.column_name, p.table_name from information_schema.referential_constraints r join information_schema.key_column_usage k on k.constraint_name = r.constraint_name join information_schema.table_constraints p on p.constraint_name = r.unique_constraint_name where k.table_name = '{0}'", SqlText(GetTableName())));
            if (dt.Rows.Count == 0)
            {
                // No foreign keys gives null rather than an empty list.
                return null;
            }
            var list = new List<SysTableFKey>();
            foreach (DataRow row in dt.Rows)
            {
                list.Add(new SysTableFKey { FieldName = row[0].ToString(), FKTableName = row[1].ToString() });
            }
            return list;
        }

        private DataTable GetColumns()
        {
            // This query runs again on every check. Column 1 is YES or NO, and column 2 is the
            // character length, null for non-text columns.
            return new DbSql().GetDataTable(string.Format("select column_name, is_nullable, character_maximum_length from information_schema.columns where table_name = '{0}'", SqlText(GetTableName())));
        }

        private static string SqlText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        #endregion

        #region 值

        public string GetTableIdValue()
        {
            // The key value as text; a missing or null value gives "".
            return System.Convert.ToString(Globals.GetPropertyValue(this, GetTableKeyField()));
        }

        /// <summary>
        /// The value is written to the entity argument, not to this instance.
        /// </summary>
        public void SetFieldValue(BaseEntity entity, string field, object value)
        {
            Globals.SetPropertyValue(entity, field, value);
        }

        #endregion

        #region 数据校验

        /// <summary>
        /// 必填列检查，通过时返回""
        /// </summary>
        public virtual string CheckData()
        {
            var key = GetTableKeyField();
            foreach (DataRow column in GetColumns().Rows)
            {
                var name = column[0].ToString();
                // The key column is exempt. A required column fails when its value converts to "",
                // meaning null or an empty string; 0 and false pass.
                if (column[1].ToString() == "NO" && name != key && System.Convert.ToString(Globals.GetPropertyValue(this, name)) == "")
                {
                    return string.Format("{0}不能为空!", name);
                }
            }
            return "";
        }

        /// <summary>
        /// 长度检查，通过时返回""
        /// </summary>
        public virtual string GetDataCheckMessage()
        {
            foreach (DataRow column in GetColumns().Rows)
            {
                var name = column[0].ToString();
                // For example, nvarchar(50) gives 50, and a 51-character value fails. A null
                // length, or -1 for max types, skips the check.
                var length = column[2] == System.DBNull.Value ? 0 : System.Convert.ToInt32(column[2]);
                if (length > 0 && System.Convert.ToString(Globals.GetPropertyValue(this, name)).Length > length)
                {
                    return string.Format("{0}长度不能超过{1}!", name, length);
                }
            }
            return "";
        }

        #endregion
    }
}
