// Stand-in for SQL Server: the DbProviderFactory registered in Web.config under
// <system.data><DbProviderFactories>. It hands every statement to SQLite (Mono.Data.Sqlite)
// after turning the T-SQL that the project sends into SQLite's.
using System.Data.Common;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new Mono.Data.Sqlite.SqliteParameter();
        }
    }
}
