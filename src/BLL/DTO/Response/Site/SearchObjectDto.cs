namespace Dashboard.Backend.BLL.DTO.Response.Site
{
    public class SearchObjectDto
    {
        public string? Text { get; set; }

        /// <summary>The search as it goes into the site's query string.</summary>
        public override string ToString() => Uri.EscapeDataString(Text ?? "");
    }
}
