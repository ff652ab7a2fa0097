/*
 * New role body: a name and the permission ids it grants.
 */
namespace Dashboard.Backend.BLL.DTO.Request.PermissionRole
{
    public class AddRoleRequest
    {
        public string? Name { get; set; }
        public List<int>? PermissionIds { get; set; }
    }
}
