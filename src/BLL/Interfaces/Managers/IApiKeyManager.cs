using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.DTO.ApiKey;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    /// <summary>API keys and their permissions; the changes are written to the audit log as the acting user.</summary>
    public interface IApiKeyManager
    {
        Task<GenericResponse<object>> GetAllAsync();
        Task<GenericResponse<object>> GetByIdAsync(int id);
        Task<GenericResponse<object>> GetByUserIdAsync(int userId);
        Task<GenericResponse<object>> GetPermissionsByApiKeyIdAsync(int apiKeyId);
        /// <summary>Every Enums.ApiKeyPermission with its description.</summary>
        Task<GenericResponse<object>> GetApiKeyPermissionListAsync();
        Task<GenericResponse<object>> AddAsync(ApiKeyDto dto, int userId, HttpRequest request);
        Task<GenericResponse<object>> UpdateAsync(ApiKeyDto dto, int userId, HttpRequest request);
        Task<GenericResponse<object>> DeleteAsync(int id, int userId, HttpRequest request);
        Task<GenericResponse<object>> AddClaimAsync(ApiKeyClaimDto dto, int userId, HttpRequest request);
        Task<GenericResponse<object>> DeleteClaimAsync(int claimId, int userId, HttpRequest request);
    }
}
