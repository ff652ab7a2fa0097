using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A page template; PGT_Components is the comma list of component slugs a new page gets.</summary>
    [Table("PGT_PAGE_TYPE")]
    public class PageType
    {
        [Key]
        public int PGT_ID { get; set; }
        public string PGT_Name { get; set; }
        public string? PGT_Slug { get; set; }
        public string? PGT_CssClass { get; set; }
        public string? PGT_Components { get; set; }
        /// <summary>1: offered for new pages.</summary>
        public int PGT_Status { get; set; }
        public bool PGT_HasSubPage { get; set; }
    }
}
