using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>The kind of a component field; the code tests CMT_Slug (custom_data, ref_comp, number, image, ...).</summary>
    [Table("CMT_COMPONENT_TYPE")]
    public class ComponentType
    {
        [Key]
        public int CMT_ID { get; set; }
        public string? CMT_Name { get; set; }
        public string CMT_Slug { get; set; }
    }
}
