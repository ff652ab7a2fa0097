namespace Dashboard.Backend.BLL.DTO.Request.Publish
{
    /// <summary>What to publish: a PackTypes type and the id of the content (for page order: the parent page, 0 for the roots).</summary>
    public class AddInput
    {
        public int type { get; set; }
        public int id { get; set; }
        public int? containerId { get; set; }
        public string? note { get; set; }
    }
}
