/*
 * Maps ROL_ROLE; adding RoleOperationClaim rows to RoleOperationClaims and saving fills their
 * ROC_RoleID with this role's key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("ROL_ROLE")]
    public class Role
    {
        [Key]
        public int ROL_ID { get; set; }
        public string ROL_Name { get; set; }
        [ForeignKey(nameof(RoleOperationClaim.ROC_RoleID))]
        public List<RoleOperationClaim> RoleOperationClaims { get; set; } = new();
    }
}
