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
    }
}
