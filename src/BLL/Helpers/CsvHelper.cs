namespace Dashboard.Backend.BLL.Helpers
{
    public static class CsvHelper
    {
        /// <summary>
        /// A cell of a ';' separated file: quoted when it holds a separator, quote or line break,
        /// and kept from being read as a formula by spreadsheets.
        /// </summary>
        public static string Cell(string? value)
        {
            var text = value ?? "";
            if (text.Length > 0 && "=+-@".Contains(text[0]))
            {
                text = "'" + text;
            }
            return text.IndexOfAny(new[] { ';', '"', '\n', '\r' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text;
        }
    }
}
