/*
 * Issues API keys for a user. After the name, permission and user checks, a random key is
 * generated, only its SHA-256 hash is stored with one claim row per permission, and the plain key
 * is returned once.
 */
using System.Security.Cryptography;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Security.Hashing;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.BLL.Services
{
    public class ApiKeyService : IApiKeyService
    {
        private readonly DashboardContext _context;

        public ApiKeyService(DashboardContext context)
        {
            _context = context;
        }

        public GenericResponse<object> Issue(int userId, string name, List<int> permissionIds, DateTime? expiresAt)
        {
            // Null becomes an empty list and is then rejected; duplicates collapse, so [2, 2, 5]
            // stores two claims. Every id must be an ApiKeyPermission value.
            var permissions = (permissionIds ?? new List<int>()).Distinct().ToList();
            if (string.IsNullOrWhiteSpace(name))
            {
                return new GenericResponse<object> { message = "Anahtar adı gerekli" };
            }
            if (permissions.Count == 0 || permissions.Any(p => !Enum.IsDefined(typeof(ApiKeyPermission), p)))
            {
                return new GenericResponse<object> { message = "Geçersiz yetki" };
            }
            if (!_context.Users.Any(u => u.USR_ID == userId))
            {
                return new GenericResponse<object> { message = "Kullanıcı bulunamadı." };
            }

            // dk_ plus 64 lowercase hex digits from 32 random bytes; the stored hash covers the
            // whole string, prefix included.
            var plainKey = "dk_" + Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            var apiKey = new ApiKey
            {
                APK_UserID = userId,
                APK_Name = name,
                APK_KeyHash = HashingHelper.HashApiKey(plainKey),
                APK_CreateDate = DateTime.Now,
                APK_ExpiresAt = expiresAt,
                APK_Status = true,
                Claims = permissions.Select(p => new ApiKeyClaim { AKC_Permission = p }).ToList()
            };
            _context.ApiKeys.Add(apiKey);
            _context.SaveChanges();
            // APK_ID is set by SaveChanges; the plain key is not stored anywhere.
            return new GenericResponse<object> { success = true, message = "Anahtar yalnızca bu kez gösterilir", data = new { id = apiKey.APK_ID, key = plainKey } };
        }
    }
}
