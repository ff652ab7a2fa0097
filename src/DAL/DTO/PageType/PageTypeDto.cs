namespace Dashboard.Backend.DAL.DTO.PageType
{
    public class PageTypeDto
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        /// <summary>Comma list of the component slugs a page of this type gets.</summary>
        public string? Components { get; set; }
        public string? Slug { get; set; }
        public int Status { get; set; }
        public bool HasSubPage { get; set; }
        public string? CssClass { get; set; }
    }
}
