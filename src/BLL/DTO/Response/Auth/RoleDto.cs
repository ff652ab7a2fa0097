/*
 * Role answer: its id, name and the ids of its permissions.
 */
namespace Dashboard.Backend.BLL.DTO.Response.Auth
{
    public class RoleDto
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<int> PermissionIds { get; set; }
    }
}
