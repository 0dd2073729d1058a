/*
 * Entity for rows of the table QuerySolution, its class name: owner, function, default flag stored
 * as text, and condition text.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 查询方案
    /// </summary>
    public class QuerySolution : BaseEntity
    {
        public Guid id { get; set; }
        public Guid? add_user { get; set; }
        public Guid? FunctionID { get; set; }
        public string IsDefault { get; set; }
        public string Condition { get; set; }
    }
}
