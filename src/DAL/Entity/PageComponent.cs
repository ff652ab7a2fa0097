/*
 * Maps PCOM_PAGE_COMPONENT: each row places a Component on a Page, optionally inside a Container.
 * It has four value columns (text, tag text, int and date) and its own JSON properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A component placed on a page; its fields are child rows (PCOM_ParentID).</summary>
    [Table("PCOM_PAGE_COMPONENT")]
    public class PageComponent
    {
        [Key]
        public int PCOM_ID { get; set; }
        public int PCOM_PageID { get; set; }
        public int PCOM_ComponentID { get; set; }
        public int? PCOM_ParentID { get; set; }
        public int? PCOM_MainPcomID { get; set; }
        public int? PCOM_ContainerID { get; set; }
        public string? PCOM_Name { get; set; }
        public int? PCOM_Status { get; set; }
        public int? PCOM_Order { get; set; }
        public DateTime? PCOM_CreateDate { get; set; }
        public string? PCOM_Value { get; set; }
        public string? PCOM_ValueTag { get; set; }
        public int? PCOM_ValueInt { get; set; }
        public DateTime? PCOM_ValueDate { get; set; }
        public string? PCOM_Properties { get; set; }
        public string? PCOM_AnchorId { get; set; }

        /// <summary>
        /// PComponent and Page are EF navigations over these two ids; PCOM_ContainerID,
        /// PCOM_ParentID and PCOM_MainPcomID have none, so those links are plain numbers.
        /// </summary>
        [ForeignKey(nameof(PCOM_ComponentID))]
        public Component PComponent { get; set; }
        [ForeignKey(nameof(PCOM_PageID))]
        public Page Page { get; set; }
        /// <summary>The child rows, filled by IPageComponentService.</summary>
        [NotMapped]
        public List<PageComponent> subPcoms { get; set; }
    }
}
