/*
 * Opens a new connection for each call from the provider and connection string named "JALDERO",
 * runs one command, and closes everything before returning. Queries are copied row by row into a
 * DataTable with columns typed from the reader. Parameters are positional and named @p0, @p1 and
 * so on, which is what BaseBussnies.RunProcedure relies on.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace JALDERO.DAL
{
    /// <summary>
    /// 数据库访问：按 Web.config 中 connectionStrings 的提供程序与连接串打开连接
    /// </summary>
    public class DbSql
    {
        public const string ConnectionName = "JALDERO";

        /// <summary>
        /// Read once for each instance; the provider name chooses the DbProviderFactory registered
        /// for it.
        /// </summary>
        private readonly ConnectionStringSettings _settings = ConfigurationManager.ConnectionStrings[ConnectionName];

        #region 连接

        private DbConnection OpenConnection()
        {
            var connection = DbProviderFactories.GetFactory(_settings.ProviderName).CreateConnection();
            connection.ConnectionString = _settings.ConnectionString;
            connection.Open();
            return connection;
        }

        private DbCommand CreateCommand(DbConnection connection, string sql, object[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            if (parameters != null)
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                    var parameter = command.CreateParameter();
                    parameter.ParameterName = "@p" + i;
                    // A C# null is sent as DBNull.Value, which is how ADO.NET parameters carry SQL
                    // NULL.
                    parameter.Value = parameters[i] ?? DBNull.Value;
                    command.Parameters.Add(parameter);
                }
            }
            return command;
        }

        /// <summary>
        /// 表名、列名、存储过程名加方括号(同QUOTENAME)，多段名逐段加
        /// </summary>
        public static string QuoteName(string name)
        {
            // Example: "dbo.t]x" becomes "[dbo].[t]]x]". Each dot starts a new part and a closing
            // bracket is doubled; null gives "[]".
            return "[" + (name ?? "").Replace("]", "]]").Replace(".", "].[") + "]";
        }

        #endregion

        #region 执行

        /// <summary>
        /// 执行SQL，返回影响行数
        /// </summary>
        public int ExecuteSql(string sql)
        {
            using (var connection = OpenConnection())
            using (var command = CreateCommand(connection, sql, null))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 查询，返回第一个结果集
        /// </summary>
        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        /// <summary>
        /// 查询，参数依次绑定为 @p0,@p1...
        /// </summary>
        public DataTable GetDataTable(string sql, object[] parameters)
        {
            // Only the first result set is read, and every row of it is loaded into memory.
            using (var connection = OpenConnection())
            using (var command = CreateCommand(connection, sql, parameters))
            using (var reader = command.ExecuteReader())
            {
                var table = new DataTable();
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    // If the provider reports no field type, the column falls back to object.
                    table.Columns.Add(reader.GetName(i), reader.GetFieldType(i) ?? typeof(object));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
                return table;
            }
        }

        #endregion
    }
}
