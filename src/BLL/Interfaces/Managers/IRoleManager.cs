/*
 * Role administration: reading the roles, the permission list and a single role, and adding,
 * editing or deleting roles. The three changes take the acting user's id and the HTTP request;
 * every member is asynchronous.
 */
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IRoleManager
    {
        Task<GenericResponse<object>> GetRolesAsync();
        Task<GenericResponse<object>> GetPermissionListAsync();
        Task<GenericResponse<object>> GetRoleByIdAsync(int roleId);
        Task<GenericResponse<object>> AddRoleAsync(AddRoleRequest req, int userId, HttpRequest request);
        Task<GenericResponse<object>> EditRoleAsync(EditRoleRequest req, int userId, HttpRequest request);
        Task<GenericResponse<object>> DeleteRoleByIdAsync(int roleId, int userId, HttpRequest request);
    }
}
