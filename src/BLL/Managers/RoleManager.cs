/*
 * Reads and edits roles directly through the database context, saving each change before logging
 * it. The shared Roles projection gives the list and the lookup the same shape, including each
 * role's permission ids. ClaimsOf turns requested permission ids into new link rows for add and
 * edit. Edit and delete load a role together with its links so that those links can be removed
 * explicitly.
 */
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    /// <summary>Roles group permissions (operation claims); users get them through their roles.</summary>
    public class RoleManager : IRoleManager
    {
        private readonly DashboardContext _context;
        private readonly ILogService _logService;

        public RoleManager(DashboardContext context, ILogService logService)
        {
            _context = context;
            _logService = logService;
        }

        /// <summary>
        /// A query, not a list: each use runs it again, so GetRolesAsync and GetRoleByIdAsync read
        /// the current data.
        /// </summary>
        private IQueryable<RoleDto> Roles => _context.Roles.Select(r => new RoleDto
        {
            Id = r.ROL_ID,
            Name = r.ROL_Name,
            PermissionIds = r.RoleOperationClaims.Select(c => c.ROC_OperationClaimID).ToList()
        });

        public async Task<GenericResponse<object>> GetRolesAsync()
        {
            return new GenericResponse<object> { success = true, data = await Roles.ToListAsync() };
        }

        public async Task<GenericResponse<object>> GetPermissionListAsync()
        {
            var claims = await _context.OperationClaims.OrderBy(c => c.OC_ID).Select(c => new ClaimDto { Id = c.OC_ID, Name = c.OC_Name }).ToListAsync();
            return new GenericResponse<object> { success = true, data = claims };
        }

        public async Task<GenericResponse<object>> GetRoleByIdAsync(int roleId)
        {
            var role = await Roles.FirstOrDefaultAsync(r => r.Id == roleId);
            return role == null
                ? new GenericResponse<object> { message = "Rol bulunamadı" }
                : new GenericResponse<object> { success = true, data = role };
        }

        public async Task<GenericResponse<object>> AddRoleAsync(AddRoleRequest req, int userId, HttpRequest request)
        {
            var role = new Role { ROL_Name = req.Name };
            // Unknown permission ids are dropped rather than refused.
            role.RoleOperationClaims.AddRange(await ClaimsOf(req.PermissionIds));
            _context.Roles.Add(role);
            // Saving first gives the role its database key, which the log and the response then
            // use.
            await _context.SaveChangesAsync();

            _logService.AddLog(userId.ToString(), "ROL_ROLE", "ADD", role.ROL_ID, true, LogType.Insert, GenericHelper.GetIPAddress(request), null, req);
            return new GenericResponse<object> { success = true, data = role.ROL_ID };
        }

        public async Task<GenericResponse<object>> EditRoleAsync(EditRoleRequest req, int userId, HttpRequest request)
        {
            var role = await _context.Roles.Include(r => r.RoleOperationClaims).FirstOrDefaultAsync(r => r.ROL_ID == req.Id);
            if (role == null)
            {
                return new GenericResponse<object> { message = "Rol bulunamadı" };
            }

            var old = new { role.ROL_Name, PermissionIds = role.RoleOperationClaims.Select(c => c.ROC_OperationClaimID).ToList() };
            role.ROL_Name = req.Name;
            // The old links are removed and a fresh set is assigned, so the role ends up with
            // exactly the requested permissions. For example, [1, 2] edited to [2, 3] deletes both
            // old links and adds links to 2 and 3.
            _context.RoleOperationClaims.RemoveRange(role.RoleOperationClaims);
            role.RoleOperationClaims = await ClaimsOf(req.PermissionIds);
            await _context.SaveChangesAsync();

            // The log pairs the old name and ids with the request as sent, including any ids that
            // ClaimsOf dropped.
            _logService.AddLog(userId.ToString(), "ROL_ROLE", "EDIT", role.ROL_ID, true, LogType.Update, GenericHelper.GetIPAddress(request), old, req);
            return new GenericResponse<object> { success = true, data = role.ROL_ID };
        }

        public async Task<GenericResponse<object>> DeleteRoleByIdAsync(int roleId, int userId, HttpRequest request)
        {
            var role = await _context.Roles.Include(r => r.RoleOperationClaims).FirstOrDefaultAsync(r => r.ROL_ID == roleId);
            if (role == null)
            {
                return new GenericResponse<object> { message = "Rol bulunamadı" };
            }

            // User assignments and permission links are removed together with the role in one
            // SaveChangesAsync call, so no user keeps a link to the deleted role.
            _context.UserRoles.RemoveRange(_context.UserRoles.Where(u => u.UR_RoleID == roleId));
            _context.RoleOperationClaims.RemoveRange(role.RoleOperationClaims);
            _context.Roles.Remove(role);
            await _context.SaveChangesAsync();

            // Only the role's name is logged as the old value.
            _logService.AddLog(userId.ToString(), "ROL_ROLE", "DELETE", roleId, true, LogType.Delete, GenericHelper.GetIPAddress(request), new { role.ROL_Name });
            return new GenericResponse<object> { success = true, data = roleId };
        }

        /// <summary>The links to the given permissions, skipping numbers that are no operation claim.</summary>
        private async Task<List<RoleOperationClaim>> ClaimsOf(List<int>? permissionIds)
        {
            // Each claim that exists yields one link, so repeated ids collapse. For example, [1,
            // 1, 99] with no claim 99 gives one link to claim 1, and null gives none.
            var ids = permissionIds ?? new List<int>();
            return await _context.OperationClaims.Where(c => ids.Contains(c.OC_ID))
                .Select(c => new RoleOperationClaim { ROC_OperationClaimID = c.OC_ID }).ToListAsync();
        }
    }
}
