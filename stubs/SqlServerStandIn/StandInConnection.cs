// Stand-in for SQL Server: a connection to a SQLite file. Connection string keys:
// "Data Source" (the database file) and "Schema Script" (T-SQL, batches split on GO lines,
// run when the file does not exist yet); |DataDirectory| is the application's App_Data.
// Each connection enforces foreign keys and defines the INFORMATION_SCHEMA views that the project reads.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    public class StandInConnection : DbConnection
    {
        static readonly object CreateLock = new object();

        const string ConnectionSetup = @"
pragma foreign_keys = on;
create temp view information_schema_columns as
select m.name as table_name, p.name as column_name,
 lower(case when instr(p.type, '(') > 0 then substr(p.type, 1, instr(p.type, '(') - 1) else p.type end) as data_type,
 case when p.""notnull"" = 1 or p.pk > 0 then 'NO' else 'YES' end as is_nullable,
 case when p.type like '%char(%' then cast(substr(p.type, instr(p.type, '(') + 1) as integer) end as character_maximum_length,
 p.cid + 1 as ordinal_position
from main.sqlite_master m join pragma_table_info(m.name) p where m.type in ('table', 'view');
create temp view information_schema_table_constraints as
select 'PK_' || m.name as constraint_name, m.name as table_name, 'PRIMARY KEY' as constraint_type
from main.sqlite_master m where m.type = 'table' and exists (select 1 from pragma_table_info(m.name) p where p.pk > 0);
create temp view information_schema_key_column_usage as
select 'PK_' || m.name as constraint_name, m.name as table_name, p.name as column_name
from main.sqlite_master m join pragma_table_info(m.name) p where m.type = 'table' and p.pk > 0
union all
select 'FK_' || m.name || '_' || f.id, m.name, f.""from""
from main.sqlite_master m join pragma_foreign_key_list(m.name) f where m.type = 'table';
create temp view information_schema_referential_constraints as
select 'FK_' || m.name || '_' || f.id as constraint_name, 'PK_' || f.""table"" as unique_constraint_name
from main.sqlite_master m join pragma_foreign_key_list(m.name) f where m.type = 'table' and f.seq = 0;";

        string _connectionString = "";
        SqliteConnection _inner;

        static StandInConnection()
        {
            SqliteFunction.RegisterFunction(typeof(GetDateFunction));
            SqliteFunction.RegisterFunction(typeof(NewIdFunction));
            SqliteFunction.RegisterFunction(typeof(StringAggFunction));
        }

        internal SqliteConnection Inner
        {
            get { return _inner; }
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? ""; }
        }

        public override string Database
        {
            // Always "main" in this stub, unlike SqlConnection, which gives the current database
            // named by the connection.
            get { return "main"; }
        }

        public override string DataSource
        {
            get { return Setting("Data Source"); }
        }

        public override string ServerVersion
        {
            // Reports the SQLite library version in this stub, unlike SqlConnection, which reports
            // the SQL Server version.
            get { return "SQLite " + SqliteConnection.SQLiteVersion; }
        }

        public override ConnectionState State
        {
            get { return _inner == null ? ConnectionState.Closed : _inner.State; }
        }

        private string Setting(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            object value;
            if (!builder.TryGetValue(key, out value))
            {
                return "";
            }
            var dataDirectory = AppDomain.CurrentDomain.GetData("DataDirectory") as string ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "App_Data");
            return value.ToString().Replace("|DataDirectory|", dataDirectory + Path.DirectorySeparatorChar);
        }

        public override void Open()
        {
            var path = DataSource;
            if (File.Exists(path))
            {
                OpenInner(path);
                return;
            }
            lock (CreateLock)
            {
                var create = !File.Exists(path);
                OpenInner(path);
                if (create)
                {
                    try
                    {
                        RunScript(File.ReadAllText(Setting("Schema Script")));
                    }
                    catch
                    {
                        Close();
                        File.Delete(path);
                        throw;
                    }
                }
            }
        }

        private void OpenInner(string path)
        {
            _inner = new SqliteConnection("Data Source=" + path + ";BinaryGUID=False");
            _inner.Open();
            using (var command = new SqliteCommand(ConnectionSetup, _inner))
            {
                command.ExecuteNonQuery();
            }
        }

        private void RunScript(string script)
        {
            foreach (var batch in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                if (batch.Trim() == "")
                {
                    continue;
                }
                using (var command = new StandInCommand { Connection = this, CommandText = batch })
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public override void Close()
        {
            if (_inner != null)
            {
                _inner.Dispose();
                _inner = null;
            }
        }

        public override void ChangeDatabase(string databaseName)
        {
            // Always throws in this stub, unlike SqlConnection, which switches to the named
            // database.
            throw new NotSupportedException();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            // The isolation level is ignored in this stub, unlike SqlConnection, which applies it.
            // On a closed connection this throws NullReferenceException rather than
            // SqlConnection's InvalidOperationException.
            return _inner.BeginTransaction();
        }

        protected override DbCommand CreateDbCommand()
        {
            return new StandInCommand { Connection = this };
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
            base.Dispose(disposing);
        }
    }
}
