/*
 * Serves authentication endpoints. Interactive login checks a captcha and sets the refresh token
 * as an HttpOnly cookie. A server-to-server sync login accepts only one configured username and
 * counts failures per IP and email. Other endpoints cover API-key login from an X-Api-Key header,
 * current-user lookup from the bearer token, cookie-based token refresh with rotation, password
 * change and logout. Credential checks are done by the auth and user managers, while the
 * controller handles captcha, cookies and sync-login throttling. The throttling dictionary is
 * static, so it is shared by every controller instance in the process and starts empty after a
 * restart. Most endpoints log exceptions and return a generic failure instead of throwing.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.DAL.DTO.User;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Net;
using System.Collections.Concurrent;
using Microsoft.Net.Http.Headers;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class AuthController : ControllerBase
    {
        private IMapper _mapper;
        private readonly ILogger<AuthController> _logger;
        private readonly ICaptchaManager _captchaManager;
        private readonly IAuthManager _authManager;
        private readonly IUserManager _userManager;
        private readonly ILogManager _logManager;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly BLL.Interfaces.Services.ISettingService _settingService;
        /// <summary>
        /// Supplies NextCmsUsername, the only email sync-login accepts; it is read again on every
        /// sync-login call.
        /// </summary>
        private readonly Dashboard.Backend.BLL.Interfaces.Services.IRemoteServerSettingsProvider _remoteServerSettingsProvider;

        // /sync-login uç noktası anonimdir.
        // Tahmin saldırılarına karşı basit bir in-memory IP+email kilitleme uygulanır:
        // 5 başarısız denemeden sonra 15 dk süreyle kilitli kalır.
        private static readonly ConcurrentDictionary<string, SyncLoginAttempt> _syncLoginAttempts = new();
        /// <summary>
        /// Also used as the length of the failure-counting window in RegisterSyncLoginFailure, so a
        /// lock and a counting window last equally long.
        /// </summary>
        private static readonly TimeSpan SyncLoginLockout = TimeSpan.FromMinutes(15);
        private const int SyncLoginMaxFailedAttempts = 5;

        /// <summary>
        /// Mutable per-key state; RegisterSyncLoginFailure changes its fields while holding a lock
        /// on the entry itself.
        /// </summary>
        private sealed class SyncLoginAttempt
        {
            public int Failures;
            public DateTime WindowStartUtc;
            /// <summary>
            /// Null means never locked; a past value means an expired lock, and SyncLogin treats
            /// both the same because the comparison with now is false.
            /// </summary>
            public DateTime? LockedUntilUtc;
        }
        public AuthController(
            IMapper mapper,
            ICaptchaManager captchaManager,
            IAuthManager authManager,
            ILogger<AuthController> logger,
            ILogManager logManager,
            IUserManager userManager,
            Microsoft.Extensions.Configuration.IConfiguration configuration,
            BLL.Interfaces.Services.ISettingService settingService,
            Dashboard.Backend.BLL.Interfaces.Services.IRemoteServerSettingsProvider remoteServerSettingsProvider)
        {
            _mapper = mapper;
            _captchaManager = captchaManager;
            _authManager = authManager;
            _logger = logger;
            _logManager = logManager;
            _userManager = userManager;
            _configuration = configuration;
            _settingService = settingService;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
        }

        /// <summary>
        /// SameSite None lets browsers send the cookie on cross-site requests, and browsers accept
        /// SameSite None only together with Secure. A null expiry gives a session cookie, and
        /// Logout passes null so the deletion carries the same attributes.
        /// </summary>
        private static CookieOptions RefreshTokenCookieOptions(DateTime? expires = null)
        {
            // Cross-origin fetch from the dashboard SPA to the API: the cookie must be
            // sent on cross-site requests.
            return new CookieOptions
            {
                HttpOnly = true,
                Secure = true,
                SameSite = Microsoft.AspNetCore.Http.SameSiteMode.None,
                Expires = expires is null ? null : new DateTimeOffset(expires.Value)
            };
        }

        [HttpPost("login")]
        public async Task<GenericResponse<BLL.Security.Jwt.AccessToken?>> Login(UserForLoginDto userForLoginDto)
        {
            GenericResponse<BLL.Security.Jwt.AccessToken?> res = new();

            try
            {
                // The captcha is checked before any credentials, so a failed captcha never reaches
                // the auth manager.
                var captchaResult = _captchaManager.Control(userForLoginDto.Recaptcha);

                if (!captchaResult.success)
                {
                    res.success = false;
                    res.message = "Captcha doğrulama hatası";
                    return res;
                }

                var result = await _authManager.LoginAsync(userForLoginDto, Request);

                // The manager's failure result is returned unchanged so the client sees its
                // message; the email and reason are only logged.
                if (!result.success || result.data == null)
                {
                    _logger.LogWarning(
                        "Auth/Login başarısız. Email: {Email}, Sebep: {Message}",
                        userForLoginDto?.Email,
                        result.message);
                    return result;
                }

                // The refresh token is set as a cookie that expires 7 days from now, and it also
                // stays in the returned body because result is returned whole.
                Response.Cookies.Append(
                    "refreshToken",
                    result.data.RefreshYoken!,
                    RefreshTokenCookieOptions(DateTime.UtcNow.AddDays(7)));

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Auth/Login");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Sunucu → sunucu giriş ucu. Yayın (published) sunucuların dashboard'a giriş yapmasını sağlar.
        ///
        /// Davranış:
        /// - Yayın sunucusu, email'i ayardaki login Username ile aynı olan kullanıcıyla giriş yapar.
        /// - Tahmin saldırılarına karşı IP+username başına 5 deneme / 15 dk kilitleme uygulanır.
        /// - Yayın akışı refresh token'a ihtiyaç duymaz; bu yüzden refresh token cookie'ye yazılmaz
        ///   ve gövdede de dönmez.
        /// </summary>
        [HttpPost("sync-login")]
        public async Task<GenericResponse<BLL.Security.Jwt.AccessToken?>> SyncLogin(UserForLoginDto userForLoginDto)
        {
            GenericResponse<BLL.Security.Jwt.AccessToken?> res = new();

            try
            {
                // IP+username başına brute-force kilidi.
                const int maxFailures = SyncLoginMaxFailedAttempts;
                var lockout = SyncLoginLockout;

                var ip = HttpContext.Connection.RemoteIpAddress;
                if (ip != null && ip.IsIPv4MappedToIPv6) ip = ip.MapToIPv4();
                var ipKey = ip?.ToString() ?? "unknown";
                // A null DTO or null email becomes an empty string, so the key and comparisons
                // below never see null.
                var email = (userForLoginDto?.Email ?? "").Trim();

                // Yalnızca yayın akışında otomatik yazılan kullanıcı adıyla etkin — diğer maillerde
                // denemeye bile gerek kalmadan reddet.
                var expectedSyncUser = _remoteServerSettingsProvider.Get().NextCmsUsername;
                // A blank configured username switches the endpoint off. This check comes before
                // the lockout logic, so rejected calls here are never counted.
                if (string.IsNullOrWhiteSpace(expectedSyncUser))
                {
                    _logger.LogWarning(
                        "Sync login reddedildi: uç kapalı (Ayar: 'nextCmsUsername' tanımlı değil). IP={Ip}",
                        ipKey);
                    res.message = "Sunucu girişi bu ortamda kapalı";
                    return res;
                }
                var attemptKey = $"{ipKey}|{email.ToLowerInvariant()}";
                var now = DateTime.UtcNow;

                // The lock check comes before the username and password checks, so a locked key is
                // refused even with correct credentials until the lock time passes.
                if (_syncLoginAttempts.TryGetValue(attemptKey, out var attempt) && attempt.LockedUntilUtc > now)
                {
                    _logger.LogWarning(
                        "Sync login reddedildi: geçici kilit. IP={Ip} Email={Email} Until={Until}",
                        ipKey, email, attempt.LockedUntilUtc);
                    res.message = "Çok fazla başarısız deneme, daha sonra tekrar deneyin";
                    return res;
                }

                // A wrong username also counts as a failure, so probing other emails from one IP
                // locks each of those keys in the same way.
                if (!string.Equals(email, expectedSyncUser.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    RegisterSyncLoginFailure(attemptKey, now, maxFailures, lockout);
                    _logger.LogWarning(
                        "Sync login reddedildi: kullanıcı yayın kullanıcısı (nextCmsUsername) değil. IP={Ip} Email={Email}",
                        ipKey, email);
                    res.message = "Giriş başarısız";
                    return res;
                }

                // Asıl kimlik doğrulama AuthManager.LoginAsync'te — bilinen bir email bile olsa
                // yanlış şifre geldiğinde giriş reddedilir.
                var result = await _authManager.LoginAsync(userForLoginDto, Request);

                if (!result.success || result.data == null)
                {
                    // Uses the same timestamp taken before the await, so the failure is dated to
                    // when the request arrived.
                    RegisterSyncLoginFailure(attemptKey, now, maxFailures, lockout);
                    _logger.LogWarning(
                        "Sync login başarısız: kullanıcı adı/şifre hatalı. IP={Ip} Email={Email}",
                        ipKey, email);
                    res.message = "Giriş başarısız";
                    return res;
                }

                // Başarılı giriş → kilidi sıfırla, refresh token cookie'ye yazma (stateless akış).
                _syncLoginAttempts.TryRemove(attemptKey, out _);

                _logger.LogInformation("Sync login başarılı. IP={Ip} Email={Email}", ipKey, email);

                // The refresh token is blanked before returning, so this flow leaves no cookie and
                // returns no refresh token in the body.
                result.data.RefreshYoken = null;
                return result;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Auth/SyncLogin");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Counts failures in a window as long as the lockout. If more than that time has passed
        /// since the window began, counting restarts from zero. Reaching maxFailures sets the lock
        /// and restarts the count, so after the lock ends the client again gets the full number of
        /// attempts. For example, with 5 failures and 15 minutes, failures at minutes 0 to 4 lock
        /// the key until minute 19.
        /// </summary>
        private static void RegisterSyncLoginFailure(string key, DateTime now, int maxFailures, TimeSpan lockout)
        {
            var entry = _syncLoginAttempts.GetOrAdd(key, _ => new SyncLoginAttempt { WindowStartUtc = now });
            // Locking the entry keeps concurrent failures for the same key from losing increments
            // or racing on the reset.
            lock (entry)
            {
                // The gap must be strictly longer than the lockout; a failure exactly 15 minutes
                // after the window began still counts in the old window.
                if (now - entry.WindowStartUtc > lockout)
                {
                    entry.WindowStartUtc = now;
                    entry.Failures = 0;
                }
                entry.Failures++;
                if (entry.Failures >= maxFailures)
                {
                    entry.LockedUntilUtc = now + lockout;
                    entry.Failures = 0;
                    entry.WindowStartUtc = now;
                }
            }
        }

        /// <summary>
        /// MCP sunucusu için özel giriş ucu. Gövdede key yoktur; API key "X-Api-Key" header'ından alınır.
        /// </summary>
        [HttpPost("mcp-login")]
        public async Task<GenericResponse<BLL.Security.Jwt.AccessToken?>> McpLogin()
        {
            GenericResponse<BLL.Security.Jwt.AccessToken?> res = new();

            try
            {
                // A missing or whitespace-only header is refused before the auth manager is
                // called.
                if (!Request.Headers.TryGetValue("X-Api-Key", out var headerKey) || string.IsNullOrWhiteSpace(headerKey!))
                {
                    res.success = false;
                    res.message = "Unauthorized: X-Api-Key header gerekli";
                    return res;
                }

                // If the header was sent more than once, ToString joins the values with commas and
                // passes that single string on.
                return await _authManager.LoginWithApiKeyAsync(headerKey.ToString(), Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Auth/McpLogin");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize]
        [HttpGet("me")]
        public async Task<GenericResponse<BLL.DTO.Dashboard.Auth.UserDto?>> Me()
        {
            GenericResponse<BLL.DTO.Dashboard.Auth.UserDto?> res = new();

            try
            {
                // The token is taken by stripping "Bearer " from the Authorization header; if the
                // header is empty, the blank check below answers instead of the manager.
                var token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");

                if (string.IsNullOrWhiteSpace(token))
                {
                    res.success = false;
                    res.message = "Token bilgisi bulunamadı";
                    return res;
                }

                return await _authManager.MeAsync(token, Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Auth/Me");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [HttpPost("refresh")]
        public IActionResult Refresh()
        {
            var refreshToken = Request.Cookies["refreshToken"];

            if (string.IsNullOrEmpty(refreshToken))
            {
                return Unauthorized();
            }

            try
            {
                // The manager returns the new access token in data and the rotated refresh token
                // through the out parameter.
                var result = _userManager.RefreshToken(refreshToken, out string? newRefreshToken);

                // An "Unauthorized" message and any other failure both end as 401; this branch
                // just returns earlier.
                if (result.message == "Unauthorized")
                {
                    return Unauthorized();
                }

                if (result.success)
                {
                    // The new refresh token replaces the old cookie under the same name, again for
                    // 7 days.
                    Response.Cookies.Append(
                        "refreshToken",
                        newRefreshToken!,
                        RefreshTokenCookieOptions(DateTime.UtcNow.AddDays(7)));

                    return Ok(new bp<string>(result.data!));
                }

                return Unauthorized();
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Auth/Refresh");
                // Exceptions become 400 with a generic message, unlike the other endpoints, which
                // return a failed GenericResponse.
                return BadRequest($"Bir hata oluştu.");
            }
        }

        [Authorize]
        [HttpPost("change-password")]
        public async Task<GenericResponse<BLL.Security.Jwt.AccessToken?>> ChangePassword([FromBody] ChangePasswordRequest req)
        {
            var res = new GenericResponse<BLL.Security.Jwt.AccessToken?>();
            try
            {
                // As in Login, a failed captcha stops the request before the password change is
                // attempted.
                var captchaResult = _captchaManager.Control(req.recaptcha);

                if (!captchaResult.success)
                {
                    res.success = false;
                    res.message = "Captcha doğrulama hatası";
                    return res;
                }

                var result = await _authManager.ChangePasswordAsync(req, Request);

                // On success the refresh token from the new token pair is written to the cookie;
                // on failure the existing cookie is left alone.
                if (result.success)
                {
                    Response.Cookies.Append(
                        "refreshToken",
                        result.data!.RefreshYoken!,
                        RefreshTokenCookieOptions(DateTime.UtcNow.AddDays(7)));
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Auth/ChangePassword");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize]
        [HttpPost("logout")]
        public async Task<GenericResponse<bool>> Logout()
        {
            GenericResponse<bool> res = new();

            try
            {
                // The server-side logout runs first; if it throws, the catch block runs and the
                // cookie is not deleted.
                var result = await _authManager.LogoutAsync(Request);

                // Deletion uses the same SameSite and Secure attributes as when the cookie was
                // set, so browsers accept the removal.
                Response.Cookies.Delete("refreshToken", RefreshTokenCookieOptions(null));

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Auth/Logout");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
