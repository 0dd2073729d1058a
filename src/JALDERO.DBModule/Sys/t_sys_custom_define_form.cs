/*
 * Entity for a custom form: code, master table, detail entries held as JSON text, and web form
 * content.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 自定义表单
    /// </summary>
    public class t_sys_custom_define_form : BaseEntity
    {
        public Guid id { get; set; }
        public string code { get; set; }
        public string master_table { get; set; }
        public string detail_json { get; set; }
        public string web_form_content { get; set; }
    }
}
