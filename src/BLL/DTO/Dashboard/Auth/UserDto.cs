/*
 * User summary: id, email, type, publish right and a nullable pages string.
 */
namespace Dashboard.Backend.BLL.DTO.Dashboard.Auth
{
    public class UserDto
    {
        public int Id { get; set; }
        public string Email { get; set; }
        public int Type { get; set; }
        public bool UsePublish { get; set; }
        public string? Pages { get; set; }
    }
}
