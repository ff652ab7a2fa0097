/*
 * Serves HTTP endpoints under PageType/ that list, read, create, update and delete page types
 * through IPageTypeService, mapping between the PageType entity and PageTypeDto with AutoMapper.
 * Every action returns a GenericResponse. The write actions resolve the caller from the request
 * token, read the client IP from the HttpContext and record an audit entry through ILogService.
 * Edit compares a page type's comma-separated component slugs with the pages built from that type:
 * it adds page components for slugs that appear and removes them for slugs that disappear, then
 * saves the page type. Exceptions inside each try block are logged and turned into a fixed failure
 * message.
 */
using AutoMapper;
using Dashboard.Backend.BLL;
using Constant = Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Operation;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.DTO.PageType;
using Dashboard.Backend.DAL.DTO.User;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System.Linq.Expressions;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// The attribute route gives each action a path of the form PageType/&lt;action&gt;, for
    /// example PageType/list or PageType/delete?id=5.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    public class PageTypeController : ControllerBase
    {

        private readonly IHttpContextAccessor _httpcontextService;
        /// <summary>
        /// This field is static, so all controller instances share it and every constructor call
        /// replaces its value.
        /// </summary>
        public static IWebHostEnvironment _webHostEnvironment;
        private IPageTypeService _PageTypeService;
        private readonly ILogger<PageTypeController> _logger;
        private readonly IAuthManager _autManager;
        private IPageService _PageService;
        private IPageComponentService _PageComponentService;
        private IComponentService _ComponentService;

        /// <summary>
        /// These are page type ids whose pages Edit leaves untouched when a slug is dropped. Edit
        /// only looks at pages of the type being edited, so dropping a slug from one of these types
        /// removes nothing from its pages.
        /// </summary>
        static List<int> nonDeleteFromPages = new List<int>()
        {
            8,7,5,4,2,3
        };

        IMapper _mapper;
        private ILogService _logService;
        private IUserService _userService;
        private readonly IContainerService _containerService;

        /// <summary>
        /// The constructor only stores the injected services; the web host environment goes into
        /// the shared static field.
        /// </summary>
        public PageTypeController(IComponentService ComponentService, IMapper mapper, IPageComponentService PageComponentService, IPageService PageService, IWebHostEnvironment webHostEnvironment, IHttpContextAccessor httpcontextService, ILogService logService, IUserService userService,IContainerService containerService, IPageTypeService pageTypeService, ILogger<PageTypeController> logger, IAuthManager autManager)
        {
            _mapper = mapper;
            _PageTypeService = pageTypeService;
            _logger = logger;
            _autManager = autManager;
            _PageService = PageService;
            _PageComponentService = PageComponentService;
            _ComponentService = ComponentService;
            _mapper = mapper;
            _webHostEnvironment = webHostEnvironment;
            _httpcontextService = httpcontextService;
            _logService = logService;
            _userService = userService;
            _containerService = containerService;
        }

        /// <summary>
        /// Returns all page types, of any status, to admins. Mapping runs before the success check.
        /// When the service reports failure, the response comes back with no data, no message and
        /// success not set.
        /// </summary>
        [Authorize(Roles = "SystemAdmin,Admin")]
        [HttpGet("list")]
        public async Task<GenericResponse<List<PageTypeDto>>> GetList()
        {
            var response = new GenericResponse<List<PageTypeDto>>();

            try
            {
                var data = await _PageTypeService.GetList();
                var arrayItems = _mapper.Map<List<PageType>, List<PageTypeDto>>(data.Data);
                if (data.Success)
                {
                    response.data = arrayItems;
                    response.success = true;
                    return response;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageType/GetList");
                response.message = "Bir hata olu�tu";
                return response;
            }
            return response;
        }


        /// <summary>
        /// The DTO is bound from the form, with no request size limit. A nonzero Id that already
        /// resolves to a stored page type is refused. An Id of 0 skips the lookup and goes straight
        /// to Add.
        /// </summary>
        [Authorize(Roles = "SystemAdmin,Admin")]
        [HttpPost("create")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<PageTypeDto>> Create([FromForm] PageTypeDto vm)
        {
            var response = new GenericResponse<PageTypeDto>();
            try
            {
                // If the token cannot be resolved, the call ends here before anything is written.
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (currentUser.success == false)
                {
                    response.message = "Kullan�c� bulunamad�";
                    return response;
                }
                // A null component list becomes an empty string before mapping, so rows created
                // here never store a null list.
                if (vm.Components == null) { vm.Components = ""; }
                if (vm.Id != 0 && (_PageTypeService.GetById(vm.Id) != null))
                {
                    response.message = "Page Type already exists.";
                    response.success = false;
                    return response;
                }

                var dto = _mapper.Map<PageTypeDto, PageType>(vm);
                await _PageTypeService.Add(dto);

                // The audit entry records no old value because the row is new.
                string ip = _httpcontextService.HttpContext.Connection.RemoteIpAddress.ToString();
                _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "ADD", dto.PGT_ID, true, LogType.PAGE_TYPE, ip, null, dto);
                response.success = true;
                // The reply is mapped back from the entity that was passed to Add; it is not the
                // incoming vm.
                response.data = _mapper.Map<PageType, PageTypeDto>(dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageType/Create");
                response.message = "Bir hata olu�tu";
                return response;
            }
            return response;
        }


        /// <summary>
        /// Binds a view model that wraps a PageTypeDto and replaces the stored page type with the
        /// mapped values.
        /// </summary>
        [Authorize(Roles = "SystemAdmin,Admin")]
        [HttpPost("update")]
        public async Task<GenericResponse<PageTypeViewModel>> Update(PageTypeViewModel vm)
        {
            var response = new GenericResponse<PageTypeViewModel>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (currentUser.success == false)
                {
                    response.message = "Kullan�c� bulunamad�";
                    return response;
                }
                // This read happens before the update so the audit entry holds the state from
                // before the change.
                var oldvalue = _PageTypeService.GetById(vm.PageTypeDto.Id);
                var dto = _mapper.Map<PageTypeDto, PageType>(vm.PageTypeDto);
                var data = await _PageTypeService.Update(dto);
                string ip = _httpcontextService.HttpContext.Connection.RemoteIpAddress.ToString();
                if (data.Success)
                {
                    _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "EDIT", vm.PageTypeDto.Id, true, LogType.PAGE_TYPE, ip, oldvalue, dto);
                    response.success = true;
                    // On success the caller's own view model is sent back along with the service
                    // message.
                    response.data = vm;
                    response.message = data.Message;
                    return response;
                }
                // On failure the service message is logged in the old-value slot. The response
                // then falls through with success not set and no message.
                _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "ADD", vm.PageTypeDto.Id, false, LogType.PAGE_TYPE, ip, new { Message = data.Message }, dto);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageType/Update");
                response.message = "Bir hata olu�tu";
                return response;
            }
            return response;
        }

        [Authorize(Roles = "SystemAdmin,Admin")]
        [HttpGet("delete")]
        public async Task<GenericResponse<bool>> Delete(int id)
        {
            var response = new GenericResponse<bool>();
            try
            {
                var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
                if (currentUser.success == false)
                {
                    response.message = "Kullan�c� bulunamad�";
                    return response;
                }

                // A page type that any page still uses is refused. If the page lookup itself
                // reports failure, this check passes and deletion goes ahead.
                var pages = _PageService.GetPageListWithPredicate(x => x.PAG_TypeID == id);
                if (pages.Success && pages.Data.Any())
                {
                    response.success = false;
                    response.message = Constant.Messages.PageTypeUsing;
                    return response;
                }

                // An unknown id skips deletion, logs a failed entry and falls through to the
                // not-found reply at the end.
                var pagetype = _PageTypeService.GetById(id);
                string ip = _httpcontextService.HttpContext.Connection.RemoteIpAddress.ToString();

                if (pagetype != null)
                {
                    _PageTypeService.Delete(pagetype.PGT_ID);
                    // The deleted entity is logged as the new value, so the audit keeps its last
                    // contents.
                    _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "DELETE", id, true, LogType.PAGE_TYPE, ip, null, pagetype);
                    response.success = true;
                    response.data = true;
                    response.message = Constant.Messages.Delete;
                    return response;
                }
                _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "DELETE", id, false, LogType.PAGE_TYPE, ip, null, new { Message = Constant.Messages.ContentNotFound });
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageType/Delete");
                response.message = "Bir hata olu�tu";
                return response;
            }
            response.success = false;
            response.message = Constant.Messages.ContentNotFound;
            return response;
        }

        /// <summary>
        /// Matches the page type's component slugs against the pages of that type, then saves the
        /// new fields. Example: stored "a,b,c" and incoming "b,d". Here b is kept, d is added to
        /// every page of the type with order 2, and a and c are removed from those pages.
        /// </summary>
        [Authorize(Roles = "SystemAdmin,Admin")]
        [Route("edit")]
        [HttpPost]
        public async Task<GenericResponse<bool>> Edit([FromBody] PageTypeDto pageType, int userid)
        {
            var response = new GenericResponse<bool>();
            // The IP and caller are resolved outside the try block, so a failure here leaves the
            // action instead of producing the failure reply.
            string ip = _httpcontextService.HttpContext.Connection.RemoteIpAddress.ToString();
            var currentUser = await _autManager.GetUserIdFromTokenAsync(Request);
            if (currentUser.success == false)
            {
                response.message = "Kullan�c� bulunamad�";
                return response;
            }
            try
            {
                if (pageType.Components == null) { pageType.Components = ""; }

                // Components, pages and page components are each loaded once and filtered in
                // memory below. The page component snapshot is not reloaded after the additions,
                // so the removal phase only sees rows that were loaded here.
                var components = _ComponentService.GetList();
                var pages = _PageService.GetList(false, false, false);
                var pcom = _PageComponentService.GetList();

                //Page Type Update
                var dbpageType = _PageTypeService.GetById(pageType.Id);
                var oldvalue = _PageTypeService.GetById(pageType.Id);
                // newList starts as the stored slugs and oldList holds the incoming slugs. The
                // loop removes each matched slug from newList, so afterwards newList holds only
                // the slugs this edit drops. An unknown id leaves dbpageType null, and this line
                // then throws into the catch.
                List<string> newList = dbpageType.PGT_Components?.Split(',').ToList();
                List<string> oldList = pageType.Components?.Split(',').ToList();
                var mypages = pages.Data.Where(p => p.PAG_TypeID == pageType.Id).ToList();
                // This is the 1-based position of the current incoming slug and becomes the order
                // of an added top-level page component. For example, the third incoming slug gets
                // order 3 even when the earlier slugs were already present.
                var add = 1;
                foreach (var comp in oldList)
                {
                    if (!newList.Contains(comp))
                    {
                        var slugname = comp;

                        foreach (var t in mypages)
                        {
                            //Artan comp'leri ekle.
                            var containerList = await _containerService.GetListByPageIdAsync(t.PAG_ID);
                            // A slug with no matching component is skipped on every page.
                            var component = components.Data.FirstOrDefault(p => p.COM_Slug == slugname);
                            if (component != null)
                            {
                                var main = new PageComponent();
                                main.PCOM_PageID = t.PAG_ID;
                                main.PCOM_ComponentID = component.COM_ID;
                                main.PCOM_CreateDate = DateTime.Now;
                                main.PCOM_Status = 1;
                                main.PCOM_Name = component.COM_Name;
                                main.PCOM_Order = add;
                                // Each added component goes into the page's first container. A
                                // page with no containers makes this line throw, which sends the
                                // whole edit to the catch.
                                main.PCOM_ContainerID = containerList.Data.FirstOrDefault().CON_ID;
                                _PageComponentService.Add(main);
                                       
                                // Child components of the added component are copied as page
                                // components one level deep, all with order 1. Each is linked to
                                // main through both its parent id and its main id. These ids are
                                // read from main after Add, so they hold whatever PCOM_ID Add
                                // leaves on it.
                                var subcomponets = components.Data.Where(x => x.COM_ParentID == component.COM_ID);
                                foreach(var subcomp in subcomponets)
                                {
                                    var p = new PageComponent();
                                    p.PCOM_PageID = t.PAG_ID;
                                    p.PCOM_ComponentID = subcomp.COM_ID;
                                    p.PCOM_ParentID = main.PCOM_ID;
                                    p.PCOM_CreateDate = DateTime.Now;
                                    p.PCOM_Status = 1;
                                    p.PCOM_Name = subcomp.COM_Name;
                                    p.PCOM_Order = 1;
                                    p.PCOM_MainPcomID = main.PCOM_ID;
                                    p.PCOM_ContainerID = containerList.Data.FirstOrDefault().CON_ID;
                                    _PageComponentService.Add(p);
                                }
                                // The page type is saved once for each page that received a
                                // component. Its fields still hold the stored values at this
                                // point.
                                _PageTypeService.Update(dbpageType);
                            }
                        }
                    }
                    else
                    {

                        // A matched slug is removed from newList; an empty slug is never removed
                        // here.
                        if (!string.IsNullOrEmpty(comp))
                        {
                            newList.Remove(comp);
                        }

                    }
                    add++;
                }
                // Each entry left in newList is a slug that was stored but is missing from the
                // request.
                if (newList.Count() > 0)
                {
                    foreach (var comp in newList)
                    {
                        if (!string.IsNullOrEmpty(comp))
                        {
                            List<Page> _pages = new List<Page>();
                            try
                            {
                                // These are pages of this template that hold a page component
                                // whose component slug equals the dropped slug. If any page
                                // component points to a component id not in the list, the lookup
                                // finds no slug for it and that component matches nothing.
                                _pages = pages.Data.Where(t => pcom.Data.Where(x => x.PCOM_PageID == t.PAG_ID).ToList().Where(p => components.Data.FirstOrDefault(x => x.COM_ID == p.PCOM_ComponentID)?.COM_Slug == comp).Count() > 0 && t.PAG_TypeID == pageType.Id).ToList();
                            }
                            catch (Exception ex) { _pages = null; }
                            // An exception while finding the affected pages leaves _pages null.
                            // That skips removal for this slug only.
                            if (_pages != null)
                            {

                                foreach (var _page in _pages)
                                {
                                    // if you insert new pages and delete pagetype's new comp (message) is matter!
                                    if (!nonDeleteFromPages.Contains(_page.PAG_TypeID.Value))
                                    {
                                        // Only the first page component with this slug on the page
                                        // is removed; if a page holds it more than once, the
                                        // others stay.
                                        var _comp = pcom.Data.First(p => p.PCOM_PageID == _page.PAG_ID && components.Data.FirstOrDefault(x => x.COM_ID == p.PCOM_ComponentID)?.COM_Slug == comp);
                                        // Removal works bottom-up over two levels below _comp:
                                        // first grandchildren, then children, then _comp itself.
                                        // Each row is deleted after the rows that point at it.
                                        // Deeper descendants are not reached.
                                        var delfromnew = pcom.Data.Where(p => p.PCOM_ParentID == _comp.PCOM_ID);

                                        foreach (var subcomp in delfromnew)
                                        {
                                            var subcoms = pcom.Data.Where(p => p.PCOM_ParentID == subcomp.PCOM_ID);
                                            foreach (var vm in subcoms)
                                            {
                                                _PageComponentService.Delete(vm);
                                            }
                                        }
                                        foreach (var add1 in delfromnew)
                                        {
                                            _PageComponentService.Delete(add1);
                                        }
                                        _PageComponentService.Delete(_comp);
                                    }
                                }
                            }
                        }

                    }
                }
                // The page type fields are overwritten only after all page changes, using the
                // incoming DTO. Id is not copied, so the stored key stays the same.
                dbpageType.PGT_Name = pageType.Name;
                dbpageType.PGT_Components = pageType.Components;
                dbpageType.PGT_Slug = pageType.Slug;
                dbpageType.PGT_Status = pageType.Status;
                dbpageType.PGT_HasSubPage = pageType.HasSubPage;
                dbpageType.PGT_CssClass = pageType.CssClass;
                await _PageTypeService.Update(dbpageType);


                // The old value was read separately before the changes, so the log keeps the stored state.
                _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "EDIT", dbpageType.PGT_ID, true, LogType.PAGE_TYPE, ip, oldvalue, dbpageType);

                response.success = true;
                response.data = true;
                return response;
            }
            catch (Exception ex)
            {
                // The failure is logged with the exception message and the submitted DTO. data is
                // set to true here as well, so only success tells this reply apart from a
                // successful one.
                _logService.AddLog(currentUser.data.ToString(), "PGT_PAGE_TYPE", "ADD", pageType.Id, false, LogType.PAGE_TYPE, ip, new { Message = ex.Message }, pageType);
                _logger.LogError(ex, "Error in PageType/Edit");
                response.message = "Bir hata olu�tu";
                response.data = true;
                return response;
            }
            
        }



        /// <summary>
        /// Unlike the admin-only list, any authenticated user can call this; it returns page types
        /// whose status is 1. If the list is empty, the default response comes back without success
        /// set.
        /// </summary>
        [Authorize()]
        [HttpGet("available")]
        public async Task<GenericResponse<List<PageTypeDto>>> Available()
        {
            var response = new GenericResponse<List<PageTypeDto>>();
            try
            {
                var data = await _PageTypeService.GetList();
                if (data.Data.Any())
                {
                    var arrayItems = _mapper.Map<List<PageType>, List<PageTypeDto>>(data.Data.Where(t => t.PGT_Status == 1).ToList());
                    if (data.Success)
                    {
                        response.success = true;
                        response.data = arrayItems;
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageType/Available");
                response.message = "Bir hata olu�tu";
                return response;
            }
            return response;
        }

        /// <summary>
        /// Maps whatever GetById returns and reports success whether or not a row was found.
        /// </summary>
        [Authorize(Roles = "SystemAdmin,Admin")]
        [HttpGet("detail")]
        public async Task<GenericResponse<PageTypeDto>> Detail(int id)
        {
            var response = new GenericResponse<PageTypeDto>();
            try
            {
                var data = _PageTypeService.GetById(id);
                var arrayItems = _mapper.Map<PageType, PageTypeDto>(data);
                response.success = true;
                response.data = arrayItems;
                return response;

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageType/Detail");
                response.message = "Bir hata olu�tu";
                return response;
            }


        
        }

      
    }
}
