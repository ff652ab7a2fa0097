using Entities.Dtos.PPage;

namespace Dashboard.Backend.BLL.DTO.Version
{
    /// <summary>A page with its container tree and the component trees in each container (VRS_Object).</summary>
    public class PageSnapshotModel
    {
        public PageModel Page { get; set; }
        public List<PageSnapshotContainer> Containers { get; set; } = new();
    }
}
