using Dashboard.Backend.BLL.DTO.Response;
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
    }
}
