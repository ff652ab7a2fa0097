using Entities.Dtos.PPcom;

namespace Dashboard.Backend.BLL.DTO.Version
{
    public class PageSnapshotContainer
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int Status { get; set; }
        public int? Order { get; set; }
        public string? Css { get; set; }
        public List<PageSnapshotContainer> SubContainers { get; set; } = new();
        /// <summary>The top-level components of the container, each with its field rows.</summary>
        public List<PcomModel> Pcoms { get; set; } = new();
    }
}
