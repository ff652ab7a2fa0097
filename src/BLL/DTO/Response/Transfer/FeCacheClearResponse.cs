namespace Dashboard.Backend.BLL.DTO.Response.Transfer
{
    /// <summary>The answer of the public front end's cache clearing.</summary>
    public class FeCacheClearResponse
    {
        public bool Success { get; set; }
        public string? Message { get; set; }
    }
}
