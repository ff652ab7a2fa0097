namespace Dashboard.Backend.DAL.DTO.Page
{
    /// <summary>The version of a page in one language: its page id and address.</summary>
    public class Language
    {
        public Language(string lang, int id, string url)
        {
            this.lang = lang;
            this.id = id;
            this.url = url;
        }

        public string lang { get; set; }
        public int id { get; set; }
        public string url { get; set; }
    }
}
