/*
 * Entity for user rows, mapped to table DatUser by overriding GetTableName; expire_date may be
 * null.
 */
using System;

namespace JALDERO.DBModule.Sys
{
    /// <summary>
    /// 用户(表DatUser)
    /// </summary>
    public class SysUser : BaseEntity
    {
        public Guid id { get; set; }
        public string username { get; set; }
        public string password { get; set; }
        public DateTime? expire_date { get; set; }

        public override string GetTableName()
        {
            return "DatUser";
        }
    }
}
