using System;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO;
using Dashboard.Backend.BLL.DTO.ApiKey;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.ApiKey;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers;

[Route("[controller]/")]
[ApiController]
public class ApiKeyController : ControllerBase
{
    private readonly ILogger<ApiKeyController> _logger;
    private readonly IApiKeyManager _apiKeyManager;
    private readonly IAuthManager _authManager;
    private readonly IApiKeyService _apiKeyService;

    public ApiKeyController(ILogger<ApiKeyController> logger, IApiKeyManager apiKeyManager, IAuthManager authManager, IApiKeyService apiKeyService)
    {
        _logger = logger;
        _apiKeyManager = apiKeyManager;
        _authManager = authManager;
        _apiKeyService = apiKeyService;
    }

    [HttpPost("create")]
    [Authorize("Permissions:1001")]
    public async Task<GenericResponse<object>> CreateApiKey([FromBody] CreateApiKeyDto dto)
    {
        var res = new GenericResponse<object>();
        var userRes = await _authManager.GetUserIdFromTokenAsync(Request);
        if (!userRes.success)
        {
            res.success = false;
            res.message = "Yetkisiz";
            return res;
        }

        return _apiKeyService.Issue(userRes.data, dto.Name, dto.ApiKeyPermissionIds, dto.ExpiresAt);
    }

    [HttpGet("getAll")]
    [Authorize("Permissions:1000")]
    public async Task<GenericResponse<object>> GetAll()
    {
        GenericResponse<object> response = new();
        try { return await _apiKeyManager.GetAllAsync(); }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/GetAll"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpGet("getById")]
    [Authorize("Permissions:1000")]
    public async Task<GenericResponse<object>> GetById(int id)
    {
        GenericResponse<object> response = new();
        try { return await _apiKeyManager.GetByIdAsync(id); }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/GetById"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpGet("getByUser")]
    [Authorize("Permissions:1000")]
    public async Task<GenericResponse<object>> GetByUser(int userId)
    {
        GenericResponse<object> response = new();
        try { return await _apiKeyManager.GetByUserIdAsync(userId); }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/GetByUser"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpPost("add")]
    [Authorize]
    public async Task<GenericResponse<object>> Add(ApiKeyDto dto)
    {
        GenericResponse<object> response = new();
        try
        {
            var userRes = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!userRes.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.AddAsync(dto, userRes.data, Request);
        }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/Add"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpPost("update")]
    [Authorize("Permissions:1002")]
    public async Task<GenericResponse<object>> Update(ApiKeyDto dto)
    {
        GenericResponse<object> response = new();
        try
        {
            var userRes = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!userRes.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.UpdateAsync(dto, userRes.data, Request);
        }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/Update"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpGet("delete")]
    [Authorize("Permissions:1002")]
    public async Task<GenericResponse<object>> Delete(int id)
    {
        GenericResponse<object> response = new();
        try
        {
            var userRes = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!userRes.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.DeleteAsync(id, userRes.data, Request);
        }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/Delete"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpGet("getPermissions")]
    [Authorize("Permissions:1000")]
    public async Task<GenericResponse<object>> GetPermissions(int apiKeyId)
    {
        GenericResponse<object> response = new();
        try { return await _apiKeyManager.GetPermissionsByApiKeyIdAsync(apiKeyId); }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/GetPermissions"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpGet("getApiKeyPermissions")]
    [Authorize("Permissions:1000")]
    public async Task<GenericResponse<object>> GetApiKeyPermissions()
    {
        GenericResponse<object> response = new();
        try { return await _apiKeyManager.GetApiKeyPermissionListAsync(); }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/GetApiKeyPermissions"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpPost("addClaim")]
    [Authorize]
    public async Task<GenericResponse<object>> AddClaim(ApiKeyClaimDto dto)
    {
        GenericResponse<object> response = new();
        try
        {
            var userRes = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!userRes.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.AddClaimAsync(dto, userRes.data, Request);
        }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/AddClaim"); response.message = "Bir hata oluştu."; return response; }
    }

    [HttpGet("deleteClaim")]
    [Authorize]
    public async Task<GenericResponse<object>> DeleteClaim(int claimId)
    {
        GenericResponse<object> response = new();
        try
        {
            var userRes = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!userRes.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.DeleteClaimAsync(claimId, userRes.data, Request);
        }
        catch (Exception e) { _logger.LogError(e, "Error in ApiKey/DeleteClaim"); response.message = "Bir hata oluştu."; return response; }
    }
}
