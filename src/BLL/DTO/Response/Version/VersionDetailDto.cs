/*
 * Adds the note, the raw stored object and the named field values to a version summary.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Version
{
    public class VersionDetailDto : VersionSummaryDto
    {
        public string? Note { get; set; }
        public string? RawObject { get; set; }
        public List<VersionDetailField>? Fields { get; set; }
    }
}
