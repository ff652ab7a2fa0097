/*
 * Authentication operations: password login, API-key login and password change each answer an
 * AccessToken inside a GenericResponse, while Me reads a user from a token and Logout and the
 * user-id lookup work from the HTTP request alone; every member is asynchronous.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.DTO.User;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IAuthManager
    {
        Task<GenericResponse<AccessToken?>> LoginAsync(UserForLoginDto userForLoginDto, HttpRequest request);
        Task<GenericResponse<AccessToken?>> LoginWithApiKeyAsync(string apiKey, HttpRequest request);
        Task<GenericResponse<UserDto?>> MeAsync(string token, HttpRequest request);
        Task<GenericResponse<AccessToken?>> ChangePasswordAsync(ChangePasswordRequest req, HttpRequest request);
        Task<GenericResponse<bool>> LogoutAsync(HttpRequest request);
        Task<GenericResponse<int>> GetUserIdFromTokenAsync(HttpRequest request);
    }
}
