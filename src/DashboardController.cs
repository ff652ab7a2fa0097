/*
 * Serves Dashboard/info, which returns whatever summary object the dashboard manager builds.
 * Exceptions are logged at Error level, unlike the other controllers' Critical, and are turned
 * into a response with a generic message.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Resource;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers
{

    [Route("[controller]/")]
    [ApiController]
    public class DashboardController : ControllerBase
    {
        private readonly IDashboardManager _dashboardManager;
        private readonly ILogger<DashboardController> _logger;
        public DashboardController(IDashboardManager dashboardManager, ILogger<DashboardController> logger)
        {
            _dashboardManager = dashboardManager;
            _logger = logger;
        }

        /// <summary>
        /// No authorization attribute is declared on this action or on its class.
        /// </summary>
        [HttpGet("info")]
        public async Task<GenericResponse<object>> GetDashboardInfos()
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var response = await _dashboardManager.GetDashboardInfos();
                return response;
            }
            catch (Exception ex)
            {
                // The catch sets only message on a freshly built response, so none of the
                // manager's data reaches the client on failure.
                _logger.LogError(ex, "Error in Dashboard/GetDashboardInfos");
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
