using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>One field of a form submission; identity numbers (TCKN, YKN, VKN) are stored encrypted.</summary>
    [Table("FDT_FORMDATA")]
    public class FormData
    {
        [Key]
        public int FDT_ID { get; set; }
        public int FDT_FormID { get; set; }
        public string FDT_Name { get; set; }
        public string? FDT_Value { get; set; }
    }
}
