using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A component definition; its fields are child components (COM_ParentID).</summary>
    [Table("COM_COMPONENT")]
    public class Component
    {
        [Key]
        public int COM_ID { get; set; }
        public string COM_Name { get; set; }
        public string COM_Slug { get; set; }
        public int? COM_ParentID { get; set; }
        public int COM_TypeID { get; set; }
        public int? COM_Order { get; set; }
        /// <summary>JSON: description, image, required, maxlength, filetypes, items, imageSize, pagetype.</summary>
        public string? COM_Properties { get; set; }
        public bool? COM_ShowInList { get; set; }
        /// <summary>1: active; only active fields are placed on a page.</summary>
        public int? COM_Status { get; set; }
        public DateTime? COM_CreateDate { get; set; }

        [ForeignKey(nameof(COM_TypeID))]
        public ComponentType ComponentType { get; set; }

        /// <summary>A page component that uses this component, filled where a preview needs one.</summary>
        [NotMapped]
        public PageComponent Pcom { get; set; }
        [NotMapped]
        public List<Component> SubComponents { get; set; }
        /// <summary>COM_Properties and COM_Status, as the component repository hands them on.</summary>
        [NotMapped]
        public string? properties { get; set; }
        [NotMapped]
        public int? Status { get; set; }
        /// <summary>How many page components use this component.</summary>
        [NotMapped]
        public int usecount { get; set; }
    }
}
