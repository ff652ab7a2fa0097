using System.Text;

namespace Dashboard.Backend.BLL.Helpers
{
    /// <summary>
    /// A T-SQL script built statement by statement. The holes of an interpolated statement become
    /// parameters; only SqlText (from TextOrNull) goes into the text as it is.
    /// </summary>
    public class SqlScript
    {
        private static long _lastParameter;
        private readonly StringBuilder _text = new();

        public Dictionary<string, object?> Parameters { get; } = new();

        public bool IsEmpty => _text.Length == 0;

        public static SqlScript From(SqlScriptHandler statement) => new SqlScript().Add(statement);

        public SqlScript Add(SqlScriptHandler statement) => Add(statement.Script);

        public SqlScript Add(SqlScript script)
        {
            if (script != null && !script.IsEmpty)
            {
                _text.AppendLine(script._text.ToString().TrimEnd());
                foreach (var (name, value) in script.Parameters)
                {
                    Parameters[name] = value;
                }
            }
            return this;
        }

        /// <summary>The script between the identity-insert switches of a table, for rows that keep their ids.</summary>
        public SqlScript AddWithIdentityInsert(string table, SqlScript script)
        {
            if (script != null && !script.IsEmpty)
            {
                _text.AppendLine("SET IDENTITY_INSERT " + table + " ON;");
                Add(script);
                _text.AppendLine("SET IDENTITY_INSERT " + table + " OFF;");
            }
            return this;
        }

        internal string AddParameter(object? value)
        {
            var name = "@p" + Interlocked.Increment(ref _lastParameter);
            Parameters[name] = value;
            return name;
        }

        internal void AddText(string text) => _text.Append(text);

        /// <summary>A text literal N'...' with quotes doubled, or NULL.</summary>
        public static SqlText TextOrNull(string? value) => new(value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'");

        /// <summary>Undoes the doubling of quotes.</summary>
        public static string? Unescape(string? value) => value?.Replace("''", "'");

        public override string ToString() => _text.ToString();
    }
}
