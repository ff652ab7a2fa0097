/*
 * Input for analysing one page; when the caller omits them, bodyTextMaxChars defaults to 500 and
 * includeFullText to false.
 */
namespace Dashboard.Backend.BLL.DTO.Mcp
{
    /// <summary>One page, by id or path.</summary>
    public class ContentAnalyzeInput
    {
        public int? pageId { get; set; }
        public string? pagePath { get; set; }
        public bool includeFullText { get; set; }
        public int bodyTextMaxChars { get; set; } = 500;
    }
}
