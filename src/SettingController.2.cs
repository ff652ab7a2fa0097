using AutoMapper;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.HelperServices;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Managers;
using Dashboard.Backend.BLL.RequestModels;
using Dashboard.Backend.BLL.ViewModel;
using Dashboard.Backend.DAL.DTO.Setting;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Dashboard.Backend.FileOperations;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Dashboard.Backend.DAL.Enums.Enums;

namespace Dashboard.Backend.Controllers
{

    /// <summary>
    /// Settings endpoints. Every action returns a GenericResponse and reports failure through
    /// success=false and a message instead of an HTTP error status. Exceptions are logged and
    /// replaced with a generic message.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    public class SettingController : ControllerBase
    {
        private readonly IMapper _mapper;
        private readonly ISettingService _settingService;
        private readonly ILogService _logService;
        private readonly ILogger<SettingController> _logger;
        private readonly IAuthManager _authManager;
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
        /// Deletion is a GET taking the id from the query string. The Permissions:202 policy is the
        /// only gate besides the token check below.
        /// </summary>
        [Authorize("Permissions:202")]
        [HttpGet("delete")]
        public async Task<GenericResponse<object>> Delete(int id)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                // The caller is resolved before any data access so that a request without a usable
                // user id changes nothing and writes no audit entry.
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                // The entity is loaded first because Delete takes the entity, not the id, and the
                // loaded copy is what goes into the audit record and the response.
                var getResult = await _settingService.GetById(id);
                if (!getResult.Success)
                {
                    response.message = getResult.Message;
                    return response;
                }
                var deleteResult = await _settingService.Delete(getResult.Data);
                if (!deleteResult.Success)
                {
                    response.message = deleteResult.Message;
                    return response;
                }
                // The mapping happens after deletion, from the instance loaded earlier, so the
                // response and the log show what was removed.
                var data = _mapper.Map<SettingDto>(getResult.Data);
                var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
                // The audit entry is written only after a successful delete. The old-value slot is
                // null and the new-value slot holds the deleted data.
                _logService.AddLog(currentUser.data.ToString(), "SET_SETTING", "DELETE", id, true, LogType.RequestLog, ipAddress, null, data);
                response.success = true;
                response.data = data;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/Delete");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize("Permissions:200")]
        [HttpPost("update")]
        public async Task<GenericResponse<SettingDto>> Update(SettingDto vm)
        {
            var response = new GenericResponse<SettingDto>();
            // A body with no Id returns an empty response with success left false. A null body
            // passes this check and reaches vm.Id.Value inside the try, so it ends in the generic
            // error message.
            if (vm != null && vm.Id == null)
                return response;
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                // The lookup confirms the setting exists and captures its state before the update,
                // for the audit "old" value.
                var getResult = await _settingService.GetById(vm.Id.Value);
                if (!getResult.Success)
                {
                    response.message = getResult.Message;
                    return response;
                }
                // The old state is mapped to a DTO before Update runs, so later changes to tracked
                // entities cannot alter the snapshot.
                var oldValue = _mapper.Map<SettingDto>(getResult.Data);
                var dto = _mapper.Map<Setting>(vm);
                var updateResult = await _settingService.Update(dto);
                if (!updateResult.Success)
                {
                    response.message = updateResult.Message;
                    return response;
                }
                var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
                // The log records the prior DTO against the mapped entity that was sent to Update.
                _logService.AddLog(currentUser.data.ToString(), "SET_SETTING", "EDIT", vm.Id, true, LogType.RequestLog, ipAddress, oldValue, dto);
                response.success = true;
                // The response echoes the request body, not the stored entity, so any values set
                // by the service during update are not reflected here.
                response.data = vm;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/Update");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize("Permissions:201")]
        [HttpPost("create")]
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
                var dto = _mapper.Map<Setting>(vm);
                var addResult = await _settingService.Add(dto);
                if (!addResult.Success)
                {
                    response.message = addResult.Message;
                    return response;
                }
                // The mapping happens after Add so the response carries whatever the service set
                // on the entity, such as SET_ID, which is also the audit key.
                var data = _mapper.Map<SettingDto>(dto);
                var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(currentUser.data.ToString(), "SET_SETTING", "ADD", dto.SET_ID, true, LogType.RequestLog, ipAddress, null, data);
                response.success = true;
                response.data = data;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/Create");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize("Permissions:204")]
        [HttpGet("getall")]
        public async Task<GenericResponse<List<SettingDto>>> GetList(int? parent_id)
        {
            var response = new GenericResponse<List<SettingDto>>();
            try
            {
                // With parent_id given, only that parent's children are returned. Without it,
                // every setting is listed.
                if (parent_id != null)
                {
                    var newsByCategory = await _settingService.GetListByParentId(parent_id.Value);
                    if (!newsByCategory.Success)
                    {
                        response.message = newsByCategory.Message;
                        return response;
                    }
                    var dto1 = newsByCategory.Data.Select(item => _mapper.Map<SettingDto>(item)).ToList();
                    response.success = true;
                    response.data = dto1;
                    return response;
                }
                var getResult = await _settingService.GetList();
                if (!getResult.Success)
                {
                    response.message = getResult.Message;
                    return response;
                }
                var dto = getResult.Data.Select(item => _mapper.Map<SettingDto>(item)).ToList();
                response.success = true;
                response.data = dto;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/GetList");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize("Permissions:204")]
        [HttpGet("getSettings")]
        public async Task<GenericResponse<List<SettingDto>>> GetSettings(string prefix)
        {
            var response = new GenericResponse<List<SettingDto>>();
            try
            {
                var getResult = await _settingService.GetList();
                if (!getResult.Success)
                {
                    response.message = getResult.Message;
                    return response;
                }
                // The prefix filter runs in memory over the full list. StartsWith(string) is case-
                // and culture-sensitive. A missing prefix leaves prefix null, which throws and
                // yields the generic error. An empty prefix matches everything. A setting with a
                // null SET_Name also throws.
                var dto = getResult.Data.Where(t => t.SET_Name.StartsWith(prefix)).Select(item => _mapper.Map<SettingDto>(item)).ToList();
                response.success = true;
                response.data = dto;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/GetSettings");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize("Permissions:204")]
        [HttpGet("getbyid")]
        public async Task<GenericResponse<SettingDto>> GetById(int id)
        {
            var response = new GenericResponse<SettingDto>();
            try
            {
                var getResult = await _settingService.GetById(id);
                if (!getResult.Success)
                {
                    response.message = getResult.Message;
                    return response;
                }
                var dto = _mapper.Map<SettingDto>(getResult.Data);
                response.success = true;
                response.data = dto;
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error in Setting/GetById");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
    }
}
