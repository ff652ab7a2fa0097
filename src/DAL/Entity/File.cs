using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>An uploaded file: FL_Slug is the stored name, FL_Link its public address "uploads/{folder path}/{FL_Slug}".</summary>
    [Table("FL_FILE")]
    public class File
    {
        [Key]
        public int FL_ID { get; set; }
        public string FL_Name { get; set; }
        public string FL_Slug { get; set; }
        public string FL_Link { get; set; }
        public DateTime FL_Date { get; set; }
        public int FL_Status { get; set; }
        public int FL_TypeID { get; set; }
        public int? FL_Order { get; set; }
    }
}
