/*
 * Builds SQL text for one entity's table from that entity's table name and key field, runs it
 * through DbSql, and maps the returned rows back onto entity objects by column name. Queries add
 * an optional raw where condition and ordering from Order and Desc. Paging wraps the select in a
 * row_number window set by PageIndex and PageSize. Saving first reads the table's live column list
 * with an empty select. It then writes the property values as SQL literals through SqlValue,
 * choosing update or insert by whether the key already exists. The entity set in a constructor is
 * shared by almost every instance method.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web.UI;
using JALDERO.Common;
using JALDERO.DAL;
using JALDERO.DBModule;

namespace JALDERO.Bussiness
{
    /// <summary>
    /// 业务基类：当前实体的查询、分页与保存
    /// </summary>
    public class BaseBussnies
    {
        #region 属性

        /// <summary>
        /// Each business object has its own DbSql, and each DbSql call opens and closes a separate
        /// connection, so separate calls here share no connection or transaction.
        /// </summary>
        protected DbSql Db = new DbSql();

        /// <summary>
        /// Supplies the table name and key field to nearly every instance method, so it must be set
        /// before querying or saving.
        /// </summary>
        public BaseEntity entity { get; set; }

        /// <summary>
        /// 页码，从1开始；0为不分页
        /// </summary>
        public int PageIndex { get; set; }

        /// <summary>
        /// Rows per page, 25 unless changed; only the paging SQL reads it.
        /// </summary>
        public int PageSize { get; set; }

        /// <summary>
        /// Columns such as "name, age"; GetOrderBy trims each part and bracket-quotes it.
        /// </summary>
        public string Order { get; set; }

        /// <summary>
        /// "Yes"为降序
        /// </summary>
        public string Desc { get; set; }

        #endregion

        #region 构造

        public BaseBussnies()
        {
            PageSize = 25;
        }

        public BaseBussnies(BaseEntity entity)
            : this()
        {
            this.entity = entity;
        }

        public BaseBussnies(string tableName)
            : this(new DataTableBaseEntity { TableName = tableName })
        {
        }

        /// <summary>
        /// If Reflection can build entityName as a BaseEntity, that class is used; otherwise the
        /// name is taken as a table name and wrapped in a DataTableBaseEntity.
        /// </summary>
        public static BaseBussnies CreateInstance(string entityName)
        {
            var instance = Reflection.CreateEntitysInstance(entityName) as BaseEntity;
            return instance == null ? new BaseBussnies(entityName) : new BaseBussnies(instance);
        }

        #endregion

        #region 查询

        /// <summary>
        /// Null or empty gives no clause; any other text goes in as raw SQL, so callers must quote
        /// the values in it themselves.
        /// </summary>
        protected string GetWhere(string condition)
        {
            return string.IsNullOrEmpty(condition) ? "" : " where " + condition;
        }

        private string GetOrderBy(string defaultOrder)
        {
            // Example: Order "name, age" with Desc "Yes" gives "[name],[age] desc". The single
            // desc comes after the list, so in SQL it applies only to the last column.
            var order = string.IsNullOrEmpty(Order) ? defaultOrder : string.Join(",", Order.Split(',').Select(p => DbSql.QuoteName(p.Trim())));
            return order + (Desc == "Yes" ? " desc" : "");
        }

        protected string GetSelectSql(string condition)
        {
            // With no Order there is no order by, and row order is left to the database.
            // GetOrderBy gets "" because this branch runs only when Order is set.
            return "select * from " + DbSql.QuoteName(entity.GetTableName()) + GetWhere(condition) + (string.IsNullOrEmpty(Order) ? "" : " order by " + GetOrderBy(""));
        }

        /// <summary>
        /// 第PageIndex页(每页PageSize行)的SQL
        /// </summary>
        protected string GetSplitPageSql(string condition)
        {
            var key = entity.GetTableKeyField();
            // Example: PageIndex 3 and PageSize 25 give rows 51 to 75. PageIndex 0 gives 1 to
            // int.MaxValue, which is every row.
            var start = PageIndex == 0 ? 1 : (PageIndex - 1) * PageSize + 1;
            // row_number needs an order. Order is used first, then the key field, then (select 0)
            // for a table without a key.
            return string.Format("select * from (select row_number() over (order by {0}) as rownum, * from {1}{2}) t where rownum between {3} and {4} order by rownum", GetOrderBy(key == "" ? "(select 0)" : key), DbSql.QuoteName(entity.GetTableName()), GetWhere(condition), start, PageIndex == 0 ? int.MaxValue : start + PageSize - 1);
        }

        protected DataTable GetSplitPageTable(string condition)
        {
            var dt = GetDataBySqlComm(GetSplitPageSql(condition));
            // The helper column is dropped so the table holds only the table's own columns before
            // it is mapped or returned.
            dt.Columns.Remove("rownum");
            return dt;
        }

        private static IList<BaseEntity> ToEntitys(DataTable dt, Type type)
        {
            // Returns null rather than an empty list, and every caller here checks for null before
            // indexing.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            var list = new List<BaseEntity>();
            foreach (DataRow row in dt.Rows)
            {
                // type needs a public parameterless constructor; each column is copied to the
                // property of the same name.
                var item = (BaseEntity)Activator.CreateInstance(type);
                foreach (DataColumn column in dt.Columns)
                {
                    Globals.SetPropertyValue(item, column.ColumnName, row[column]);
                }
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// 按条件取实体，没有数据时为null
        /// </summary>
        public IList<T> GetEntitys<T>(string condition) where T : BaseEntity, new()
        {
            // Reads from T's own table rather than from entity's, with no ordering.
            var list = ToEntitys(GetDataBySqlComm("select * from " + new T().GetTableName() + GetWhere(condition)), typeof(T));
            return list == null ? null : list.Cast<T>().ToList();
        }

        public T GetEntityByCondition<T>(string condition) where T : BaseEntity, new()
        {
            var list = GetEntitys<T>(condition);
            // Takes the first row. Without an order by, which row comes first is up to the
            // database.
            return list == null ? null : list[0];
        }

        public BaseEntity GetEntityByCondition(string condition)
        {
            var list = GetEntitysByCondition(condition);
            return list == null ? null : list[0];
        }

        public BaseEntity GetEntityById(string id)
        {
            // Example: id O'Brien becomes key='O''Brien', so a quote in the id cannot end the
            // literal.
            return GetEntityByCondition(string.Format("{0}='{1}'", entity.GetTableKeyField(), id.Replace("'", "''")));
        }

        public IList<BaseEntity> GetEntitysByCondition(string condition)
        {
            return ToEntitys(GetDataBySqlComm(GetSelectSql(condition)), entity.GetType());
        }

        public IList<BaseEntity> GetEntitysSplitPage(string condition)
        {
            return ToEntitys(GetSplitPageTable(condition), entity.GetType());
        }

        public DataTable GetDataBySqlComm(string sql)
        {
            return Db.GetDataTable(sql);
        }

        /// <summary>
        /// 查询，参数依次绑定为 @p0,@p1...
        /// </summary>
        public DataTable GetDataBySqlComm(string sql, object[] parameters)
        {
            return Db.GetDataTable(sql, parameters);
        }

        #endregion

        #region 执行

        public int RunSqlCommand(string sql)
        {
            return Db.ExecuteSql(sql);
        }

        /// <summary>
        /// 执行SQL，出错时返回-1，msg为错误信息
        /// </summary>
        public int RunSqlCommand(string sql, out string msg)
        {
            msg = "";
            try
            {
                return Db.ExecuteSql(sql);
            }
            catch (Exception ex)
            {
                msg = ex.Message;
                return -1;
            }
        }

        /// <summary>
        /// 执行存储过程，参数依次传入
        /// </summary>
        public IResultSet RunProcedure(string name, object[] parameters)
        {
            // Example: two parameters give "exec [name] @p0,@p1", and DbSql binds parameters[0] to
            // @p0 and so on.
            var names = Enumerable.Range(0, parameters.Length).Select(i => "@p" + i);
            return new DataTableResultSet(Db.GetDataTable(string.Format("exec {0} {1}", DbSql.QuoteName(name), string.Join(",", names)), parameters));
        }

        public void delete(string condition)
        {
            try
            {
                Db.ExecuteSql("delete from " + entity.GetTableName() + GetWhere(condition));
            }
            catch (Exception ex)
            {
                // Any database error is rethrown wrapped, with no user attached.
                throw new ErrorException(ex, null);
            }
        }

        #endregion

        #region 保存

        public bool Insert()
        {
            // True only when at least one row was affected, so an update whose key matches nothing
            // returns false.
            return RunSqlCommand(GetInsertSql(entity)) > 0;
        }

        public bool Insert(out string msg)
        {
            // A failure gives -1 with the message in msg, so this returns false instead of
            // throwing.
            return RunSqlCommand(GetInsertSql(entity), out msg) > 0;
        }

        public bool Update()
        {
            return RunSqlCommand(GetUpdateSql(entity)) > 0;
        }

        public bool Update(out string msg)
        {
            return RunSqlCommand(GetUpdateSql(entity), out msg) > 0;
        }

        /// <summary>
        /// 保存实体的SQL(主键已存在为update，否则为insert)，独占一行，可拼接成一批执行
        /// </summary>
        public string GetSqlCommand(BaseEntity entity)
        {
            var key = entity.GetTableKeyField();
            var value = Globals.GetPropertyValue(entity, key);
            // Rows are counted only when there is a key field and its value is not empty, so a
            // blank key always gives an insert.
            var exists = key != "" && Convert.ToString(value) != "" && Convert.ToInt32(GetDataBySqlComm(string.Format("select count(*) from {0} where {1}={2}", entity.GetTableName(), key, SqlValue(value))).Rows[0][0]) > 0;
            // The CRLF on each side keeps each statement on its own line when several results are
            // joined into one batch.
            return "\r\n" + (exists ? GetUpdateSql(entity) : GetInsertSql(entity)) + "\r\n";
        }

        private DataColumnCollection GetColumns(BaseEntity entity)
        {
            // where 1=0 returns no rows but the full column list, so the SQL follows the live
            // table rather than the entity's properties.
            return GetDataBySqlComm(string.Format("select * from {0} where 1=0", entity.GetTableName())).Columns;
        }

        private static bool HasField(BaseEntity entity, string name)
        {
            var dt = entity as DataTableBaseEntity;
            // A table entity has a field when its DataRow's table has that column. Any other
            // entity has it when its class has a public property of that name.
            return dt == null ? entity.GetType().GetProperty(name) != null : dt.DRow.Table.Columns.Contains(name);
        }

        /// <summary>
        /// insert语句，Guid主键为空时先生成
        /// </summary>
        private string GetInsertSql(BaseEntity entity)
        {
            var columns = GetColumns(entity);
            var key = entity.GetTableKeyField();
            // The key is a Guid column whose value is empty. Convert.ToString gives "" for null,
            // and Guid.Empty trims to "". In both cases a new Guid is written back to the entity
            // before the values are read, so the caller sees the generated key.
            if (key != "" && columns[key].DataType == typeof(Guid) && Convert.ToString(Globals.GetPropertyValue(entity, key)).Trim('0', '-') == "")
            {
                Globals.SetPropertyValue(entity, key, Guid.NewGuid());
            }
            var names = new List<string>();
            var values = new List<string>();
            foreach (DataColumn column in columns)
            {
                var value = HasField(entity, column.ColumnName) ? Globals.GetPropertyValue(entity, column.ColumnName) : null;
                // A null value leaves the column out, so the table default applies. A column with
                // no matching field is left out as well.
                if (value != null)
                {
                    names.Add(column.ColumnName);
                    values.Add(SqlValue(value));
                }
            }
            return string.Format("insert into {0} ({1}) values ({2})", entity.GetTableName(), string.Join(",", names), string.Join(",", values));
        }

        /// <summary>
        /// update语句；表实体只更新FieldValue中给出的列
        /// </summary>
        private string GetUpdateSql(BaseEntity entity)
        {
            var key = entity.GetTableKeyField();
            // FieldValue limits the update only when it is a Dictionary<string, object>; otherwise
            // every matching column except the key is set.
            var fields = (entity is DataTableBaseEntity ? (entity as DataTableBaseEntity).FieldValue as Dictionary<string, object> : null);
            var sets = new List<string>();
            foreach (DataColumn column in GetColumns(entity))
            {
                var name = column.ColumnName;
                // The key is never in the set list; it is used only in the where clause.
                if (name != key && HasField(entity, name) && (fields == null || fields.ContainsKey(name)))
                {
                    sets.Add(name + "=" + SqlValue(Globals.GetPropertyValue(entity, name)));
                }
            }
            return string.Format("update {0} set {1} where {2}={3}", entity.GetTableName(), string.Join(",", sets), key, SqlValue(Globals.GetPropertyValue(entity, key)));
        }

        /// <summary>
        /// SQL常量
        /// </summary>
        private static string SqlValue(object value)
        {
            if (value == null || value == DBNull.Value)
            {
                return "null";
            }
            if (value is DateTime)
            {
                return "'" + ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss.fff") + "'";
            }
            if (value is bool)
            {
                // bool becomes the bit literal 1 or 0.
                return (bool)value ? "1" : "0";
            }
            if (value is Guid)
            {
                return "'" + value + "'";
            }
            if (value is string)
            {
                // The N prefix makes the literal Unicode, and quotes are doubled: O'Brien becomes
                // N'O''Brien'.
                return "N'" + ((string)value).Replace("'", "''") + "'";
            }
            // InvariantCulture keeps a decimal point, so 1.5 stays "1.5" even under a culture that
            // writes "1,5".
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #endregion

        #region 数据校验

        public string CheckData()
        {
            return CheckData(entity, null);
        }

        /// <summary>
        /// 实体数据检查，通过时返回""
        /// </summary>
        public virtual string CheckData(BaseEntity entity, Page page)
        {
            var msg = entity.CheckData();
            // The entity's own check runs first, and GetDataCheckMessage is asked only when that
            // returns "". page is not read here but is passed on to overrides.
            return msg != "" ? msg : entity.GetDataCheckMessage();
        }

        public virtual string EditCheckData()
        {
            return "";
        }

        public virtual string DeleteCheckData()
        {
            return "";
        }

        #endregion
    }
}
