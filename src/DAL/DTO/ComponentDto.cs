namespace Dashboard.Backend.DAL.DTO
{
    /// <summary>A component definition with its fields (Children), as the component screens read and write it.</summary>
    public class ComponentDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public string? Slug { get; set; }
        public int? ParentId { get; set; }
        public int TypeId { get; set; }
        public string? TypeSlug { get; set; }
        public int? Order { get; set; }
        public string? Properties { get; set; }
        public bool? ShowInList { get; set; }
        public int? Status { get; set; }
        public DateTime? CreateDate { get; set; }
        public List<ComponentDto>? Children { get; set; }
    }
}
