namespace Dashboard.Backend.BLL.DTO.Response.Auth
{
    /// <summary>The answer of /user/Detail and the body of /user/Edit; a null Password keeps the stored one.</summary>
    public class UserDetailDto
    {
        public int Id { get; set; }
        public string? Email { get; set; }
        public string? Password { get; set; }
        public bool Status { get; set; }
        public int Type { get; set; }
        public bool UsePublish { get; set; }
        public string? Pages { get; set; }
        public List<int>? RoleIds { get; set; }
        public string? Recaptcha { get; set; }
    }
}
