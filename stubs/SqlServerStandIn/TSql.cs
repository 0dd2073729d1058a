// Stand-in for SQL Server: turns the T-SQL that the project sends into SQLite's.
// Only text outside string literals is changed. T-SQL ends a statement at a line break
// too: a line that starts an insert, update or delete starts a new SQLite statement.
// string_agg(value, separator) within group (order by key) becomes string_agg(value, separator, key).
// The table hints with (updlock, holdlock) are dropped (SQLite writes one at a time), and
// "update .. output inserted.column where .." becomes "update .. where .. returning column".
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static class TSql
    {
        static readonly Regex Literal = new Regex("'(?:[^']|'')*'");
        internal static readonly Regex Output = new Regex(@"\boutput\s+inserted\.(\w+)\s+", RegexOptions.IgnoreCase);

        public static string ToSqlite(string sql)
        {
            var output = Output.Match(sql);
            if (output.Success)
            {
                sql = sql.Remove(output.Index, output.Length).TrimEnd() + " returning " + output.Groups[1].Value;
            }
            var result = new StringBuilder();
            var position = 0;
            foreach (Match literal in Literal.Matches(sql))
            {
                result.Append(Code(sql.Substring(position, literal.Index - position), true)).Append(literal.Value);
                position = literal.Index + literal.Length;
            }
            return result.Append(Code(sql.Substring(position), false)).ToString();
        }

        private static string Code(string code, bool beforeLiteral)
        {
            code = Regex.Replace(code, @"\bisnull\s*\(", "ifnull(", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\binformation_schema\.", "information_schema_", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\(\s*max\s*\)", "", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\bwith\s*\(\s*updlock\s*,\s*holdlock\s*\)", "", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\n(\s*)(insert|update|delete)\b", "\n$1;$2", RegexOptions.IgnoreCase);
            code = Regex.Replace(code, @"\)\s*within\s+group\s*\(\s*order\s+by\s+([^)]*)\)", ", $1)", RegexOptions.IgnoreCase);
            return beforeLiteral ? Regex.Replace(code, @"(^|\W)N$", "$1") : code;
        }

        /// <summary>
        /// The value of a literal argument: 'text', N'text', a number or null.
        /// </summary>
        public static object LiteralValue(string token)
        {
            if (token.StartsWith("N'") || token.StartsWith("n'"))
            {
                token = token.Substring(1);
            }
            if (token.StartsWith("'"))
            {
                return token.Substring(1, token.Length - 2).Replace("''", "'");
            }
            // A number is passed on as its text. SQL Server would convert it to the parameter's
            // declared type, which the stored procedure does not keep.
            return token.ToLower() == "null" ? (object)System.DBNull.Value : token;
        }
    }
}
