/*
 * Records data changes as rows of t_sys_data_log, each holding user, table, key value, action,
 * content and time. The entity overload stores the record itself as content. The SQL overload
 * stores the statement text with no key. Both end in the private overload, which inserts through a
 * base business object over a row-backed entity.
 */
using System;
using JALDERO.Common;
using JALDERO.DBModule;

namespace JALDERO.Bussiness.Sys
{
    /// <summary>
    /// 数据日志，写入t_sys_data_log
    /// </summary>
    public class BWriteDataLog
    {
        public static readonly BWriteDataLog Instance = new BWriteDataLog();

        public void SaveLog(Guid? userId, BaseEntity entity, string action)
        {
            // Row-backed entities are serialized from their DataRow, other entities from their
            // declared public properties via ToJSON.
            SaveLog(userId, entity.GetTableName(), entity.GetTableIdValue(), entity is DataTableBaseEntity ? Globals.DataRowToJSON((entity as DataTableBaseEntity).DRow) : entity.ToJSON(), action);
        }

        public void SaveLog(Guid? userId, string table, string sql, string action)
        {
            SaveLog(userId, table, null, sql, action);
        }

        private void SaveLog(Guid? userId, string table, string keyValue, string content, string action)
        {
            var log = new DataTableBaseEntity { TableName = "t_sys_data_log" };
            log.CreateDT();
            log.SetValue("user_id", userId);
            log.SetValue("table_name", table);
            log.SetValue("key_value", keyValue);
            log.SetValue("action", action);
            log.SetValue("content", content);
            // The time comes from the application machine's clock, not from the database.
            log.SetValue("add_time", DateTime.Now);
            new BaseBussnies(log).Insert();
        }
    }
}
