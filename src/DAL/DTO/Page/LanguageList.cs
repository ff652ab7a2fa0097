namespace Dashboard.Backend.DAL.DTO.Page
{
    /// <summary>The language versions a new page starts with (PAG_Language): none besides itself.</summary>
    public class LanguageList
    {
        public LanguageList(int pageId)
        {
            this.pageId = pageId;
        }

        public int pageId { get; }
        public List<Language> languages { get; } = new();
    }
}
