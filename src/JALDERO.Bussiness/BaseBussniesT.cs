/*
 * Adds row counts and DataTable results for a typed entity. It reuses the base class's where
 * clause, ordering and paging SQL, so Order, Desc, PageIndex and PageSize apply here too.
 */
using System;
using System.Collections.Generic;
using System.Data;
using JALDERO.DAL;
using JALDERO.DBModule;

namespace JALDERO.Bussiness
{
    /// <summary>
    /// 指定实体类型的业务类：行数、DataTable查询与分页
    /// </summary>
    public class BaseBussnies<T> : BaseBussnies where T : BaseEntity
    {
        public BaseBussnies(T entity)
            : base(entity)
        {
        }

        public IList<TEntity> GetEntityListByCondition<TEntity>(string condition) where TEntity : BaseEntity, new()
        {
            return GetEntitys<TEntity>(condition);
        }

        public int GetRowCount(string condition)
        {
            // The count is the single cell of the first row; an empty condition counts the whole
            // table.
            return Convert.ToInt32(GetDataBySqlComm("select count(*) from " + DbSql.QuoteName(entity.GetTableName()) + GetWhere(condition)).Rows[0][0]);
        }

        public DataTable GetDataTableByCondition(string condition)
        {
            return GetDataBySqlComm(GetSelectSql(condition));
        }

        public DataTable GetDataTableSplitPage(string condition)
        {
            // The paging helper column rownum is already removed from this table.
            return GetSplitPageTable(condition);
        }
    }
}
