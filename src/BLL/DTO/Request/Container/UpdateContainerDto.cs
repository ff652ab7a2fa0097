/*
 * Container update body keyed by Id; it has no PageId field, so the container's page is not part
 * of an update.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Container
{
    public class UpdateContainerDto
    {
        public int Id { get; set; }
        public int? ParentId { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int? Order { get; set; }
        /// <summary>
        /// Unlike on creation, Status has no default here and arrives as 0 when omitted.
        /// </summary>
        public int Status { get; set; }
        public string? Css { get; set; }
    }
}
