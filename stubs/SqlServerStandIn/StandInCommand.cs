// Stand-in for SQL Server: a command. Plain statements run on SQLite after TSql.ToSqlite.
// "CREATE PROCEDURE name @a type, .. AS body" keeps the procedure in the table sys_procedures;
// "EXEC name args" and CommandType.StoredProcedure run the kept body with the arguments bound
// to the procedure's parameters in order; "sp_helptext name" returns the text of a kept
// procedure or of a view, one row a line. A statement with "output inserted.column" runs in a
// transaction of its own, and its rows are handed out once it is committed, as SQL Server does.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInCommand : DbCommand
    {
        static readonly Regex CreateProcedure = new Regex(@"^\s*create\s+proc(?:edure)?\s+(?:dbo\.)?\[?(\w+)\]?(.*?)\bas\b(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Exec = new Regex(@"^\s*exec(?:ute)?\s+(?:\[?dbo\]?\.)?\[?(\w+)\]?(.*)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex HelpText = new Regex(@"^\s*(?:exec\s+)?sp_helptext\s+(?:N?'(.*)'|(\S+))\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Argument = new Regex(@"N?'(?:[^']|'')*'|[^,\s]+");

        readonly SqliteCommand _inner = new SqliteCommand();
        StandInConnection _connection;

        public override string CommandText { get; set; }
        /// <summary>
        /// Kept but never passed to the SQLite command, and 0 by default. SqlCommand defaults to 30
        /// seconds and applies it.
        /// </summary>
        public override int CommandTimeout { get; set; }
        /// <summary>
        /// Defaults to 0 in this stub rather than Text as in SqlCommand. Any value other than
        /// StoredProcedure is run as text.
        /// </summary>
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set { _connection = (StandInConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _inner.Parameters; }
        }

        /// <summary>
        /// Kept but not handed to the SQLite command, whereas SqlCommand runs inside the
        /// transaction it is given.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        /// <summary>
        /// Does nothing in this stub; SqlCommand.Cancel asks the server to stop a running command.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Does nothing in this stub; SqlCommand.Prepare creates a prepared version of the command
        /// on the server.
        /// </summary>
        public override void Prepare()
        {
        }

        public override int ExecuteNonQuery()
        {
            return ToSqlite().ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return ToSqlite().ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var help = HelpText.Match(CommandText);
            if (help.Success)
            {
                return HelpTextTable(help.Groups[1].Success ? help.Groups[1].Value.Replace("''", "'") : help.Groups[2].Value).CreateDataReader();
            }
            if (TSql.Output.IsMatch(CommandText))
            {
                return Returning().CreateDataReader();
            }
            return ToSqlite().ExecuteReader(behavior);
        }

        /// <summary>
        /// The rows of an "output inserted" statement, read before its commit and handed out after it:
        /// SQLite's own commit at the end of the statement may meet a reader and run the statement again.
        /// </summary>
        private DataTable Returning()
        {
            using (var transaction = _connection.Inner.BeginTransaction(IsolationLevel.Serializable))
            {
                var table = new DataTable();
                using (var reader = ToSqlite().ExecuteReader())
                {
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), typeof(object));
                    }
                    while (reader.Read())
                    {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        table.Rows.Add(values);
                    }
                }
                transaction.Commit();
                return table;
            }
        }

        private SqliteCommand Sqlite(string sql)
        {
            return new SqliteCommand(TSql.ToSqlite(sql), _connection.Inner);
        }

        /// <summary>
        /// The SQLite command that does what this T-SQL command says.
        /// </summary>
        private SqliteCommand ToSqlite()
        {
            var text = CommandType == CommandType.StoredProcedure
                ? "exec " + CommandText + " " + string.Join(",", _inner.Parameters.Cast<SqliteParameter>().Select(p => p.ParameterName))
                : CommandText;
            var create = CreateProcedure.Match(text);
            if (create.Success)
            {
                var command = Sqlite("create table if not exists sys_procedures (name text primary key, parameters text, body text, definition text); insert or replace into sys_procedures values (@name, @parameters, @body, @definition)");
                command.Parameters.AddWithValue("@name", create.Groups[1].Value);
                command.Parameters.AddWithValue("@parameters", string.Join(",", Regex.Matches(create.Groups[2].Value, @"@\w+").Cast<Match>().Select(p => p.Value)));
                command.Parameters.AddWithValue("@body", create.Groups[3].Value);
                command.Parameters.AddWithValue("@definition", text.Trim());
                return command;
            }
            var exec = Exec.Match(text);
            if (exec.Success)
            {
                return Procedure(exec.Groups[1].Value, Argument.Matches(exec.Groups[2].Value).Cast<Match>().Select(p => p.Value).ToList());
            }
            _inner.CommandText = TSql.ToSqlite(text);
            _inner.Connection = _connection.Inner;
            return _inner;
        }

        private SqliteCommand Procedure(string name, IList<string> arguments)
        {
            var procedure = Lookup("select parameters, body from sys_procedures where name = @name", name);
            if (procedure == null)
            {
                throw new SqliteException(string.Format("Could not find stored procedure '{0}'.", name));
            }
            var command = Sqlite(procedure[1]);
            var names = procedure[0].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < names.Length && i < arguments.Count; i++)
            {
                var argument = arguments[i];
                command.Parameters.AddWithValue(names[i], argument.StartsWith("@") ? _inner.Parameters[argument].Value : TSql.LiteralValue(argument));
            }
            return command;
        }

        private string[] Lookup(string sql, string name)
        {
            using (var command = new SqliteCommand("select count(*) from main.sqlite_master where name = 'sys_procedures'", _connection.Inner))
            {
                if (Convert.ToInt32(command.ExecuteScalar()) == 0)
                {
                    return null;
                }
                command.CommandText = sql;
                command.Parameters.AddWithValue("@name", name);
                using (var reader = command.ExecuteReader())
                {
                    return reader.Read() ? new[] { reader.GetString(0), reader.GetString(1) } : null;
                }
            }
        }

        private DataTable HelpTextTable(string name)
        {
            var definition = Lookup("select definition, definition from sys_procedures where name = @name", name);
            if (definition == null)
            {
                using (var command = new SqliteCommand("select sql from main.sqlite_master where type = 'view' and name = @name", _connection.Inner))
                {
                    command.Parameters.AddWithValue("@name", name);
                    var sql = command.ExecuteScalar() as string;
                    if (sql == null)
                    {
                        throw new SqliteException(string.Format("The object '{0}' does not exist in database.", name));
                    }
                    definition = new[] { sql };
                }
            }
            var table = new DataTable();
            table.Columns.Add("Text", typeof(string));
            foreach (var line in definition[0].Replace("\r", "").Split('\n'))
            {
                table.Rows.Add(line);
            }
            return table;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
