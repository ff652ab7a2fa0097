/*
 * Maps MNU_MENU; menus form a tree through MNU_ParentID, and SubMenus lets a caller hang children
 * on a parent in memory.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("MNU_MENU")]
    public class Menu
    {
        [Key]
        public int MNU_ID { get; set; }
        public string? MNU_Title { get; set; }
        public string? MNU_Url { get; set; }
        public int MNU_Order { get; set; }
        /// <summary>
        /// No ForeignKey or navigation, so EF does not check that the parent exists; the tree rests
        /// on this number alone.
        /// </summary>
        public int? MNU_ParentID { get; set; }
        public int MNU_Status { get; set; }
        public string? MNU_Slug { get; set; }
        public string? MNU_Icon { get; set; }
        public string? MNU_Target { get; set; }
        public string? MNU_Class { get; set; }
        public string? MNU_Description { get; set; }
        public string? MNU_Rel { get; set; }
        public string? MNU_Image { get; set; }

        /// <summary>The child menus, filled by IMenuService.GetList.</summary>
        [NotMapped]
        public List<Menu> SubMenus { get; set; }
    }
}
