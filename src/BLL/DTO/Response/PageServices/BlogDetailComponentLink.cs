/*
 * One link: the page, its component id PcomId, and the page's title and address.
 */
namespace Dashboard.Backend.BLL.DTO.Response.PageServices
{
    public class BlogDetailComponentLink
    {
        public int PageId { get; set; }
        public int PcomId { get; set; }
        public string? Title { get; set; }
        public string? Url { get; set; }
    }
}
