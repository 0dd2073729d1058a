/*
 * Entity for function rows: a Guid function_id and a name.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 功能
    /// </summary>
    public class t_sys_function : BaseEntity
    {
        public Guid function_id { get; set; }
        public string name { get; set; }
    }
}
