using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IUserManager
    {
        /// <summary>
        /// A new access token for a valid refresh token, which is rotated; message "Unauthorized"
        /// for an unknown or expired one.
        /// </summary>
        GenericResponse<string> RefreshToken(string refreshToken, out string? newRefreshToken);

        /// <summary>
        /// An access token with the user's roles and permissions, and a new refresh token that
        /// replaces the stored one.
        /// </summary>
        AccessToken CreateAccessToken(User user);

        GenericResponse<List<UserDto>> GetList(int currentUserId);
        GenericResponse<List<ClaimDto>> GetClaimList(int currentUserId);
        Task<GenericResponse<UserDetailDto>> GetUserByIdAsync(int id, int currentUserId);
        Task<GenericResponse<object>> AddUserAsync(UserAddRequest request, int currentUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> EditUserAsync(UserDetailDto userDto, int currentUserId, HttpRequest httpRequest);
        Task<GenericResponse<object>> DeleteUserAsync(int userId, int currentUserId, HttpRequest httpRequest);
    }
}
