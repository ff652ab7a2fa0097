/*
 * Lets the compiler build a one-statement SqlScript from an interpolated string, piece by piece in
 * source order.
 */
using System.Runtime.CompilerServices;

namespace Dashboard.Backend.BLL.Helpers
{
    /// <summary>Builds a statement of a SqlScript from an interpolated string.</summary>
    [InterpolatedStringHandler]
    public ref struct SqlScriptHandler
    {
        public SqlScript Script { get; }

        public SqlScriptHandler(int literalLength, int formattedCount)
        {
            Script = new SqlScript();
        }

        public void AppendLiteral(string text) => Script.AddText(text);

        public void AppendFormatted<T>(T value) => Script.AddText(value is SqlText text ? text.Sql : Script.AddParameter(value));
    }
}
