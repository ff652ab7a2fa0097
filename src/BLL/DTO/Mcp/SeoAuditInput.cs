namespace Dashboard.Backend.BLL.DTO.Mcp
{
    /// <summary>SEO checks over a page and its sub-pages (or every page); checks empty = all of them.</summary>
    public class SeoAuditInput
    {
        public int? rootPageId { get; set; }
        public string? rootPath { get; set; }
        public bool? recursive { get; set; }
        public bool includeDrafts { get; set; }
        public string[]? checks { get; set; }
        /// <summary>How many pages each finding lists; below 0, all.</summary>
        public int sampleSize { get; set; } = 20;
    }
}
