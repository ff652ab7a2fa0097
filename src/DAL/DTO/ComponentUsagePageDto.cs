namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>A page that uses a component, and how many times.</summary>
    public class ComponentUsagePageDto
    {
        public int PageId { get; set; }
        public string? Title { get; set; }
        public string? Url { get; set; }
        public int Status { get; set; }
        public int UsageCount { get; set; }
    }
}
