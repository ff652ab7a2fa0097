namespace Dashboard.Backend.BLL.DTO.Mcp
{
    /// <summary>Meta values to set on pages; a null value is left as it is.</summary>
    public class SeoSetInput
    {
        public int[] pageIds { get; set; }
        public string? metaTitle { get; set; }
        public string? metaDescription { get; set; }
        public string? extraMetaTag { get; set; }
        public bool? metaIndex { get; set; }
        public bool? metaFollow { get; set; }
        public bool dryRun { get; set; } = true;
    }
}
