using Dashboard.Backend.BLL.DTO.Response;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IApiKeyService
    {
        /// <summary>
        /// Creates a key for the user with the permissions (Enums.ApiKeyPermission values); the
        /// answer holds the plain key, which is shown only this once.
        /// </summary>
        GenericResponse<object> Issue(int userId, string name, List<int> permissionIds, DateTime? expiresAt);
    }
}
