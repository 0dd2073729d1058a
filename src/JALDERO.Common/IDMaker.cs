/*
 * Issues sequence numbers kept in t_sys_sequence, one counter for each name, prefix and date text.
 */
using System;
using JALDERO.DAL;

namespace JALDERO.Common
{
    /// <summary>
    /// 流水号，保存在t_sys_sequence中
    /// </summary>
    public static class IDMaker
    {
        /// <summary>
        /// 下一个流水号：前缀+日期(按dateFormat)+序号(补零到length位)，每个名称、前缀和日期各自计数
        /// </summary>
        public static string GetSequenceStr(string name, string prefix, string dateFormat, string length)
        {
            var date = dateFormat == "" ? "" : DateTime.Now.ToString(dateFormat);
            var key = (name + prefix + date).Replace("'", "''");
            var db = new DbSql();
            // Creates the counter at 0 when it is missing; the updlock and holdlock hints keep the
            // looked-up range locked while the insert runs.
            db.ExecuteSql(string.Format("insert into t_sys_sequence (name, current_value) select '{0}', 0 where not exists (select 1 from t_sys_sequence with (updlock, holdlock) where name = '{0}')", key));
            // Increments the counter and returns the new value, so the first call for a key gives
            // 1.
            var value = db.GetDataTable(string.Format("update t_sys_sequence set current_value = current_value + 1 output inserted.current_value where name = '{0}'", key)).Rows[0][0];
            int digits;
            // A length that cannot be parsed gives 0, so there is no padding. Example: prefix
            // "PO", length "4" and a third call give "PO" + date + "0003".
            int.TryParse(length, out digits);
            return prefix + date + value.ToString().PadLeft(digits, '0');
        }
    }
}
