using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A form submission; FRM_Type is an Enums.FormType number and its fields are FormData rows.</summary>
    [Table("FRM_FORM")]
    public class Form
    {
        [Key]
        public int FRM_ID { get; set; }
        public int FRM_Type { get; set; }
        public DateTime FRM_Date { get; set; }

        [ForeignKey(nameof(FormData.FDT_FormID))]
        public List<FormData> FormDatas { get; set; } = new();
    }
}
