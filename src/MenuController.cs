/*
 * Handles admin create, read, update, copy and delete of menu entries that form a tree through
 * MNU_ParentID. Each write action resolves the calling user's ID from the request token, calls the
 * menu service, and maps the resulting entity to a MenuDto. It then records an audit entry with
 * the client IP and the before and after DTOs, and clears the whole web cache last. Reads load the
 * full menu list and filter it in memory. Every action catches exceptions, logs them and returns a
 * GenericResponse with a message instead of throwing.
 */
using AutoMapper;
using Dashboard.Backend.BLL.DTO.Dashboard;
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.DTO.Menu;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers;

[Route("[controller]/")]
[ApiController]
public class MenuController : ControllerBase
{
    /// <summary>
    /// Static field: each controller construction overwrites the one value shared by all instances.
    /// </summary>
    public static IWebHostEnvironment _webHostEnvironment;
    private readonly IMapper _mapper;
    private readonly IMenuService _menuService;
    private readonly ILogService _logService;
    private readonly ILogger<MenuController> _logger;
    private readonly IAuthManager _authManager;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly ICacheInvalidationService _cacheInvalidation;

    public IConfiguration Configuration { get; }
    public MenuController(IWebHostEnvironment webHostEnvironment,
        IMapper mapper,
        IMenuService menuService,
        ILogService logService,
        IConfiguration configuration,
        ILogger<MenuController> logger,
        IAuthManager authManager,
        IHttpContextAccessor httpContextAccessor,
        ICacheInvalidationService cacheInvalidation)
    {
        _webHostEnvironment = webHostEnvironment;
        _menuService = menuService;
        _mapper = mapper;
        _logService = logService;
        _logger = logger;
        _authManager = authManager;
        _httpContextAccessor = httpContextAccessor;
        _cacheInvalidation = cacheInvalidation;
        Configuration = configuration;
    }

    [NonAction]
    private async Task InvalidateAllWebCache()
    {
        try { await _cacheInvalidation.ClearAllAsync(); }
        catch (Exception e) { _logger.LogError(e, "Menu InvalidateAllWebCache hata"); }
    }

    [NonAction]
    private async Task MenuDeleteRecursive(Menu menu)
    {
        if (menu.SubMenus != null)
        {
            // Each pass recurses into the first child and then removes it from the in-memory
            // SubMenus collection; the loop advances only because that Remove shrinks the
            // collection.
            while (menu.SubMenus.Count() > 0)
            {
                await MenuDeleteRecursive(menu.SubMenus.First());
                menu.SubMenus.Remove(menu.SubMenus.First());
            }
        }
        // Reached for every menu, leaf or not, once its SubMenus have been emptied.
        await _menuService.Delete(menu);
    }

    [Authorize(Policy = "Permissions:702")]
    [HttpGet("delete")]
    public async Task<GenericResponse<object>> Delete(int menuId)
    {
        GenericResponse<object> response = new();
        try
        {
            // Every write action stops here with a user-not-found message when the token does not
            // yield a user ID.
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!currentUser.success)
            {
                response.message = "Kullanıcı bulunamadı";
                return response;
            }

            var allMenus = await _menuService.GetList();
            if (!allMenus.Success)
            {
                response.message = allMenus.Message;
                return response;
            }
            // The target is found by scanning the whole list, and the SubMenus walked during
            // deletion are those on this listed entity.
            var menu = allMenus.Data.FirstOrDefault(x => x.MNU_ID == menuId);
            if (menu == null)
            {
                response.message = "Menu bulunamadı";
                return response;
            }
            await MenuDeleteRecursive(menu);
            // Mapped after deletion from the in-memory entity, so the response and log show the
            // record as it was just before removal.
            var menuDto = _mapper.Map<Menu, MenuDto>(menu);
            // RemoteIpAddress can be null, in which case the logged IP is null.
            var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
            // The key is built from names: "MNU" + "_" + "Menu".ToUpper() gives "MNU_MENU". The
            // old value is null and the deleted menu's DTO is passed in the slot where Update
            // passes its post-change DTO.
            _logService.AddLog(currentUser.data.ToString(), $"{nameof(DBKeys.MNU)}_{nameof(Menu).ToUpper()}", nameof(LogAction.DELETE), menu.MNU_ID, true, LogType.Delete, ipAddress, null, menuDto);
            response.success = true;
            response.data = menuDto;
            await InvalidateAllWebCache();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Menu/Delete");
            response.message = "Bir hata oluştu";
        }

        return response;
    }

    [Authorize(Policy = "Permissions:701")]
    [HttpPost("update")]
    public async Task<GenericResponse<MenuDto>> Update([FromForm] MenuViewModel vm)
    {
        GenericResponse<MenuDto> response = new();
        try
        {
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!currentUser.success)
            {
                response.message = "Kullanıcı bulunamadı";
                return response;
            }

            var databaseMenuResult = await _menuService.GetByIdAsync(vm.MenuDto.Id);

            if (!databaseMenuResult.Success)
            {
                response.message = databaseMenuResult.Message;
                return response;
            }

            // The snapshot is taken before any field is overwritten so that the audit entry can
            // hold both the before and after states.
            var oldMenu = _mapper.Map<Menu, MenuDto>(databaseMenuResult.Data);
            databaseMenuResult.Data.MNU_Title = vm.MenuDto.Title;
            databaseMenuResult.Data.MNU_Url = vm.MenuDto.Url;
            databaseMenuResult.Data.MNU_Order = vm.MenuDto.Order;
            // ParentId is copied as given, which lets an update move the menu under another parent
            // or to the top level.
            databaseMenuResult.Data.MNU_ParentID = vm.MenuDto.ParentId;
            databaseMenuResult.Data.MNU_Status = vm.MenuDto.Status;
            databaseMenuResult.Data.MNU_Slug = vm.MenuDto.Slug;
            databaseMenuResult.Data.MNU_Icon = vm.MenuDto.Icon;
            databaseMenuResult.Data.MNU_Target = vm.MenuDto.Target;
            databaseMenuResult.Data.MNU_Class = vm.MenuDto.MenuClass;
            databaseMenuResult.Data.MNU_Description = vm.MenuDto.Description;
            databaseMenuResult.Data.MNU_Rel = vm.MenuDto.Rel;
            // An empty value, null, or the literal text "null" sent by a form is stored as null.
            // For example, "null" becomes null, while "a.png" is kept.
            databaseMenuResult.Data.MNU_Image = !string.IsNullOrEmpty(vm.MenuDto.Image) && vm.MenuDto.Image != "null" ? vm.MenuDto.Image : null;
            var result = await _menuService.Update(databaseMenuResult.Data);
            if (!result.Success)
            {
                response.message = result.Message;
                return response;
            }

            var menuDto = _mapper.Map<Menu, MenuDto>(databaseMenuResult.Data);
            var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
            _logService.AddLog(currentUser.data.ToString(), $"{nameof(DBKeys.MNU)}_{nameof(Menu).ToUpper()}", nameof(LogAction.EDIT), databaseMenuResult.Data.MNU_ID, true, LogType.Update, ipAddress, oldMenu, menuDto);
            response.success = true;
            response.data = menuDto;
            await InvalidateAllWebCache();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Menu/Update");
            response.message = "Bir hata oluştu";
        }
        return response;
    }

    [Authorize(Policy = "Permissions:703")]
    [HttpGet("copy")]
    public async Task<GenericResponse<MenuDto>> Copy(int menuId)
    {
        GenericResponse<MenuDto> response = new();
        try
        {
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!currentUser.success)
            {
                response.message = "Kullanıcı bulunamadı";
                return response;
            }

            var sourceMenuResult = await _menuService.GetByIdAsync(menuId);

            if (!sourceMenuResult.Success)
            {
                response.message = sourceMenuResult.Message;
                return response;
            }

            // The copy is placed under the same parent as its source. result.Data is the new
            // record, so its ID, not the source's ID, is the one logged.
            var result = await _menuService.Copy(sourceMenuResult.Data, sourceMenuResult.Data.MNU_ParentID);
            if (!result.Success)
            {
                response.message = result.Message;
                return response;
            }
            var menuDto = _mapper.Map<Menu, MenuDto>(result.Data);
            var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
            _logService.AddLog(currentUser.data.ToString(), $"{nameof(DBKeys.MNU)}_{nameof(Menu).ToUpper()}", nameof(LogAction.COPY), result.Data.MNU_ID, true, LogType.Insert, ipAddress, null, menuDto);
            response.success = true;
            response.data = menuDto;
            await InvalidateAllWebCache();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Menu/Copy");
            response.message = "Bir hata oluştu";
        }

        return response;
    }

    [Authorize(Policy = "Permissions:703")]
    [HttpPost("create")]
    public async Task<GenericResponse<MenuDto>> Create([FromForm] MenuViewModel vm)
    {
        GenericResponse<MenuDto> response = new();
        try
        {
            var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
            if (!currentUser.success)
            {
                response.message = "Kullanıcı bulunamadı";
                return response;
            }

            var dto = _mapper.Map<MenuDto, Menu>(vm.MenuDto);
            // The image is assigned straight from the submitted DTO after mapping, without the
            // "null" text check that Update applies.
            dto.MNU_Image = vm.MenuDto.Image;
            var result = await _menuService.Add(dto);
            if (!result.Success)
            {
                response.message = result.Message;
                return response;
            }
            // Mapped from the same entity instance that was passed to Add, so the DTO and the
            // logged ID reflect whatever state Add left on it.
            var menuDto = _mapper.Map<Menu, MenuDto>(dto);
            var ipAddress = _httpContextAccessor.HttpContext.Connection.RemoteIpAddress?.ToString();
            _logService.AddLog(currentUser.data.ToString(), $"{nameof(DBKeys.MNU)}_{nameof(Menu).ToUpper()}", nameof(LogAction.ADD), dto.MNU_ID, true, LogType.Insert, ipAddress, null, menuDto);
            response.success = true;
            response.data = menuDto;
            await InvalidateAllWebCache();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Menu/Create");
            response.message = "Bir hata oluştu";
        }

        return response;
    }

    [Authorize(Policy = "Permissions:700")]
    [HttpGet("getall")]
    public async Task<GenericResponse<List<MenuDto>>> GetList(int? parentId)
    {
        GenericResponse<List<MenuDto>> response = new();
        try
        {
            var allMenus = await _menuService.GetList();
            if (!allMenus.Success)
            {
                response.message = allMenus.Message;
                return response;
            }

            // With no parentId, only top-level menus (null parent) are returned; otherwise only
            // direct children are returned, both ordered by MNU_Order. For example, parentId=5
            // returns the menus whose parent is 5 but not their own children.
            var menus = !parentId.HasValue ?
                    allMenus.Data.Where(x => x.MNU_ParentID == null).OrderBy(x => x.MNU_Order).ToList() :
                    allMenus.Data.Where(x => x.MNU_ParentID == parentId).OrderBy(x => x.MNU_Order).ToList();
            var dto = _mapper.Map<List<Menu>, List<MenuDto>>(menus);

            response.success = true;
            response.data = dto;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Menu/GetList");
            response.message = "Bir hata oluştu";
        }

        return response;
    }

    [Authorize(Policy = "Permissions:700")]
    [HttpGet("getbyid")]
    public async Task<GenericResponse<MenuDto>> GetByIdAsync(int id)
    {
        GenericResponse<MenuDto> response = new();
        try
        {
            var menuResult = await _menuService.GetByIdAsync(id);
            if (!menuResult.Success)
            {
                response.message = menuResult.Message;
                return response;
            }
            var dto = _mapper.Map<Menu, MenuDto>(menuResult.Data);

            response.success = true;
            response.data = dto;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error in Menu/GetById");
            response.message = "Bir hata oluştu";
        }

        return response;
    }
}
