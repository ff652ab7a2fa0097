using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A permission; OC_ID is the number of the "Permissions:NNN" policy.</summary>
    [Table("OC_OPERATION_CLAIM")]
    public class OperationClaim
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int OC_ID { get; set; }
        public string OC_Name { get; set; }
    }
}
