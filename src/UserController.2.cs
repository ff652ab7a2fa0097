using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard.Auth;
using Dashboard.Backend.BLL.DTO.Request.Auth;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Auth;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// User-account endpoints. Listing, details, deletion, editing and creation are handed to
    /// IUserManager together with the caller's id, so any per-caller restrictions are applied
    /// there.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    public class UserController : ControllerBase
    {
        private IMapper _mapper;
        private readonly ILogger<UserController> _logger;
        private readonly IAuthManager _autManager;
        private readonly IUserManager _userManager;
        private readonly ICaptchaManager _captchaManager;
        public UserController(IMapper mapper, ILogger<UserController> logger, IAuthManager autManager, IUserManager userManager, ICaptchaManager captchaManager)
        {
            _mapper = mapper;
            _logger = logger;
            _autManager = autManager;
            _userManager = userManager;
            _captchaManager = captchaManager;
        }

        [Authorize("Permissions:400")]
        [HttpGet("getlist")]
        public async Task<GenericResponse<List<UserDto>>> GetList()
        {
            var res = new GenericResponse<List<UserDto>>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The manager's response is returned as-is, so success and message come from the
                // manager, not from this controller.
                return _userManager.GetList(currentUser.data);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/GetList");
                res.message = "Bir hata oluştu";
                return res;
            }
        }


        [Authorize("Permissions:404")]
        [HttpGet("getclaimlist")]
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
                return _userManager.GetClaimList(currentUser.data);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/GetClaimList");
                res.message = "Bir hata oluştu";
                return res;
            }

        }


        [Authorize("Permissions:404")]
        [HttpGet("Detail")]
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
                return await _userManager.GetUserByIdAsync(id, currentUser.data);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/Detail");
                res.message = "Bir hata oluştu";
                return res;
            }

        }

        [Authorize("Permissions:403")]
        [HttpGet("delete")]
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
                // The raw request is passed along with the ids so the manager can use request
                // details, for example for logging.
                return await _userManager.DeleteUserAsync(userId, currentUser.data, Request);
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in User/Delete");
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize("Permissions:402")]
        [HttpPost("Edit")]
        public async Task<GenericResponse<object>> Edit([FromBody] UserDetailDto userDto)
        {
            var res = new GenericResponse<object>();
            try
            {
                // The captcha is checked before the token lookup, so a failed captcha is reported
                // even for a caller with no valid user. A null body throws here and ends in the
                // generic message.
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
                return await _userManager.EditUserAsync(userDto, currentUser.data, Request);
            }
            catch (Exception)
            {
                // This overload does not pass the exception, so the log entry for this action
                // carries no exception details.
                _logger.LogError("Error in User/Edit");
                res.message = "Bir hata oluştu";
                return res;
            }

        }

        [Authorize("Permissions:401")]
        [HttpPost("Add")]
        public async Task<GenericResponse<object>> Add(UserAddRequest request)
        {
            var res = new GenericResponse<object>();
            try
            {
                // The same ordering applies as in Edit: the captcha is checked first, then the
                // caller is resolved, then the manager creates the user.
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
                _logger.LogError(e, "Error in User/Add");
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
