namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    /// <summary>The result of pushing files to another server.</summary>
    public class UploadFilesResult
    {
        public bool Success { get; set; }
        public string? Error { get; set; }
    }
}
