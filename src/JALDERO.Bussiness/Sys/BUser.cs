/*
 * Looks up users by name, writes login-log rows, and builds a user's data-right filter. Each
 * method formats SQL text and runs it through the base business class's query and command methods.
 * Every value placed inside a quoted literal first passes through SqlText.
 */
using System;
using System.Data;
using System.Linq;
using JALDERO.DBModule.Sys;

namespace JALDERO.Bussiness.Sys
{
    /// <summary>
    /// 用户：登录、登录日志与数据权限
    /// </summary>
    public class BUser : BaseBussnies
    {
        public BUser()
            : base(new SysUser())
        {
        }

        private static string SqlText(string value)
        {
            // Null becomes "" and each ' is doubled, so it's is written as it''s inside the quoted
            // literal.
            return (value ?? "").Replace("'", "''");
        }

        public SysUser GetDatUserByName(string username)
        {
            return GetEntityByCondition<SysUser>(string.Format("username='{0}'", SqlText(username)));
        }

        public void WriteLoginLog(string username, string ip, string message)
        {
            RunSqlCommand(string.Format("insert into t_sys_login_log (id, username, ip, message, add_time) values ('{0}', N'{1}', '{2}', N'{3}', getdate())", Guid.NewGuid(), SqlText(username), SqlText(ip), SqlText(message)));
        }

        /// <summary>
        /// 用户在该功能、实体上的数据权限条件，没有时为""
        /// </summary>
        public string GetUserFunctionDataRightCondition(Guid? userId, Guid? functionId, string entity)
        {
            // With no user the empty condition is returned at once, without a query.
            if (userId == null)
            {
                return "";
            }
            // Rows whose function_id is null apply to every function.
            var dt = GetDataBySqlComm(string.Format("select condition from t_sys_data_right where user_id='{0}' and entity='{1}' and (function_id is null or function_id='{2}')", userId, SqlText(entity), functionId));
            // Each condition is wrapped in parentheses and joined with and. For example, rows a=1
            // and b=2 or c=3 give (a=1) and (b=2 or c=3). No rows give "".
            return string.Join(" and ", dt.Rows.Cast<DataRow>().Select(p => "(" + p[0] + ")"));
        }
    }
}
