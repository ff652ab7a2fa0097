/*
 * New-user body: credentials, type, publish right, pages string, role ids and a recaptcha token;
 * every reference-typed field may be null.
 */
namespace Dashboard.Backend.BLL.DTO.Request.Auth
{
    public class UserAddRequest
    {
        public string? Email { get; set; }
        public string? Password { get; set; }
        public int Type { get; set; }
        public bool UsePublish { get; set; }
        public string? Pages { get; set; }
        public List<int>? RoleIds { get; set; }
        public string? Recaptcha { get; set; }
    }
}
