// Stand-in for SQL Server (DESIGN.md): the program runs on SQLite here, and this EF Core command
// interceptor rewrites the T-SQL that the given code sends into SQLite before it runs.
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Stubs.SqlServer
{
    public class SqlServerToSqliteInterceptor : DbCommandInterceptor
    {
        /// <summary>
        /// Unlike SQL Server, where CAST(x AS Date) drops the time of day, the CAST rewrite passes
        /// the literal or parameter through unchanged, so any time part stays. SET IDENTITY_INSERT
        /// is dropped rather than switched, because SQLite takes explicit ids without it.
        /// </summary>
        private static readonly (Regex Pattern, string Replacement)[] Rewrites =
        {
            (new Regex(@"SET\s+IDENTITY_INSERT\s+[^;]+?\s+(ON|OFF)\s*;?", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\[dbo\]\.", RegexOptions.IgnoreCase), ""),
            (new Regex(@"\bdbo\.", RegexOptions.IgnoreCase), ""),
            (new Regex(@"GETDATE\(\)", RegexOptions.IgnoreCase), "datetime('now', 'localtime')"),
            (new Regex(@"CAST\(\s*(N?'[^']*'|@\w+|NULL)\s+AS\s+Date(Time)?\s*\)", RegexOptions.IgnoreCase), "$1"),
            (new Regex(@"(?<![\w'])N'"), "'"),
        };

        public static string Rewrite(string sql)
        {
            foreach (var (pattern, replacement) in Rewrites)
            {
                sql = pattern.Replace(sql, replacement);
            }
            return sql;
        }

        private static void Apply(DbCommand command) => command.CommandText = Rewrite(command.CommandText);

        public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
        {
            Apply(command);
            return result;
        }

        public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
        {
            Apply(command);
            return ValueTask.FromResult(result);
        }

        public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
        {
            Apply(command);
            return result;
        }

        public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
        {
            Apply(command);
            return ValueTask.FromResult(result);
        }

        public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
        {
            Apply(command);
            return result;
        }

        public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
        {
            Apply(command);
            return ValueTask.FromResult(result);
        }
    }
}
