/*
 * Request body for creating an API key: a name, permission ids and an optional expiry.
 */
namespace Dashboard.Backend.BLL.DTO.ApiKey
{
    public class CreateApiKeyDto
    {
        public string Name { get; set; }
        public List<int> ApiKeyPermissionIds { get; set; }
        public DateTime? ExpiresAt { get; set; }
    }
}
