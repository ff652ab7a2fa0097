/*
 * Links one permission value to an API key by their ids.
 */
namespace Dashboard.Backend.DAL.DTO.ApiKey
{
    public class ApiKeyClaimDto
    {
        public int Id { get; set; }
        public int ApiKeyId { get; set; }
        public int Permission { get; set; }
    }
}
