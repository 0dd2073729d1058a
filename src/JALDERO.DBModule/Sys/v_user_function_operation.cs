/*
 * Entity read from a view of a user's operations on a function. A view has no primary-key
 * constraint, so GetKey finds no key for it.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 用户功能操作(视图)
    /// </summary>
    public class v_user_function_operation : BaseEntity
    {
        public Guid? function_id { get; set; }
        public Guid? user_id { get; set; }
        public string names { get; set; }
        public string captions { get; set; }
        public string actions { get; set; }
        public string BarItems { get; set; }
        public string iconcss { get; set; }
        public string places { get; set; }
    }
}
