/*
 * Body that attaches a label to the version VrsId.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Version
{
    public class VersionLabelDto
    {
        public int VrsId { get; set; }
        public string? Label { get; set; }
    }
}
