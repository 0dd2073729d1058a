/*
 * Entity pairing an entity name and code with a list's select SQL text.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 列表SQL
    /// </summary>
    public class t_sys_datagrid_sql : BaseEntity
    {
        public Guid id { get; set; }
        public string entity { get; set; }
        public string code { get; set; }
        public string select_sql { get; set; }
    }
}
