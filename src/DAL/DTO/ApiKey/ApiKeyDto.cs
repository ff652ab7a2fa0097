namespace Dashboard.Backend.DAL.DTO.ApiKey
{
    /// <summary>A key as it is listed, added (UserId empty: the caller's) and updated.</summary>
    public class ApiKeyDto
    {
        public int Id { get; set; }
        public int? UserId { get; set; }
        public string Name { get; set; }
        public DateTime? ExpiresAt { get; set; }
        public List<int> PermissionIds { get; set; }
        public DateTime CreateDate { get; set; }
    }
}
