namespace Dashboard.Backend.BLL.DTO.Request.Version
{
    public class VersionRollbackDto
    {
        public int VrsId { get; set; }
        /// <summary>"preprod" (this server) or "prod" (the next server).</summary>
        public string? Mode { get; set; }
    }
}
