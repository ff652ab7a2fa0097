/*
 * Exposes one endpoint, ComponentType/getall, which returns the manager's list of component types
 * unchanged. It needs only an authenticated caller, with no named permission policy. Exceptions
 * are logged as critical and become a failure response with a generic message.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.DAL.DTO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class ComponentTypeController : ControllerBase
    {
        private readonly IComponentTypeManager _componentTypeManager;
        private readonly ILogger<ComponentTypeController> _logger;
        public ComponentTypeController(IComponentTypeManager componentTypeManager, ILogger<ComponentTypeController> logger)
        {
            _componentTypeManager = componentTypeManager;
            _logger = logger;
        }

        /// <summary>
        /// Plain [Authorize] with no policy, unlike the permission-numbered component actions. Any
        /// signed-in user can read the type list.
        /// </summary>
        [Authorize]
        [HttpGet("getall")]
        public GenericResponse<List<ComponentTypeDto>> GetList()
        {
            GenericResponse<List<ComponentTypeDto>> res = new GenericResponse<List<ComponentTypeDto>>();
            try
            {
                var response = _componentTypeManager.GetAll();
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in ComponentType/GetAll");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
