using System.Text;

namespace Dashboard.Backend.BLL.Helpers
{
    /// <summary>
    /// Text as a reader sees it: invisible characters (zero-width, soft hyphen, BOM) dropped, every
    /// kind of space as one plain space, typographic quotes and dashes as their ASCII forms. Search
    /// and replace compare the flattened forms, so pasted text matches what editors stored.
    /// </summary>
    public static class TextNormalizer
    {
        public static string Flatten(string text) => FlattenWithMap(text).Flat;

        public static bool ContainsFlatten(string text, string query, StringComparison comparison)
        {
            var flatQuery = Flatten(query);
            return flatQuery.Length > 0 && Flatten(text).IndexOf(flatQuery, comparison) >= 0;
        }

        /// <summary>
        /// Replaces, in the original text, every stretch whose flattened form matches find; with
        /// wholeWord, only where no letter or digit touches the match.
        /// </summary>
        public static string ReplaceAllFlatten(string input, string find, string replaceWith, StringComparison comparison, bool wholeWord)
        {
            var (flat, map) = FlattenWithMap(input);
            var flatFind = Flatten(find);
            if (string.IsNullOrEmpty(input) || flatFind.Length == 0)
            {
                return input;
            }

            var result = new StringBuilder();
            var copied = 0;
            for (var index = flat.IndexOf(flatFind, comparison); index >= 0; index = flat.IndexOf(flatFind, index, comparison))
            {
                var end = index + flatFind.Length;
                if (wholeWord && ((index > 0 && char.IsLetterOrDigit(flat[index - 1])) || (end < flat.Length && char.IsLetterOrDigit(flat[end]))))
                {
                    index++;
                    continue;
                }
                result.Append(input, copied, map[index] - copied).Append(replaceWith);
                copied = map[end - 1] + 1;
                index = end;
            }
            return result.Append(input, copied, input.Length - copied).ToString();
        }

        /// <summary>The flattened text, and for each of its characters the index it came from.</summary>
        private static (string Flat, List<int> Map) FlattenWithMap(string text)
        {
            var flat = new StringBuilder();
            var map = new List<int>();
            for (var i = 0; i < (text?.Length ?? 0); i++)
            {
                var c = text[i] switch
                {
                    '\u200B' or '\u200C' or '\u200D' or '\u2060' or '\uFEFF' or '\u00AD' => '\0',
                    '\u2018' or '\u2019' or '\u201A' or '\u201B' or '\u2032' => '\'',
                    '\u201C' or '\u201D' or '\u201E' or '\u201F' or '\u2033' => '"',
                    '\u2010' or '\u2011' or '\u2012' or '\u2013' or '\u2014' or '\u2212' => '-',
                    var other when char.IsWhiteSpace(other) => ' ',
                    var other => other
                };
                if (c == '\0' || (c == ' ' && flat.Length > 0 && flat[^1] == ' '))
                {
                    continue;
                }
                flat.Append(c);
                map.Add(i);
            }
            return (flat.ToString(), map);
        }
    }
}
