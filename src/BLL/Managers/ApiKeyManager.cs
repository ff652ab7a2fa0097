/*
 * Manages API keys and their permission claims through the database context: reads, issuing,
 * updating, soft deleting, and adding or removing single claims. Every read of keys goes through
 * the Keys projection, so a key whose APK_Status is false drops out of listings and lookups.
 * Issuing is handed to IApiKeyService. The other writes change tracked entities, save, and then
 * log with the caller's user id and IP address. Results are GenericResponse<object>; on refusal
 * success stays false and a message is set.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO.ApiKey;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Managers
{
    public class ApiKeyManager : IApiKeyManager
    {
        private const string NotFound = "API anahtarı bulunamadı";
        private readonly DashboardContext _context;
        private readonly IApiKeyService _apiKeyService;
        private readonly ILogService _logService;

        public ApiKeyManager(DashboardContext context, IApiKeyService apiKeyService, ILogService logService)
        {
            _context = context;
            _apiKeyService = apiKeyService;
            _logService = logService;
        }

        /// <summary>
        /// Only active keys, projected to ApiKeyDto with their permission numbers gathered from the
        /// claims; GetAll, GetById, GetByUserId and the "old" snapshot in UpdateAsync all read
        /// through this.
        /// </summary>
        private IQueryable<ApiKeyDto> Keys => _context.ApiKeys.Where(k => k.APK_Status).Select(k => new ApiKeyDto
        {
            Id = k.APK_ID,
            UserId = k.APK_UserID,
            Name = k.APK_Name,
            ExpiresAt = k.APK_ExpiresAt,
            CreateDate = k.APK_CreateDate,
            PermissionIds = k.Claims.Select(c => c.AKC_Permission).ToList()
        });

        /// <summary>
        /// Success response carrying data; refusals elsewhere build a response with only a message,
        /// so success keeps its default false.
        /// </summary>
        private static GenericResponse<object> Ok(object data) => new() { success = true, data = data };

        public async Task<GenericResponse<object>> GetAllAsync() => Ok(await Keys.ToListAsync());

        public async Task<GenericResponse<object>> GetByIdAsync(int id)
        {
            var key = await Keys.FirstOrDefaultAsync(k => k.Id == id);
            return key == null ? new GenericResponse<object> { message = NotFound } : Ok(key);
        }

        public async Task<GenericResponse<object>> GetByUserIdAsync(int userId) => Ok(await Keys.Where(k => k.UserId == userId).ToListAsync());

        public async Task<GenericResponse<object>> GetPermissionsByApiKeyIdAsync(int apiKeyId)
        {
            // Claims are read by key id alone without checking APK_Status, so a soft-deleted key's
            // claims are still listed.
            var claims = await _context.ApiKeyClaims.Where(c => c.AKC_ApiKeyID == apiKeyId).ToListAsync();
            // Each claim is shown with its id, its numeric permission and the description of that
            // ApiKeyPermission value.
            return Ok(claims.Select(c => new { id = c.AKC_ID, permission = c.AKC_Permission, name = ((ApiKeyPermission)c.AKC_Permission).GetDescription() }).ToList());
        }

        public Task<GenericResponse<object>> GetApiKeyPermissionListAsync()
        {
            // Lists every ApiKeyPermission value with its number, its enum name and its
            // description, so clients can offer the choices.
            return Task.FromResult(Ok(Enum.GetValues<ApiKeyPermission>().Select(p => new { id = (int)p, key = p.ToString(), name = p.GetDescription() }).ToList()));
        }

        public Task<GenericResponse<object>> AddAsync(ApiKeyDto dto, int userId, HttpRequest request)
        {
            // The owner is dto.UserId when given, otherwise the calling user; the service's
            // response is passed back unchanged.
            var issued = _apiKeyService.Issue(dto.UserId ?? userId, dto.Name, dto.PermissionIds, dto.ExpiresAt);
            if (issued.success)
            {
                // Logged only when issuing succeeded, and the log holds the request fields, not
                // the issued key.
                _logService.AddLog(userId.ToString(), "APK_API_KEY", "ADD", null, true, LogType.Insert, GenericHelper.GetIPAddress(request), null, new { dto.UserId, dto.Name, dto.PermissionIds, dto.ExpiresAt });
            }
            return Task.FromResult(issued);
        }

        public async Task<GenericResponse<object>> UpdateAsync(ApiKeyDto dto, int userId, HttpRequest request)
        {
            var key = await _context.ApiKeys.Include(k => k.Claims).FirstOrDefaultAsync(k => k.APK_ID == dto.Id && k.APK_Status);
            if (key == null)
            {
                return new GenericResponse<object> { message = NotFound };
            }
            // Any permission number that is not an ApiKeyPermission value refuses the whole update
            // before anything is changed.
            if (dto.PermissionIds != null && dto.PermissionIds.Any(p => !Enum.IsDefined(typeof(ApiKeyPermission), p)))
            {
                return new GenericResponse<object> { message = "Geçersiz yetki" };
            }

            // Snapshot for the log, read through the projection before any field is assigned or
            // saved.
            var old = await Keys.FirstAsync(k => k.Id == dto.Id);
            // A blank name keeps the current name, while ExpiresAt is always overwritten with the
            // request's value.
            key.APK_Name = string.IsNullOrWhiteSpace(dto.Name) ? key.APK_Name : dto.Name;
            key.APK_ExpiresAt = dto.ExpiresAt;
            // Null PermissionIds leaves the claims as they are; an empty list removes them all,
            // and AuthManager then refuses the key at login.
            if (dto.PermissionIds != null)
            {
                _context.ApiKeyClaims.RemoveRange(key.Claims);
                // Distinct collapses repeats, so [2, 2, 5] stores two claims, 2 and 5.
                key.Claims = dto.PermissionIds.Distinct().Select(p => new ApiKeyClaim { AKC_Permission = p }).ToList();
            }
            await _context.SaveChangesAsync();

            _logService.AddLog(userId.ToString(), "APK_API_KEY", "EDIT", key.APK_ID, true, LogType.Update, GenericHelper.GetIPAddress(request), old, dto);
            // The reply is read back through GetByIdAsync, so it shows the saved name, expiry and
            // permissions.
            return await GetByIdAsync(key.APK_ID);
        }

        public async Task<GenericResponse<object>> DeleteAsync(int id, int userId, HttpRequest request)
        {
            var key = await _context.ApiKeys.FirstOrDefaultAsync(k => k.APK_ID == id && k.APK_Status);
            if (key == null)
            {
                return new GenericResponse<object> { message = NotFound };
            }
            // Soft delete: the row and its claims stay, but the key no longer matches Keys or API
            // key login, which both require APK_Status.
            key.APK_Status = false;
            await _context.SaveChangesAsync();

            _logService.AddLog(userId.ToString(), "APK_API_KEY", "DELETE", id, true, LogType.Delete, GenericHelper.GetIPAddress(request));
            return new GenericResponse<object> { success = true, message = "API anahtarı silindi" };
        }

        public async Task<GenericResponse<object>> AddClaimAsync(ApiKeyClaimDto dto, int userId, HttpRequest request)
        {
            // Checked in order: the key is active, the permission is defined, and the key does not
            // already hold it; the first failure decides the message.
            if (!await _context.ApiKeys.AnyAsync(k => k.APK_ID == dto.ApiKeyId && k.APK_Status))
            {
                return new GenericResponse<object> { message = NotFound };
            }
            if (!Enum.IsDefined(typeof(ApiKeyPermission), dto.Permission))
            {
                return new GenericResponse<object> { message = "Geçersiz yetki" };
            }
            if (await _context.ApiKeyClaims.AnyAsync(c => c.AKC_ApiKeyID == dto.ApiKeyId && c.AKC_Permission == dto.Permission))
            {
                return new GenericResponse<object> { message = "Anahtar bu yetkiye zaten sahip" };
            }

            var claim = new ApiKeyClaim { AKC_ApiKeyID = dto.ApiKeyId, AKC_Permission = dto.Permission };
            _context.ApiKeyClaims.Add(claim);
            await _context.SaveChangesAsync();

            _logService.AddLog(userId.ToString(), "AKC_API_KEY_CLAIM", "ADD", claim.AKC_ID, true, LogType.Insert, GenericHelper.GetIPAddress(request), null, dto);
            // The claim id is read after SaveChangesAsync, once the store has assigned it.
            return Ok(claim.AKC_ID);
        }

        public async Task<GenericResponse<object>> DeleteClaimAsync(int claimId, int userId, HttpRequest request)
        {
            // Looked up by claim id only; the owning key's status is not checked.
            var claim = await _context.ApiKeyClaims.FirstOrDefaultAsync(c => c.AKC_ID == claimId);
            if (claim == null)
            {
                return new GenericResponse<object> { message = "Yetki bulunamadı" };
            }
            _context.ApiKeyClaims.Remove(claim);
            await _context.SaveChangesAsync();

            // The removed claim is logged as the "before" value.
            _logService.AddLog(userId.ToString(), "AKC_API_KEY_CLAIM", "DELETE", claimId, true, LogType.Delete, GenericHelper.GetIPAddress(request), claim);
            return new GenericResponse<object> { success = true, message = "Yetki silindi" };
        }
    }
}
