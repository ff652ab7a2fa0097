/*
 * Container endpoints for adding, listing, reordering, editing and deleting the containers of a
 * page. Write actions resolve the caller's user id from the token through _authManager, return
 * early with a message if that fails, and pass the user id and raw Request to _containerManager.
 * Listing skips the user lookup and copies the manager's result into a fresh response. Exceptions
 * are logged as critical, and the catch blocks set only message, not success.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Request.Container;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Resource;
using Dashboard.Backend.DAL.DTO.Container;
using Dashboard.Backend.DAL.Filter;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class ContainerController : ControllerBase
    {
        /// <summary>
        /// Static, so each constructor call overwrites the one value shared by all instances.
        /// </summary>
        static IConfiguration Configuration;
        private readonly IAuthManager _authManager;

        private readonly IContainerManager _containerManager;
        private readonly ILogger<ContainerController> _logger;
        public ContainerController(IConfiguration configuration, IAuthManager authManager, IContainerManager containerManager, ILogger<ContainerController> logger)
        {
            Configuration = configuration;
            _authManager = authManager;
            _containerManager = containerManager;
            _logger = logger;
        }

        [Authorize]
        [HttpPost("addcontainer")]
        public async Task<GenericResponse<ContainerDto>> Add([FromBody] CreateContainerDto request, int userid)
        {
            GenericResponse<ContainerDto> res = new GenericResponse<ContainerDto>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                var r = _containerManager.Add(request, token.data, Request);
                return r;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Container/Add");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// The only action here that requires a named permission policy. The others need
        /// authentication only.
        /// </summary>
        [Authorize("Permissions:500")]
        [HttpGet("containerlist")]
        public async Task<GenericResponse<List<ContainerDto>>> List(int pageID, bool showpassives = false)
        {
            GenericResponse<List<ContainerDto>> r = new GenericResponse<List<ContainerDto>>();
            try
            {
                // Only data, success and message are copied from the manager's result into the new
                // response.
                var res = _containerManager.GetPageContainerList(pageID, showpassives);
                r.data = res.data;
                r.success = res.success;
                r.message = res.message;
                return r;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Container/List");
                r.message = "Bir hata oluştu";
                return r;
            }
        }

        [Authorize]
        [HttpPost("updatecontainerorder")]
        public async Task<GenericResponse<object>> UpdateContainerOrder(int containerId, int order)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // containerId and order are bound from the query string. The order value goes to
                // the manager as given, with no range check here.
                var response = _containerManager.UpdateOrder(containerId, order, token.data, Request);
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Container/UpdateContainerOrder");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize]
        [HttpPost("editcontainer")]
        public async Task<GenericResponse<object>> Edit([FromBody] UpdateContainerDto request)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // Edit is the only manager call awaited in this controller. The others return
                // synchronously.
                var response = await _containerManager.Edit(request, token.data, Request);
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Container/Edit");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize]
        [HttpGet("deletecontainer")]
        public async Task<GenericResponse<object>> Delete(int containerId)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // Deletion is reached through a GET request, keyed by containerId from the query
                // string.
                var response = _containerManager.Delete(containerId, token.data, Request);
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Container/Delete");
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
