namespace Dashboard.Backend.BLL.DTO.Response.Cache
{
    /// <summary>The answer of the site's cache server.</summary>
    public class CacheResponseModel
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
