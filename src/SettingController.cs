/*
 * Exposes CRUD and lookup endpoints for settings, each guarded by its own permission policy, and
 * wraps every result in a GenericResponse instead of letting exceptions reach the client. Every
 * setting sent back to the caller or written to the audit log first passes through ToMaskedDto, so
 * values of password-type settings leave only as "****". Write actions resolve the caller from the
 * token, call ISettingService, then record an audit entry with the caller id, action name, record
 * id, remote IP, and masked before/after values. Update relies on the same "****" literal to keep
 * an existing password unchanged.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Log;
using Dashboard.Backend.DAL.DTO.Setting;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class SettingController : ControllerBase
    {
        private readonly IMapper _mapper;
        private readonly ISettingService _settingService;
        private readonly ILogService _logService;
        private readonly ILogger<SettingController> _logger;
        private readonly IAuthManager _authManager;
        /// <summary>
        /// Used only to read the caller's remote IP for audit entries; the HttpContext is
        /// dereferenced with the null-forgiving operator.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;

        public SettingController(IMapper mapper, ISettingService settingService, ILogService logService, ILogger<SettingController> logger, IAuthManager authManager, IHttpContextAccessor httpContextAccessor)
        {
            _settingService = settingService;
            _mapper = mapper;
            _logService = logService;
            _logger = logger;
            _authManager = authManager;
            _httpContextAccessor = httpContextAccessor;
        }

        /// <summary>
        /// Maps an entity to its DTO and replaces the value with "****" when the type is a password
        /// type. The type check runs on the mapped dto.Type, so the mask depends on the AutoMapper
        /// mapping of SET_Type.
        /// </summary>
        private SettingDto ToMaskedDto(DAL.Entity.Setting setting)
        {
            var dto = _mapper.Map<SettingDto>(setting);
            if (BLL.Constant.SettingTypes.IsPassword(dto.Type))
            {
                // This literal is also the sentinel that Update and Create compare against, so all
                // three must stay identical.
                dto.Value = "****";
            }
            return dto;
        }

        [HttpGet("delete")]
        [Authorize(Policy = "Permissions:202")]
        public async Task<GenericResponse<object>> Delete(int id)
        {
            // success is set to true only on the full success path, so every early return and the
            // catch block leave it as the GenericResponse default.
            var response = new GenericResponse<object>();
            try
            {
                // The caller is resolved before any data access, because its id is needed later
                // for the audit entry.
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                // The entity is loaded before deletion so that its values can still be logged and
                // returned afterwards.
                var setting = await _settingService.GetById(id);
                if (!setting.Success)
                {
                    response.message = setting.Message;
                    return response;
                }

                var deleteResult = await _settingService.Delete(setting.Data);
                if (!deleteResult.Success)
                {
                    response.message = deleteResult.Message;
                    return response;
                }

                // Masking works on the in-memory entity, which is still available after the row
                // has been deleted.
                var maskedSetting = ToMaskedDto(setting.Data);

                var ip = _httpContextAccessor.HttpContext!.Connection.RemoteIpAddress?.ToString();

                // The old-value argument is null and the deleted setting goes in the new-value
                // slot, masked, so the log never holds a password.
                _logService.AddLog(currentUser.data.ToString() ?? "", "SET_SETTING", "DELETE", id, true, Enums.LogType.Setting, ip, null, maskedSetting);

                response.success = true;
                response.data = maskedSetting;
                return response;
            }
            catch (Exception e)
            {
                // The exception is logged in full, while the client gets only a generic message.
                _logger.LogError(e, "Error in Setting/Delete");
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        [HttpPost("update")]
        [Authorize(Policy = "Permissions:200")]
        public async Task<GenericResponse<SettingDto>> Update(SettingDto vm)
        {
            var response = new GenericResponse<SettingDto>();
            // A request body whose Id is null returns at once with an empty response and no
            // message.
            if (vm != null && vm.Id == null) return response;

            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                var existingSetting = await _settingService.GetById(vm.Id.Value);
                if (!existingSetting.Success)
                {
                    response.message = existingSetting.Message;
                    return response;
                }

                // Taken from the stored entity's SET_Type before the incoming DTO is mapped,
                // because the request may change the type.
                bool oldWasPassword = BLL.Constant.SettingTypes.IsPassword(existingSetting.Data.SET_Type);
                // The stored state is masked here so the audit entry's old value holds no
                // password.
                var oldValue = ToMaskedDto(existingSetting.Data);

                // The update entity is built entirely from the request, not merged into the loaded
                // entity, so Value is the only field that can be copied from storage.
                var dto = _mapper.Map<DAL.Entity.Setting>(vm);
                // "****" means "keep the current value". It is accepted only when the setting was
                // a password type and still is. For example, Password→Password copies the stored
                // value, Password→Text is rejected because a new value is required, and
                // Text→anything is rejected because "****" cannot be saved.
                if (vm.Value == "****")
                {
                    if (oldWasPassword && BLL.Constant.SettingTypes.IsPassword(vm.Type))
                    {
                        dto.SET_Value = existingSetting.Data.SET_Value;
                    }
                    else
                    {
                        // The message depends only on the old type: a changed type away from
                        // password needs a real value, and a non-password setting cannot store the
                        // mask.
                        response.message = oldWasPassword
                            ? "Ayar tipi değiştirilirken yeni bir değer girilmelidir"
                            : "Şifre değeri '****' olarak kaydedilemez";
                        return response;
                    }
                }

                var response2 = await _settingService.Update(dto);
                if (!response2.Success)
                {
                    response.message = response2.Message;
                    return response;
                }

                // Masked from the entity that was saved, so a restored or new password is returned
                // and logged only as "****".
                var maskedNewValue = ToMaskedDto(dto);

                var ip = _httpContextAccessor.HttpContext!.Connection.RemoteIpAddress?.ToString();

                // Logs both the masked old state and the masked new state, using the request's Id
                // as the record id.
                _logService.AddLog(currentUser.data.ToString() ?? "", "SET_SETTING", "EDIT", vm.Id, true, Enums.LogType.Setting, ip, oldValue, maskedNewValue);

                response.success = true;
                response.data = maskedNewValue;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/Update");
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        [HttpPost("create")]
        [Authorize(Policy = "Permissions:201")]
        public async Task<GenericResponse<SettingDto>> Create(SettingDto vm)
        {
            var response = new GenericResponse<SettingDto>();
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                // A password setting cannot be created with the mask value, because there is no
                // stored value to restore from.
                if (BLL.Constant.SettingTypes.IsPassword(vm.Type) && vm.Value == "****")
                {
                    response.message = "Şifre değeri '****' olarak kaydedilemez";
                    return response;
                }

                var dto = _mapper.Map<DAL.Entity.Setting>(vm);
                var response2 = await _settingService.Add(dto);
                if (!response2.Success)
                {
                    response.message = response2.Message;
                    return response;
                }

                var maskedNewValue = ToMaskedDto(dto);

                var ip = _httpContextAccessor.HttpContext!.Connection.RemoteIpAddress?.ToString();

                // The record id is read from the entity's SET_ID after Add has run on that same
                // object.
                _logService.AddLog(currentUser.data.ToString() ?? "", "SET_SETTING", "ADD", dto.SET_ID, true, Enums.LogType.Setting, ip, null, maskedNewValue);

                response.success = true;
                response.data = maskedNewValue;
                return response;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/Create");
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        [HttpGet("getall")]
        [Authorize(Policy = "Permissions:204")]
        public async Task<GenericResponse<List<SettingDto>>> GetList(int? parent_id)
        {
            var response = new GenericResponse<List<SettingDto>>();
            try
            {
                // With parent_id, only that parent's children are returned; without it, all
                // settings are.
                if (parent_id != null)
                {
                    var response2 = await _settingService.GetListByParentId(parent_id.Value);
                    if (!response2.Success)
                    {
                        response.message = response2.Message;
                        return response;
                    }
                    // Every item goes through the same masking as single reads, so list endpoints
                    // do not expose passwords either.
                    var result = response2.Data.Select(ToMaskedDto).ToList();
                    response.success = true;
                    response.data = result;
                    return response;
                }
                var response3 = await _settingService.GetList();
                if (!response3.Success)
                {
                    response.message = response3.Message;
                    return response;
                }
                var result2 = response3.Data.Select(ToMaskedDto).ToList();
                response.success = true;
                response.data = result2;
                return response;
            }
            catch (Exception e)
            {

                _logger.LogError(e, "Error in Setting/GetList");
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        [HttpGet("getSettings")]
        [Authorize(Policy = "Permissions:204")]
        public async Task<GenericResponse<List<SettingDto>>> GetSettings(string prefix)
        {
            var response = new GenericResponse<List<SettingDto>>();
            try
            {
                var response2 = await _settingService.GetList();
                if (!response2.Success)
                {
                    response.message = response2.Message;
                    return response;
                }
                // The full list is loaded and filtered in memory by name prefix. The
                // single-argument string.StartsWith used here does a culture-sensitive comparison.
                var result = response2.Data.Where(t => t.SET_Name.StartsWith(prefix)).Select(ToMaskedDto).ToList();
                response.success = true;
                response.data = result;
                return response;
            }
            catch (Exception e)
            {

                _logger.LogError(e, "Error in Setting/GetSettings");
                response.message = "Bir hata oluştu";
                return response;
            }
        }

        [HttpGet("getbyid")]
        [Authorize(Policy = "Permissions:204")]
        public async Task<GenericResponse<SettingDto>> GetById(int id)
        {
            var response = new GenericResponse<SettingDto>();
            try
            {
                var response2 = await _settingService.GetById(id);
                if (!response2.Success)
                {
                    response.message = response2.Message;
                    return response;
                }
                // Reads are masked just like writes, so a password value is never readable through
                // this controller.
                var maskedSetting = ToMaskedDto(response2.Data);
                response.success = true;
                response.data = maskedSetting;
                return response;
            }
            catch (Exception e)
            {

                _logger.LogError(e, "Error in Setting/GetById");
                response.message = "Bir hata oluştu";
                return response;
            }
        }
    }
}
