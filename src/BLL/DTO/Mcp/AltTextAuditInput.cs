namespace Dashboard.Backend.BLL.DTO.Mcp
{
    /// <summary>Images without alt text in the components of a page and its sub-pages.</summary>
    public class AltTextAuditInput
    {
        public int? rootPageId { get; set; }
        public string? rootPath { get; set; }
        public bool? recursive { get; set; }
        public bool includeDrafts { get; set; }
        /// <summary>Below 0, no limit.</summary>
        public int maxResults { get; set; } = 100;
    }
}
