/*
 * Joins a user to a role; through the Role navigation, User.UserRoles reaches each role's
 * RoleOperationClaims and so the user's permissions.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("UR_USER_ROLE")]
    public class UserRole
    {
        [Key]
        public int UR_ID { get; set; }
        public int UR_UserID { get; set; }
        public int UR_RoleID { get; set; }
        [ForeignKey(nameof(UR_RoleID))]
        public Role Role { get; set; }
    }
}
