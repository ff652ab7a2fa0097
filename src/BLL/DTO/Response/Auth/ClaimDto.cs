namespace Dashboard.Backend.BLL.DTO.Response.Auth
{
    /// <summary>A permission, the number of a "Permissions:NNN" policy.</summary>
    public class ClaimDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
