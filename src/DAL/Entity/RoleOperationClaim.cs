/*
 * Joins a role to OC_OPERATION_CLAIM: ROC_OperationClaimID holds an OC_ID, which is a policy
 * number, not a generated key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("ROC_ROLE_OPERATION_CLAIM")]
    public class RoleOperationClaim
    {
        [Key]
        public int ROC_ID { get; set; }
        public int ROC_RoleID { get; set; }
        public int ROC_OperationClaimID { get; set; }
    }
}
