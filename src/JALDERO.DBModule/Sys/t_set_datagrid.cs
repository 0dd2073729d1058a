/*
 * Entity for t_set_datagrid rows, one per grid column of an entity. Each row gives caption, width,
 * order, editor, data type, data source, and yes/no flags stored as text rather than booleans.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 列表列设置
    /// </summary>
    public class t_set_datagrid : BaseEntity
    {
        public Guid id { get; set; }
        public Guid? function_id { get; set; }
        public string entity { get; set; }
        public string name { get; set; }
        public string caption { get; set; }
        /// <summary>
        /// Width and sort are non-nullable ints, so an empty or null value sets through
        /// Globals.SetPropertyValue stores 0.
        /// </summary>
        public int width { get; set; }
        public int sort { get; set; }
        public string header { get; set; }
        public string column_type { get; set; }
        public string editor { get; set; }
        public string data_type { get; set; }
        public string data_formatter { get; set; }
        public string data_source_type { get; set; }
        public string data_source { get; set; }
        public string is_visiable { get; set; }
        public string is_allow_edit { get; set; }
        public string is_define_query { get; set; }
        public string is_between { get; set; }
        public string is_query { get; set; }
        public string is_output { get; set; }
        public Guid? add_user { get; set; }
        public DateTime? add_time { get; set; }

        /// <summary>
        /// 生成列表列时已输出(不是列)
        /// </summary>
        public bool is_created { get; set; }
    }
}
