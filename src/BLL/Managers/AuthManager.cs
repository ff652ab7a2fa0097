/*
 * Signs users in with e-mail and password or with an API key and hands back access tokens, and
 * serves the current user, password change, logout and resolving the caller's id. Password checks
 * go through HashingHelper against the stored hash and salt; tokens come from IUserManager for
 * password login and from ITokenHelper for API keys. Methods that act on the caller use
 * GetUserIdFromTokenAsync, which reads the "id" claim of the authenticated principal and requires
 * an active user. Each method returns a GenericResponse whose success stays false with a message
 * when refused.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Security.Hashing;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.User;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Managers
{
    public class AuthManager : IAuthManager
    {
        private readonly DashboardContext _context;
        private readonly IUserManager _userManager;
        private readonly IMapper _mapper;
        private readonly ITokenHelper _tokenHelper;

        public AuthManager(DashboardContext context, IUserManager userManager, IMapper mapper, ITokenHelper tokenHelper)
        {
            _context = context;
            _userManager = userManager;
            _mapper = mapper;
            _tokenHelper = tokenHelper;
        }

        public async Task<GenericResponse<AccessToken?>> LoginAsync(UserForLoginDto userForLoginDto, HttpRequest request)
        {
            var res = new GenericResponse<AccessToken?>();
            var email = (userForLoginDto.Email ?? "").ToLower();
            var user = await _context.Users.FirstOrDefaultAsync(u => u.USR_Email.ToLower() == email);
            // An unknown e-mail, an inactive user and a wrong password all get the same message.
            if (user == null || !user.USR_Status || !HashingHelper.VerifyPasswordHash(userForLoginDto.Password, user.USR_PasswordHash, user.USR_PasswordSalt))
            {
                res.message = "Kullanıcı adı veya şifre hatalı";
                return res;
            }

            res.data = _userManager.CreateAccessToken(user);
            res.success = true;
            return res;
        }

        /// <summary>
        /// A token for the key's owner that carries only the key's ApiKeyPermissions claims; a
        /// deleted, expired or unknown key, one without permissions, or an inactive owner, is refused.
        /// </summary>
        public async Task<GenericResponse<AccessToken?>> LoginWithApiKeyAsync(string apiKey, HttpRequest request)
        {
            var res = new GenericResponse<AccessToken?>();
            // The presented key is hashed and matched against APK_KeyHash, and only active keys
            // match.
            var hash = HashingHelper.HashApiKey(apiKey);
            var key = await _context.ApiKeys.Include(k => k.Claims).FirstOrDefaultAsync(k => k.APK_KeyHash == hash && k.APK_Status);
            // The owner is looked up only when a key was found, and must be active.
            var user = key == null ? null : await _context.Users.FirstOrDefaultAsync(u => u.USR_ID == key.APK_UserID && u.USR_Status);
            // A key left with no permission would give a token the AI endpoints treat as a user's own.
            if (key == null || user == null || key.APK_ExpiresAt <= DateTime.Now || key.Claims.Count == 0)
            {
                res.message = "Unauthorized: geçersiz veya süresi dolmuş API anahtarı";
                return res;
            }

            // Each claim becomes one "ApiKeyPermissions" claim holding the permission number as
            // text; permissions 1 and 3 give claims "1" and "3".
            res.data = _tokenHelper.CreateToken(user, key.Claims.Select(c => new Claim("ApiKeyPermissions", c.AKC_Permission.ToString())));
            res.success = true;
            return res;
        }

        public async Task<GenericResponse<UserDto?>> MeAsync(string token, HttpRequest request)
        {
            var res = new GenericResponse<UserDto?>();
            // The "id" claim is taken from the parsed token; if it is absent, id is null and no
            // user matches.
            var id = new JwtSecurityTokenHandler().ReadJwtToken(token).Claims.FirstOrDefault(c => c.Type == "id")?.Value;
            // The id is compared as text because the claim value is a string.
            var user = await _context.Users.FirstOrDefaultAsync(u => u.USR_ID.ToString() == id && u.USR_Status);
            if (user == null)
            {
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            res.data = _mapper.Map<UserDto>(user);
            res.success = true;
            return res;
        }

        public async Task<GenericResponse<AccessToken?>> ChangePasswordAsync(ChangePasswordRequest req, HttpRequest request)
        {
            var res = new GenericResponse<AccessToken?>();
            // The id comes from the signed-in principal, and GetUserIdFromTokenAsync has already
            // required an active user, so FirstAsync below expects the row.
            var userId = await GetUserIdFromTokenAsync(request);
            if (!userId.success)
            {
                res.message = userId.message;
                return res;
            }

            var user = await _context.Users.FirstAsync(u => u.USR_ID == userId.data);
            // The old password is checked first, so a wrong old password is reported even when the
            // new one is blank.
            if (!HashingHelper.VerifyPasswordHash(req.OldPassword, user.USR_PasswordHash, user.USR_PasswordSalt))
            {
                res.message = "Mevcut şifre hatalı";
                return res;
            }
            if (string.IsNullOrWhiteSpace(req.NewPassword))
            {
                res.message = "Yeni şifre boş olamaz";
                return res;
            }

            // A fresh salt and hash replace the old ones, and a new access token for the user is
            // returned.
            HashingHelper.CreatePasswordHash(req.NewPassword, out var hash, out var salt);
            user.USR_PasswordHash = hash;
            user.USR_PasswordSalt = salt;
            res.data = _userManager.CreateAccessToken(user);
            res.success = true;
            res.message = "Şifre değiştirildi";
            return res;
        }

        public async Task<GenericResponse<bool>> LogoutAsync(HttpRequest request)
        {
            var res = new GenericResponse<bool>();
            var userId = await GetUserIdFromTokenAsync(request);
            if (!userId.success)
            {
                res.message = userId.message;
                return res;
            }

            var user = await _context.Users.FirstAsync(u => u.USR_ID == userId.data);
            // Clearing the refresh token and its end date before saving means the stored refresh
            // token can no longer be matched.
            user.USR_RefreshToken = null;
            user.USR_RefreshTokenEndDate = null;
            await _context.SaveChangesAsync();
            res.success = res.data = true;
            return res;
        }

        public async Task<GenericResponse<int>> GetUserIdFromTokenAsync(HttpRequest request)
        {
            var res = new GenericResponse<int>();
            // Fails when the claim is missing or not an integer, or when no active user has that
            // id.
            if (int.TryParse(request.HttpContext.User.FindFirst("id")?.Value, out var id)
                && await _context.Users.AnyAsync(u => u.USR_ID == id && u.USR_Status))
            {
                res.data = id;
                res.success = true;
                return res;
            }

            res.message = "Kullanıcı bulunamadı";
            return res;
        }
    }
}
