/*
 * Exposes user-management endpoints, each behind a permission policy, that check the caller and
 * then pass the work to IUserManager. Every action first resolves the caller id from the request
 * token and returns a "user not found" response if that fails. Otherwise it returns the manager's
 * GenericResponse unchanged, passing the caller id and, for mutating calls, the raw Request. Edit
 * and Add also require a captcha check to pass before anything else runs. Exceptions are logged
 * and turned into a generic error response.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class UserController : ControllerBase
    {
        private IMapper _mapper;
        private readonly ILogger<UserController> _logger;
        private readonly IAuthManager _autManager;
        private readonly IUserManager _userManager;
        /// <summary>
        /// Used only by Edit and Add to check the captcha token in the request body.
        /// </summary>
        private readonly ICaptchaManager _captchaManager;

        public UserController(IMapper mapper, ILogger<UserController> logger, IAuthManager autManager, IUserManager userManager, ICaptchaManager captchaManager)
        {
            _mapper = mapper;
            _logger = logger;
            _autManager = autManager;
            _userManager = userManager;
            _captchaManager = captchaManager;
        }

        [HttpGet("getlist")]
        [Authorize(Policy = "Permissions:400")]
        public async Task<GenericResponse<List<UserDto>>> GetList()
        {
            // This response object is returned only on failure; on success the manager's own
            // response replaces it.
            var res = new GenericResponse<List<UserDto>>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // This is a synchronous manager call; the caller id is passed so the manager can
                // decide what to return for this user.
                return _userManager.GetList(currentUser.data);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/GetList");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [HttpGet("getclaimlist")]
        [Authorize(Policy = "Permissions:404")]
        public async Task<GenericResponse<List<ClaimDto>>> GetClaimList()
        {
            var res = new GenericResponse<List<ClaimDto>>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.success = false;
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // As with GetList, the manager's response is returned directly, with no change.
                return _userManager.GetClaimList(currentUser.data);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/GetClaimList");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [HttpGet("Detail")]
        [Authorize(Policy = "Permissions:404")]
        public async Task<GenericResponse<UserDetailDto>> Detail(int id)
        {
            var res = new GenericResponse<UserDetailDto>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.success = false;
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // Both the requested user id and the caller's id go to the manager, which builds
                // the full result, including any failure message.
                return await _userManager.GetUserByIdAsync(id, currentUser.data);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/Detail");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [HttpGet("delete")]
        [Authorize(Policy = "Permissions:403")]
        public async Task<GenericResponse<object>> Delete(int userId)
        {
            var res = new GenericResponse<object>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.success = false;
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }

                // The raw HttpRequest is forwarded, unlike in the read actions, so the manager can
                // use request data beyond the caller id.
                return await _userManager.DeleteUserAsync(userId, currentUser.data, Request);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/Delete");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [HttpPost("Edit")]
        [Authorize(Policy = "Permissions:402")]
        public async Task<GenericResponse<object>> Edit([FromBody] UserDetailDto userDto)
        {
            var res = new GenericResponse<object>();
            try
            {
                // The captcha is checked before the token is resolved, so a failed captcha returns
                // without any user lookup or manager call.
                if (!_captchaManager.Control(userDto.Recaptcha).success)
                {
                    res.success = false;
                    res.message = "Captcha doğrulama hatası";
                    return res;
                }

                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.success = false;
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }

                // The body DTO, the caller id and the request go to the manager, which performs
                // the edit and builds the response.
                return await _userManager.EditUserAsync(userDto, currentUser.data, Request);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/Edit");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [HttpPost("Add")]
        [Authorize(Policy = "Permissions:401")]
        public async Task<GenericResponse<object>> Add(UserAddRequest request)
        {
            var res = new GenericResponse<object>();
            try
            {
                // Same captcha-first order as Edit, using the Recaptcha field of the add request.
                if (!_captchaManager.Control(request.Recaptcha).success)
                {
                    res.success = false;
                    res.message = "Captcha doğrulama hatası";
                    return res;
                }

                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.success = false;
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                return await _userManager.AddUserAsync(request, currentUser.data, Request);
            }
            catch (Exception e)
            {
                // Exceptions from the captcha check, the token lookup or the manager all end here
                // with one generic message.
                _logger.LogError(e, "Error in User/Add");
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
