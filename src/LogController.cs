/*
 * Serves read-only log queries over HTTP GET, each guarded by the same authorization policy, by
 * passing the query parameters straight to the injected log manager and returning its response
 * unchanged. When the manager throws, the exception is logged and a new response carrying only a
 * fixed error message is returned, so a manager failure reaches the caller as a message rather
 * than as an unhandled exception.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers;

[Route("[controller]/")]
[ApiController]
public class LogController : ControllerBase
{
    private readonly ILogger<LogController> _logger;
    private readonly ILogManager _logManager;

    public LogController(ILogger<LogController> logger, ILogManager logManager)
    {
        _logger = logger;
        _logManager = logManager;
    }

    [Authorize(Policy = "Permissions:300")]
    [HttpGet("getall")]
    public async Task<GenericResponse<object>> GetList()
    {
        // This response is only used on the catch path; a successful call returns the manager's
        // own response object.
        var res = new GenericResponse<object>();
        try
        {
            return await _logManager.GetLogsAsync();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Log/GetList");
            res.success = false;
            res.message = "Bir hata oluştu";
            return res;
        }
    }

    [Authorize(Policy = "Permissions:300")]
    [HttpGet("ListWithFilter")]
    public async Task<GenericResponse<object>> ListWithFilter(int page, int type, string date, string dateEnd, int itemCount = 30, int pageid = 0, int pcomid = 0)
    {
        var res = new GenericResponse<object>();
        try
        {
            return await _logManager.GetLogsWithFilter(page, type, date, dateEnd, itemCount, pageid, pcomid);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Log/ListWithFilter");
            res.message = "Bir hata oluştu";
            return res;
        }
    }

    [Authorize(Policy = "Permissions:300")]
    [HttpGet("getbyid")]
    public async Task<GenericResponse<object>> GetById(int id)
    {
        var res = new GenericResponse<object>();
        try
        {
            return await _logManager.GetByIdAsync(id);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Log/GetById");
            res.message = "Bir hata oluştu";
            return res;
        }
    }
}
