/*
 * Carries a page container with its nested child containers.
 */
namespace Dashboard.Backend.DAL.DTO.Container
{
    public class ContainerDto
    {
        public int Id { get; set; }
        public int PageId { get; set; }
        public int? ParentId { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int? Order { get; set; }
        public int Status { get; set; }
        public string? Css { get; set; }
        /// <summary>
        /// Starts as an empty list, so code walking the tree need not check for null.
        /// </summary>
        public List<ContainerDto> SubContainers { get; set; } = new();
    }
}
