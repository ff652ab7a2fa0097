/*
 * Role edit body: the role's Id, its new name and its permission id list.
 */
namespace Dashboard.Backend.BLL.DTO.Request.PermissionRole
{
    public class EditRoleRequest
    {
        public int Id { get; set; }
        public string? Name { get; set; }
        public List<int>? PermissionIds { get; set; }
    }
}
