/*
 * Serves role and permission endpoints, each guarded by a permission policy, that forward to
 * IRoleManager and return its response unchanged. Every action except GetRoles first resolves the
 * caller's user id from the request through IAuthManager and returns a "user not found" failure if
 * that lookup fails. Add, edit and delete pass that id and the request on to the manager.
 * Exceptions are logged and turned into a generic failure response.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Dashboard.Backend.BLL.DTO.Request.PermissionRole;
using System.Threading.Tasks;
using System;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class RoleController : ControllerBase
    {
        private readonly ILogger<RoleController> _logger;
        private readonly IRoleManager _roleManager;
        private readonly IAuthManager _authManager;

        public RoleController(
            ILogger<RoleController> logger,
            IRoleManager roleManager,
            IAuthManager authManager)
        {
            _logger = logger;
            _roleManager = roleManager;
            _authManager = authManager;
        }

        [HttpGet("getAll")]
        [Authorize(Policy = "Permissions:404")]
        public async Task<GenericResponse<object>> GetRoles()
        {
            var response = new GenericResponse<object>();

            try
            {
                // GetRoles is the only action without the user id lookup, so the policy on the
                // route is its only gate.
                return await _roleManager.GetRolesAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Role/GetRoles");
                response.message = "Bir hata oluştu.";
                return response;
            }
        }

        [HttpPost("add")]
        [Authorize(Policy = "Permissions:405")]
        public async Task<GenericResponse<object>> AddRole(AddRoleRequest req)
        {
            var response = new GenericResponse<object>();

            try
            {
                // The caller's id is resolved from the request and passed with the request to
                // AddRoleAsync; a failed lookup stops before the manager is called.
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı.";
                    return response;
                }

                return await _roleManager.AddRoleAsync(req, userIdResponse.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Role/AddRole");
                response.message = "Bir hata oluştu.";
                return response;
            }
        }

        [HttpPost("edit")]
        [Authorize(Policy = "Permissions:406")]
        public async Task<GenericResponse<object>> EditRole(EditRoleRequest req)
        {
            var response = new GenericResponse<object>();

            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı.";
                    return response;
                }

                // The editing user's id and the request go to EditRoleAsync in the same way as for
                // AddRole.
                return await _roleManager.EditRoleAsync(req, userIdResponse.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Role/EditRole");
                response.message = "Bir hata oluştu.";
                return response;
            }
        }

        [HttpGet("getPermissionList")]
        [Authorize(Policy = "Permissions:404")]
        public async Task<GenericResponse<object>> GetPermissionList()
        {
            var response = new GenericResponse<object>();

            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı.";
                    return response;
                }

                // The resolved id is not passed on here; the lookup only works as an extra gate
                // before listing permissions.
                return await _roleManager.GetPermissionListAsync();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Role/GetPermissionList");
                response.message = "Bir hata oluştu.";
                return response;
            }
        }

        [HttpGet("getById")]
        [Authorize(Policy = "Permissions:404")]
        public async Task<GenericResponse<object>> GetRoleById(int roleId)
        {
            var response = new GenericResponse<object>();

            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı.";
                    return response;
                }

                // roleId binds from the query string; the resolved user id is not used by this
                // call.
                return await _roleManager.GetRoleByIdAsync(roleId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Role/GetRoleById");
                response.message = "Bir hata oluştu.";
                return response;
            }
        }

        /// <summary>
        /// A GET route that deletes; roleId comes from the query string and the caller's id goes to
        /// DeleteRoleByIdAsync together with the request.
        /// </summary>
        [HttpGet("delete")]
        [Authorize(Policy = "Permissions:407")]
        public async Task<GenericResponse<object>> DeleteRole(int roleId)
        {
            var response = new GenericResponse<object>();

            try
            {
                var userIdResponse = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userIdResponse.success)
                {
                    response.message = "Kullanıcı bulunamadı.";
                    return response;
                }

                return await _roleManager.DeleteRoleByIdAsync(roleId, userIdResponse.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Role/DeleteRole");
                response.message = "Bir hata oluştu.";
                return response;
            }
        }
    }
}
