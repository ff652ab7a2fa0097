/*
 * Input of the keyword check: the keywords, which pages to scan, which page fields to compare, and
 * a cap on pages listed per keyword.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    /// <summary>Keywords that several pages compete for.</summary>
    public class KeywordCannibalizationInput
    {
        public string[] keywords { get; set; }
        public int? rootPageId { get; set; }
        public string? rootPath { get; set; }
        public bool? recursive { get; set; }
        public bool includeDrafts { get; set; }
        /// <summary>
        /// All four field checks default to true, so an omitted flag keeps that field in the
        /// comparison.
        /// </summary>
        public bool checkBody { get; set; } = true;
        public bool checkTitle { get; set; } = true;
        public bool checkMetaTitle { get; set; } = true;
        public bool checkMetaDesc { get; set; } = true;
        /// <summary>
        /// Defaults to 20 when the caller leaves it out.
        /// </summary>
        public int maxPagesPerKeyword { get; set; } = 20;
    }
}
