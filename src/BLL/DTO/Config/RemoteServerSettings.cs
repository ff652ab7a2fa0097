namespace Dashboard.Backend.BLL.DTO.Config
{
    /// <summary>The next server that this one publishes to, and the user it signs in with there.</summary>
    public class RemoteServerSettings
    {
        public string? NextCmsUrl { get; set; }
        public string? NextCmsUsername { get; set; }
        public string? NextCmsPassword { get; set; }
    }
}
