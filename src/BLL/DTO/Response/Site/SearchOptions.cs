namespace Dashboard.Backend.BLL.DTO.Response.Site
{
    /// <summary>A search in the site's form list: the form type and a SearchObjectDto as JSON.</summary>
    public class SearchOptions
    {
        public string? SearchValue { get; set; }
        public int TypeId { get; set; }
    }
}
