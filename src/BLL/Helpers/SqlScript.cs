using System.Text;

namespace Dashboard.Backend.BLL.Helpers
{
    /// <summary>A T-SQL script built statement by statement, with the literal escaping the builders use.</summary>
    public class SqlScript
    {
        private readonly StringBuilder _text = new();

        public SqlScript Add(string statement)
        {
            _text.AppendLine(statement);
            return this;
        }

        /// <summary>A text literal N'...' with quotes doubled, or NULL.</summary>
        public static string TextOrNull(string? value) => value == null ? "NULL" : "N'" + value.Replace("'", "''") + "'";

        /// <summary>Undoes the doubling of quotes.</summary>
        public static string? Unescape(string? value) => value?.Replace("''", "'");

        public override string ToString() => _text.ToString();
    }
}
