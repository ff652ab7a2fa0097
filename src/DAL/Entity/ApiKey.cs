using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>A key an agent signs in with (/auth/mcp-login) as its owner; only the key's SHA-256 hash is kept.</summary>
    [Table("APK_API_KEY")]
    public class ApiKey
    {
        [Key]
        public int APK_ID { get; set; }
        public int APK_UserID { get; set; }
        public string APK_Name { get; set; }
        public string APK_KeyHash { get; set; }
        public DateTime APK_CreateDate { get; set; }
        public DateTime? APK_ExpiresAt { get; set; }
        /// <summary>False once deleted.</summary>
        public bool APK_Status { get; set; }
        [ForeignKey(nameof(ApiKeyClaim.AKC_ApiKeyID))]
        public List<ApiKeyClaim> Claims { get; set; } = new();
    }
}
