/*
 * Manages dashboard user accounts and issues their tokens. CreateAccessToken turns the user's role
 * names and the distinct operation claim ids of those roles into claims, has the token helper sign
 * them, then replaces the refresh token stored on the user, so each refresh token works for one
 * exchange only. The add, edit and delete methods check that the user exists or that the email is
 * free, save, and then write an audit log entry carrying the before and after UserDetailDto.
 */
using System.Security.Claims;
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Security;
using Dashboard.Backend.BLL.Security.Hashing;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    public class UserManager : IUserManager
    {
        /// <summary>
        /// End dates are stored in UTC and compared with DateTime.UtcNow on refresh.
        /// </summary>
        private static readonly TimeSpan RefreshTokenLifetime = TimeSpan.FromDays(7);

        private readonly DashboardContext _context;
        private readonly ITokenHelper _tokenHelper;
        private readonly IMapper _mapper;
        private readonly ILogService _logService;

        public UserManager(DashboardContext context, ITokenHelper tokenHelper, IMapper mapper, ILogService logService)
        {
            _context = context;
            _tokenHelper = tokenHelper;
            _mapper = mapper;
            _logService = logService;
        }

        public GenericResponse<string> RefreshToken(string refreshToken, out string? newRefreshToken)
        {
            var res = new GenericResponse<string>();
            newRefreshToken = null;

            // The refresh token is matched exactly; unknown, disabled and expired cases all get
            // the same Unauthorized answer. On success CreateAccessToken overwrites the stored
            // value, so a second use of the same token fails.
            var user = _context.Users.FirstOrDefault(u => u.USR_RefreshToken == refreshToken);
            if (user == null || !user.USR_Status || user.USR_RefreshTokenEndDate < DateTime.UtcNow)
            {
                res.message = "Unauthorized";
                return res;
            }

            var token = CreateAccessToken(user);
            newRefreshToken = token.RefreshYoken;
            res.data = token.Token;
            res.success = true;
            return res;
        }

        public AccessToken CreateAccessToken(User user)
        {
            // roleIds stays an unexecuted query, so both lookups below run it as a subquery. Each
            // query calls ToList before building Claim objects so the construction runs in memory,
            // not in SQL. Distinct keeps one permission claim per operation claim: roles 1 and 2
            // both granting claim 5 yield a single Permissions claim 5.
            var roleIds = _context.UserRoles.Where(r => r.UR_UserID == user.USR_ID).Select(r => r.UR_RoleID);
            var claims = _context.Roles.Where(r => roleIds.Contains(r.ROL_ID)).Select(r => r.ROL_Name).ToList()
                .Select(role => new Claim(ClaimTypes.Role, role)).ToList();
            claims.AddRange(_context.RoleOperationClaims.Where(c => roleIds.Contains(c.ROC_RoleID)).Select(c => c.ROC_OperationClaimID).Distinct().ToList()
                .Select(id => new Claim(PermissionPolicyProvider.ClaimType, id.ToString())));

            var token = _tokenHelper.CreateToken(user, claims);
            // Overwriting the stored token invalidates the previous one; the change is saved only
            // if user is tracked by this context, as the user found in RefreshToken is.
            token.RefreshYoken = _tokenHelper.CreateRefreshToken();
            user.USR_RefreshToken = token.RefreshYoken;
            user.USR_RefreshTokenEndDate = DateTime.UtcNow.Add(RefreshTokenLifetime);
            _context.SaveChanges();
            return token;
        }

        public GenericResponse<List<UserDto>> GetList(int currentUserId)
        {
            return new GenericResponse<List<UserDto>> { success = true, data = _mapper.Map<List<UserDto>>(_context.Users.OrderBy(u => u.USR_ID).ToList()) };
        }

        public GenericResponse<List<ClaimDto>> GetClaimList(int currentUserId)
        {
            var claims = _context.OperationClaims.OrderBy(c => c.OC_ID).Select(c => new ClaimDto { Id = c.OC_ID, Name = c.OC_Name }).ToList();
            return new GenericResponse<List<ClaimDto>> { success = true, data = claims };
        }

        public async Task<GenericResponse<UserDetailDto>> GetUserByIdAsync(int id, int currentUserId)
        {
            var res = new GenericResponse<UserDetailDto>();
            // UserRoles is loaded so the map can fill RoleIds.
            var user = await _context.Users.Include(u => u.UserRoles).FirstOrDefaultAsync(u => u.USR_ID == id);
            if (user == null)
            {
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            res.data = _mapper.Map<UserDetailDto>(user);
            res.success = true;
            return res;
        }

        public async Task<GenericResponse<object>> AddUserAsync(UserAddRequest request, int currentUserId, HttpRequest httpRequest)
        {
            var res = new GenericResponse<object>();
            if (string.IsNullOrWhiteSpace(request.Email) || string.IsNullOrWhiteSpace(request.Password))
            {
                res.message = "E-posta ve şifre boş olamaz";
                return res;
            }
            // Id 0 excludes no one as long as ids are positive, so every user's email is checked.
            if (await EmailInUse(request.Email, 0))
            {
                res.message = "Bu e-posta adresi zaten kullanılıyor";
                return res;
            }

            HashingHelper.CreatePasswordHash(request.Password, out var hash, out var salt);
            var user = new User
            {
                USR_Email = request.Email,
                USR_PasswordHash = hash,
                USR_PasswordSalt = salt,
                USR_Status = true,
                USR_Type = request.Type,
                USR_UsePublish = request.UsePublish,
                USR_Pages = request.Pages,
                UserRoles = RolesOf(request.RoleIds)
            };
            _context.Users.Add(user);
            await _context.SaveChangesAsync();

            // Logged after SaveChangesAsync so USR_ID is set; the mapped DTO ignores Password, so
            // the plain password never reaches the log.
            _logService.AddLog(currentUserId.ToString(), "USR_USER", "ADD", user.USR_ID, true, LogType.Insert, GenericHelper.GetIPAddress(httpRequest), null, _mapper.Map<UserDetailDto>(user));
            res.success = true;
            res.data = user.USR_ID;
            return res;
        }

        public async Task<GenericResponse<object>> EditUserAsync(UserDetailDto userDto, int currentUserId, HttpRequest httpRequest)
        {
            var res = new GenericResponse<object>();
            var user = await _context.Users.Include(u => u.UserRoles).FirstOrDefaultAsync(u => u.USR_ID == userDto.Id);
            if (user == null)
            {
                res.message = "Kullanıcı bulunamadı";
                return res;
            }
            // A blank email is rejected with the same message as a duplicate one.
            if (string.IsNullOrWhiteSpace(userDto.Email) || await EmailInUse(userDto.Email, user.USR_ID))
            {
                res.message = "Bu e-posta adresi zaten kullanılıyor";
                return res;
            }

            // Taken before any change, as the log's old value.
            var old = _mapper.Map<UserDetailDto>(user);
            user.USR_Email = userDto.Email;
            user.USR_Status = userDto.Status;
            user.USR_Type = userDto.Type;
            user.USR_UsePublish = userDto.UsePublish;
            user.USR_Pages = userDto.Pages;
            // A blank password keeps the current hash and salt.
            if (!string.IsNullOrWhiteSpace(userDto.Password))
            {
                HashingHelper.CreatePasswordHash(userDto.Password, out var hash, out var salt);
                user.USR_PasswordHash = hash;
                user.USR_PasswordSalt = salt;
            }
            // Null RoleIds leaves the roles untouched, while an empty list removes them all, since
            // RolesOf returns no rows for it.
            if (userDto.RoleIds != null)
            {
                _context.UserRoles.RemoveRange(user.UserRoles);
                user.UserRoles = RolesOf(userDto.RoleIds);
            }
            await _context.SaveChangesAsync();

            _logService.AddLog(currentUserId.ToString(), "USR_USER", "EDIT", user.USR_ID, true, LogType.Update, GenericHelper.GetIPAddress(httpRequest), old, _mapper.Map<UserDetailDto>(user));
            res.success = true;
            res.data = user.USR_ID;
            return res;
        }

        public async Task<GenericResponse<object>> DeleteUserAsync(int userId, int currentUserId, HttpRequest httpRequest)
        {
            var res = new GenericResponse<object>();
            var user = await _context.Users.Include(u => u.UserRoles).FirstOrDefaultAsync(u => u.USR_ID == userId);
            if (user == null)
            {
                res.message = "Kullanıcı bulunamadı";
                return res;
            }

            var old = _mapper.Map<UserDetailDto>(user);
            // The user's role rows are removed together with the user in one save.
            _context.UserRoles.RemoveRange(user.UserRoles);
            _context.Users.Remove(user);
            await _context.SaveChangesAsync();

            _logService.AddLog(currentUserId.ToString(), "USR_USER", "DELETE", userId, true, LogType.Delete, GenericHelper.GetIPAddress(httpRequest), old);
            res.success = true;
            res.data = userId;
            return res;
        }

        /// <summary>
        /// Both sides are lowercased, so emails differing only in case collide; exceptUserId lets
        /// an edited user keep their own address.
        /// </summary>
        private Task<bool> EmailInUse(string email, int exceptUserId)
        {
            var lower = email.ToLower();
            return _context.Users.AnyAsync(u => u.USR_Email.ToLower() == lower && u.USR_ID != exceptUserId);
        }

        /// <summary>
        /// Null means no roles. Only ids of existing roles survive, one row per role: [3, 3, 9]
        /// with no role 9 gives one UserRole for role 3.
        /// </summary>
        private List<UserRole> RolesOf(List<int>? roleIds)
        {
            var ids = roleIds ?? new List<int>();
            return _context.Roles.Where(r => ids.Contains(r.ROL_ID)).Select(r => new UserRole { UR_RoleID = r.ROL_ID }).ToList();
        }
    }
}
