/*
 * Container creation body: the owning page, an optional parent, name, slug, order and CSS.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Container
{
    public class CreateContainerDto
    {
        public int PageId { get; set; }
        public int? ParentId { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int? Order { get; set; }
        /// <summary>
        /// Status defaults to 1 when the body leaves it out.
        /// </summary>
        public int Status { get; set; } = 1;
        public string? Css { get; set; }
    }
}
