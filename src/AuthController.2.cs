using System;
using System.Threading.Tasks;
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Security.Jwt;
using Dashboard.Backend.DAL.Entities.Dashboard;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers;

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
    private readonly IConfiguration _configuration;
    private readonly ISettingService _settingService;

    public AuthController(IMapper mapper, ICaptchaManager captchaManager, IAuthManager authManager,
        ILogger<AuthController> logger, ILogManager logManager, IUserManager userManager,
        IConfiguration configuration, ISettingService settingService)
    {
        _mapper = mapper;
        _captchaManager = captchaManager;
        _authManager = authManager;
        _logger = logger;
        _logManager = logManager;
        _userManager = userManager;
        _configuration = configuration;
        _settingService = settingService;
    }

    [HttpPost("login")]
    public async Task<GenericResponse<AccessToken>> Login(UserForLoginDto userForLoginDto)
    {
        GenericResponse<AccessToken> res = new();
        try
        {
            var captcha = _captchaManager.Control(userForLoginDto.Recaptcha);
            if (!captcha.success)
            {
                res.success = false;
                res.message = "Captcha doğrulama hatası";
                return res;
            }

            var result = await _authManager.LoginAsync(userForLoginDto, Request);

            if (result.success)
            {
                Response.Cookies.Append("refreshToken", result.data.RefreshYoken, new CookieOptions
                {
                    HttpOnly = true,
                    Secure = _configuration["BaseConfig:Production"] == "true",
                    SameSite = SameSiteMode.None,
                    Expires = DateTime.UtcNow.AddDays(7)
                });
            }

            return result;
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Error in Auth/Login");
            res.success = false;
            res.message = "Bir hata oluştu";
            return res;
        }
    }

    [HttpPost("mcp-login")]
    public async Task<GenericResponse<AccessToken>> McpLogin()
    {
        GenericResponse<AccessToken> res = new();
        try
        {
            if (!Request.Headers.TryGetValue("X-Api-Key", out var apiKey) || string.IsNullOrWhiteSpace(apiKey))
            {
                res.success = false;
                res.message = "Unauthorized: X-Api-Key header gerekli";
                return res;
            }

            return await _authManager.LoginWithApiKeyAsync(apiKey.ToString(), Request);
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Error in Auth/McpLogin");
            res.success = false;
            res.message = "Bir hata oluştu";
            return res;
        }
    }

    [Authorize]
    [HttpGet("me")]
    public async Task<GenericResponse<UserDto>> Me()
    {
        GenericResponse<UserDto> res = new();
        try
        {
            var token = Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            if (string.IsNullOrWhiteSpace(token))
            {
                res.success = false;
                res.message = "Token bilgisi bulunamadı";
                return res;
            }

            return await _authManager.MeAsync(token, Request);
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Error in Auth/Me");
            res.success = false;
            res.message = "Bir hata oluştu";
            return res;
        }
    }

    [HttpPost("refresh")]
    public IActionResult Refresh()
    {
        var refreshToken = Request.Cookies["refreshToken"];
        if (string.IsNullOrEmpty(refreshToken)) return Unauthorized();

        try
        {
            var res = _userManager.RefreshToken(refreshToken);

            if (res.message == "Unauthorized") return Unauthorized();

            if (res.success)
            {
                Response.Cookies.Append("refreshToken", refreshToken, new CookieOptions
                {
                    HttpOnly = true,
                    Secure = _configuration["BaseConfig:Production"] == "true",
                    SameSite = SameSiteMode.None,
                    Expires = DateTime.UtcNow.AddDays(7)
                });
                return Ok(new { accessToken = res.data });
            }

            return Unauthorized();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Auth/Refresh");
            return BadRequest("Bir hata oluştu.");
        }
    }
    [Authorize]
    [HttpPost("change-password")]
    public async Task<GenericResponse<AccessToken>> ChangePassword([FromBody] ChangePasswordRequest req)
    {
        GenericResponse<AccessToken> res = new();
        try
        {
            var captcha = _captchaManager.Control(req.recaptcha);
            if (!captcha.success)
            {
                res.success = false;
                res.message = "Captcha doğrulama hatası";
                return res;
            }

            var result = await _authManager.ChangePasswordAsync(req, Request);

            if (result.success)
            {
                Response.Cookies.Append("refreshToken", result.data.RefreshYoken, new CookieOptions
                {
                    HttpOnly = true,
                    Secure = _configuration["BaseConfig:Production"] == "true",
                    SameSite = SameSiteMode.None,
                    Expires = DateTime.UtcNow.AddDays(7)
                });
            }

            return result;
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Error in Auth/ChangePassword");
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
            var result = await _authManager.LogoutAsync(Request);
            Response.Cookies.Delete("refreshToken");
            return result;
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Error in Auth/Logout");
            res.success = false;
            res.message = "Bir hata oluştu";
            return res;
        }
    }
}
