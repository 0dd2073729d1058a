// Stand-in for SQL Server: the T-SQL functions getdate(), newid() and string_agg, registered with SQLite.
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    [SqliteFunction(Name = "getdate", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class GetDateFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff");
        }
    }

    [SqliteFunction(Name = "newid", Arguments = 0, FuncType = FunctionType.Scalar)]
    public class NewIdFunction : SqliteFunction
    {
        public override object Invoke(object[] args)
        {
            return Guid.NewGuid().ToString();
        }
    }

    /// <summary>
    /// string_agg(value, separator[, key]): the values that are not null joined by the separator,
    /// in the order of the key (the within group order by that TSql moves into the arguments).
    /// </summary>
    [SqliteFunction(Name = "string_agg", Arguments = -1, FuncType = FunctionType.Aggregate)]
    public class StringAggFunction : SqliteFunction
    {
        public override void Step(object[] args, int stepNumber, ref object contextData)
        {
            var rows = (List<object[]>)(contextData ?? (contextData = new List<object[]>()));
            if (!(args[0] is DBNull))
            {
                rows.Add(new object[] { args.Length > 2 && !(args[2] is DBNull) ? args[2] : null, args[0], args[1] });
            }
        }

        public override object Final(object contextData)
        {
            var rows = (List<object[]>)contextData;
            if (rows == null || rows.Count == 0)
            {
                return DBNull.Value;
            }
            return string.Join(Convert.ToString(rows[0][2]), rows.OrderBy(p => p[0], Comparer<object>.Default).Select(p => Convert.ToString(p[1])));
        }
    }
}
