namespace Dashboard.Backend.BLL.DTO.Response.PageServices
{
    /// <summary>The pages under a page that carry the blog-detail component, with their addresses.</summary>
    public class BlogDetailComponentLinksResponse
    {
        public int PageId { get; set; }
        public List<BlogDetailComponentLink> Links { get; set; } = new();
    }
}
