/*
 * Entity for per-table page settings: custom edit and list scripts, query HTML, and the edit page
 * with its size. Width and height are ints, so empty input stores 0.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 实体设置
    /// </summary>
    public class t_set_entity : BaseEntity
    {
        public Guid id { get; set; }
        public string table_name { get; set; }
        public string edit_self_script { get; set; }
        public string list_self_script { get; set; }
        public string query_html { get; set; }
        public string edit_page { get; set; }
        public int edit_page_width { get; set; }
        public int edit_page_height { get; set; }
    }
}
