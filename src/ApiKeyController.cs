/*
 * Exposes HTTP endpoints for issuing, listing, editing and deleting API keys and their permission
 * claims, each guarded by a "Permissions:..." authorization policy. Read endpoints forward
 * straight to the API key manager and return its response. Write endpoints first resolve the
 * calling user's id from the request token through the auth manager, then pass that id and the
 * request to the manager. CreateApiKey goes through the API key service instead of the manager.
 * Every endpoint other than CreateApiKey catches exceptions, logs them under an "ApiKey/<action>"
 * label and returns a response carrying only a generic message.
 */
using Dashboard.Backend.BLL.DTO.ApiKey;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.ApiKey;
using IAuthManager = Dashboard.Backend.BLL.Interfaces.Managers.IAuthManager;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Dashboard.Backend.Controllers;

[Route("[controller]/")]
[ApiController]
public class ApiKeyController : ControllerBase
{
    private readonly ILogger<ApiKeyController> _logger;
    /// <summary>
    /// Handles every operation here except issuing a new key.
    /// </summary>
    private readonly IApiKeyManager _apiKeyManager;
    /// <summary>
    /// Used only to turn the request's token into the acting user's id before write operations.
    /// </summary>
    private readonly IAuthManager _authManager;
    /// <summary>
    /// Used only by CreateApiKey.
    /// </summary>
    private readonly IApiKeyService _apiKeyService;

    public ApiKeyController(
        ILogger<ApiKeyController> logger,
        IApiKeyManager apiKeyManager,
        IAuthManager authManager,
        IApiKeyService apiKeyService)
    {
        _logger = logger;
        _apiKeyManager = apiKeyManager;
        _authManager = authManager;
        _apiKeyService = apiKeyService;
    }

    /// <summary>
    /// Unlike the other endpoints, this one has no try/catch, so exceptions from the auth manager
    /// or the service are not turned into a response here.
    /// </summary>
    [Route("create")]
    [HttpPost]
    [Authorize(Policy = "Permissions:1001")]
    public async Task<GenericResponse<object>> CreateApiKey([FromBody] CreateApiKeyDto dto)
    {
        var res = new GenericResponse<object>();

        // The user id comes from the request token, not from the body, so a caller cannot issue a
        // key on another user's behalf through the DTO.
        var userIdResult = await _authManager.GetUserIdFromTokenAsync(Request);
        // Stops before the service is called, returning success false and an unauthorized message.
        if (!userIdResult.success)
        {
            res.success = false;
            res.message = "Yetkisiz";
            return res;
        }

        // The name, the selected permission ids and the optional expiry from the body are passed
        // with the user id; the service's response is returned unchanged.
        return _apiKeyService.Issue(userIdResult.data, dto.Name, dto.ApiKeyPermissionIds, dto.ExpiresAt);
    }

    /// <summary>
    /// Tüm Api Key'leri getirir. Metot yetkisi: Api Key listeleme (ApiKeyPermission.GetAll = 1000).
    /// </summary>
    [Route("getAll")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1000")]
    public async Task<GenericResponse<object>> GetAll()
    {
        // This object is only returned from the catch block; on success the manager's own response
        // is returned.
        var response = new GenericResponse<object>();

        try
        {
            return await _apiKeyManager.GetAllAsync();
        }
        catch (Exception ex)
        {
            // The log label names the endpoint so failures can be told apart in the logs.
            _logger.LogError(ex, "Error in ApiKey/GetAll");
            // Only the message is set, so success keeps whatever default GenericResponse gives it.
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Id'ye göre Api Key getirir. Metot yetkisi: Api Key listeleme (ApiKeyPermission.GetAll = 1000).
    /// </summary>
    [Route("getById")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1000")]
    public async Task<GenericResponse<object>> GetById(int id)
    {
        var response = new GenericResponse<object>();

        try
        {
            return await _apiKeyManager.GetByIdAsync(id);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/GetById");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Kullanıcıya göre Api Key'leri getirir. Metot yetkisi: Api Key listeleme (ApiKeyPermission.GetAll = 1000).
    /// </summary>
    [Route("getByUser")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1000")]
    public async Task<GenericResponse<object>> GetByUser(int userId)
    {
        var response = new GenericResponse<object>();

        try
        {
            return await _apiKeyManager.GetByUserIdAsync(userId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/GetByUser");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Yeni Api Key ekler. Metot yetkisi: Api Key ekleme (ApiKeyPermission.Add = 1001).
    /// </summary>
    [Route("add")]
    [HttpPost]
    [Authorize(Policy = "Permissions:1001")]
    public async Task<GenericResponse<object>> Add(ApiKeyDto dto)
    {
        var response = new GenericResponse<object>();

        try
        {
            // Resolving the acting user is inside the try block, so a failure in the auth manager
            // is logged and answered with the generic message.
            var userIdResult = await _authManager.GetUserIdFromTokenAsync(Request);

            if (!userIdResult.success)
            {
                // The manager is never called when the user cannot be resolved; only the message
                // is set on the returned response.
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            // The Request is passed on as well as the user id, so the manager can read request
            // details itself.
            return await _apiKeyManager.AddAsync(dto, userIdResult.data, Request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/Add");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Api Key bilgilerini günceller. Metot yetkisi: Api Key güncelleme (ApiKeyPermission.Update = 1002).
    /// </summary>
    [Route("update")]
    [HttpPost]
    [Authorize(Policy = "Permissions:1002")]
    public async Task<GenericResponse<object>> Update(ApiKeyDto dto)
    {
        var response = new GenericResponse<object>();

        try
        {
            var userIdResult = await _authManager.GetUserIdFromTokenAsync(Request);

            if (!userIdResult.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            // Update reuses ApiKeyDto; which key is changed is decided by the manager from the
            // DTO.
            return await _apiKeyManager.UpdateAsync(dto, userIdResult.data, Request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/Update");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Api Key siler. Metot yetkisi: Permissions:1002.
    /// </summary>
    [Route("delete")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1002")]
    public async Task<GenericResponse<object>> Delete(int id)
    {
        var response = new GenericResponse<object>();

        try
        {
            var userIdResult = await _authManager.GetUserIdFromTokenAsync(Request);

            if (!userIdResult.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.DeleteAsync(id, userIdResult.data, Request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/Delete");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Bir Api Key'in yetkilerini getirir. Metot yetkisi: Api Key listeleme (ApiKeyPermission.GetAll = 1000).
    /// </summary>
    [Route("getPermissions")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1000")]
    public async Task<GenericResponse<object>> GetPermissions(int apiKeyId)
    {
        var response = new GenericResponse<object>();

        try
        {
            // Returns the claims attached to one key, while GetApiKeyPermissions returns the full
            // list of permissions that can be assigned.
            return await _apiKeyManager.GetPermissionsByApiKeyIdAsync(apiKeyId);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/GetPermissions");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Api Key permission listesini getirir. Metot yetkisi: Api Key listeleme (ApiKeyPermission.GetAll = 1000).
    /// </summary>
    [Route("getApiKeyPermissions")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1000")]
    public async Task<GenericResponse<object>> GetApiKeyPermissions()
    {
        var response = new GenericResponse<object>();

        try
        {
            return await _apiKeyManager.GetApiKeyPermissionListAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/GetApiKeyPermissions");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Api Key'e yetki claim'i ekler. Metot yetkisi: Api Key güncelleme (ApiKeyPermission.Update = 1002).
    /// </summary>
    [Route("addClaim")]
    [HttpPost]
    [Authorize(Policy = "Permissions:1002")]
    public async Task<GenericResponse<object>> AddClaim(ApiKeyClaimDto dto)
    {
        var response = new GenericResponse<object>();

        try
        {
            var userIdResult = await _authManager.GetUserIdFromTokenAsync(Request);

            if (!userIdResult.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            // The claim DTO comes from the body and is forwarded unchanged with the acting user
            // and the request.
            return await _apiKeyManager.AddClaimAsync(dto, userIdResult.data, Request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/AddClaim");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }

    /// <summary>
    /// Api Key'den yetki claim'i kaldırır. Metot yetkisi: Api Key güncelleme (ApiKeyPermission.Update = 1002).
    /// </summary>
    [Route("deleteClaim")]
    [HttpGet]
    [Authorize(Policy = "Permissions:1002")]
    public async Task<GenericResponse<object>> DeleteClaim(int claimId)
    {
        // Removes a single claim by its own id, not by the key id.
        var response = new GenericResponse<object>();

        try
        {
            var userIdResult = await _authManager.GetUserIdFromTokenAsync(Request);

            if (!userIdResult.success)
            {
                response.message = "Kullanıcı bulunamadı.";
                return response;
            }

            return await _apiKeyManager.DeleteClaimAsync(claimId, userIdResult.data, Request);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error in ApiKey/DeleteClaim");
            response.message = "Bir hata oluştu.";
            return response;
        }
    }
}
