/*
 * Summary of one stored version: the entity type and id it belongs to, its version number, source,
 * optional label, author and creation time.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Version
{
    public class VersionSummaryDto
    {
        public int VrsId { get; set; }
        public int EntityType { get; set; }
        public int EntityId { get; set; }
        public int Version { get; set; }
        public int Source { get; set; }
        public string? Label { get; set; }
        public int UserId { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
