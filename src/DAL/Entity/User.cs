using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    [Table("USR_USER")]
    public class User
    {
        [Key]
        public int USR_ID { get; set; }
        public string USR_Email { get; set; }
        public byte[] USR_PasswordHash { get; set; }
        public byte[] USR_PasswordSalt { get; set; }
        public bool USR_Status { get; set; }
        /// <summary>2: admin, who is not held to USR_Pages.</summary>
        public int USR_Type { get; set; }
        public bool USR_UsePublish { get; set; }
        /// <summary>Comma-separated ids of the pages the user may edit; empty: all.</summary>
        public string? USR_Pages { get; set; }
        public string? USR_RefreshToken { get; set; }
        public DateTime? USR_RefreshTokenEndDate { get; set; }
        [ForeignKey(nameof(UserRole.UR_UserID))]
        public List<UserRole> UserRoles { get; set; } = new();
    }
}
