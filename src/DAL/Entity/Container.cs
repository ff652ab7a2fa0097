/*
 * Maps CON_CONTAINER: each row belongs to a page and may sit inside another container through
 * CON_ParentID.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A region of a page that holds page components; containers nest.</summary>
    [Table("CON_CONTAINER")]
    public class Container
    {
        [Key]
        public int CON_ID { get; set; }
        /// <summary>
        /// A plain int with no navigation or ForeignKey, so EF sets up no relationship to the page
        /// here.
        /// </summary>
        public int CON_PageID { get; set; }
        public int? CON_ParentID { get; set; }
        public DateTime CON_CreateDate { get; set; }
        public int CON_Status { get; set; }
        public string? CON_Name { get; set; }
        public string? CON_Slug { get; set; }
        public int? CON_Order { get; set; }
        public string? CON_CSS { get; set; }
    }
}
