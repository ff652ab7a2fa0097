namespace Dashboard.Backend.BLL.DTO.Mcp
{
    /// <summary>Links in the components of a page and its sub-pages, checked against the site.</summary>
    public class LinkCheckInput
    {
        public int? rootPageId { get; set; }
        public string? rootPath { get; set; }
        public bool? recursive { get; set; }
        public string siteBaseUrl { get; set; }
        public bool checkExternal { get; set; }
        public int concurrency { get; set; } = 8;
    }
}
