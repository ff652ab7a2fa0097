namespace Dashboard.Backend.BLL.DTO.Config
{
    /// <summary>The section "Proxy": the proxy that downloads from other servers go through, if any.</summary>
    public class ProxyConfig
    {
        public string? Url { get; set; }
    }
}
