// Stand-in for SQL Server (DESIGN.md): SQL Server's usual collation compares text without regard to
// case, and the code's LINQ searches (string.Contains) rely on that. EF Core turns Contains into
// SQLite's instr(), which is case-sensitive, so each opened connection gets an instr that ignores case.
using System.Data.Common;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace Stubs.SqlServer
{
    public class CaseInsensitiveInstrInterceptor : DbConnectionInterceptor
    {
        public override void ConnectionOpened(DbConnection connection, ConnectionEndEventData eventData) => Register(connection);

        public override Task ConnectionOpenedAsync(DbConnection connection, ConnectionEndEventData eventData, CancellationToken cancellationToken = default)
        {
            Register(connection);
            return Task.CompletedTask;
        }

        private static void Register(DbConnection connection) =>
            ((SqliteConnection)connection).CreateFunction("instr", (string text, string part) =>
                text == null || part == null ? (long?)null : text.IndexOf(part, StringComparison.OrdinalIgnoreCase) + 1, isDeterministic: true);
    }
}
