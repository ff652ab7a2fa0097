/*
 * Maps AKC_API_KEY_CLAIM; ApiKey.Claims loads these rows through AKC_ApiKeyID, and AKC_Permission
 * holds the enum's integer value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Dashboard.Backend.DAL.Entity
{
    /// <summary>One ApiKeyPermission a key holds.</summary>
    [Table("AKC_API_KEY_CLAIM")]
    public class ApiKeyClaim
    {
        [Key]
        public int AKC_ID { get; set; }
        public int AKC_ApiKeyID { get; set; }
        public int AKC_Permission { get; set; }
    }
}
