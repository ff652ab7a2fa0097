/*
 * Serves authorized HTTP endpoints that add, create, delete, reorder, rename, edit, list and
 * change the status of page components. Page components are per-page instances of component
 * definitions, placed in containers and nested as parent/child trees. Most write endpoints first
 * resolve the user from the request token. They then change data through the page-component
 * service, remove the page's "containerlist_{pageId}" memory-cache entry, queue a web-cache clear
 * through InvalidateWebCache and write an audit log entry. componentEkle, componentSil and
 * componentGuncelle recurse over child components, and PageComponentModel with getChildComponent
 * turns stored rows into nested view models. Several services sit in static fields that the
 * constructor assigns, so the nested model code can only use them after a controller instance has
 * been constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Mvc;
using AutoMapper;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Services;
using Dashboard.Backend.BLL.Managers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.BLL.DTO.Response;
using System.Net;
using System.Net.Mail;
using Microsoft.AspNetCore.Hosting;
using Dashboard.Backend.BLL.DTO.Request;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Dashboard.Backend.BLL.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Newtonsoft.Json;
using ClosedXML.Excel;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Caching.Memory;
using System.Linq.Expressions;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Ionic.Zip;

namespace Dashboard.Backend.Controllers
{
    [Route($"[controller]/")]
    [ApiController]
    [Authorize]
    public partial class PageComponentController : ControllerBase
    {
        /// <summary>
        /// Static so that the nested PageComponentModel can use it to build page item lists. Every
        /// controller construction overwrites it, so all instances and requests share the latest
        /// reference.
        /// </summary>
        private static IPageService _PageService;
        /// <summary>
        /// Receives the page-clear requests queued by InvalidateWebCache.
        /// </summary>
        private readonly ICacheInvalidationQueue _cacheInvalidationQueue;
        /// <summary>
        /// Static and shared. The constructor assigns it, and PageComponentModel's constructor and
        /// getChildComponent may also reassign it when they receive both optional service
        /// arguments.
        /// </summary>
        static IPageComponentService _pageComponentService;
        /// <summary>
        /// Static so that code outside an instance can reach the component definitions. The
        /// instance endpoints also use it to read definitions and their child definitions.
        /// </summary>
        static IComponentService _componentService;
        public static IWebHostEnvironment _webHostEnvironment;
        IUserService _userService;

        /// <summary>
        /// After each change, write endpoints remove the "containerlist_{pageId}" entry of the
        /// affected page here.
        /// </summary>
        private readonly IMemoryCache _memoryCache;

        private readonly IContainerService _containerService;

        private readonly IPageTypeService _pageTypeService;
        /// <summary>
        /// Static. PageComponentModel's constructor and getChildComponent read it to load a
        /// component definition when the PComponent navigation is not already filled.
        /// getChildComponent also uses it to resolve ref_comp children.
        /// </summary>
        static IComponentRepository _componentRepository;

        /// <summary>
        /// Static and assigned only by the constructor. The model-building code reads it to attach
        /// a ComponentType to definitions it loads itself.
        /// </summary>
        static IComponentTypeRepository _componentTypeRepository;

        /// <summary>
        /// Resolves the calling user's id from the request. When resolution fails or returns no
        /// result, the endpoints answer "Unauthorized" in the response body instead of throwing.
        /// </summary>
        private readonly IAuthManager _authManager;

        private readonly ILogger<PageComponentController> _logger;

        private ILogService _logService;

        /// <summary>
        /// Used only by Edit, to take a page snapshot before any field changes.
        /// </summary>
        private readonly IVersionService _versionService;

        /// <summary>
        /// Static. Every catch block that rethrows reads its "showerror" value, and only the exact
        /// string "true" makes exceptions propagate.
        /// </summary>
        private static IConfiguration Configuration;



        /// <summary>
        /// Receives the injected dependencies and copies the ones the class uses into fields. The
        /// static fields take new references on every construction, which is what makes them
        /// visible to the nested model types.
        /// </summary>
        public PageComponentController(IWebHostEnvironment webHostEnvironment, IHttpContextAccessor httpcontextService, IComponentTypeService componentTypeService, IComponentService componentService, IPageComponentService pageComponentService, IPageTypeService PageTypeService, IMapper mapper, IPageService PageService, IConfiguration configuration, ILogService logService, IUserService userService, IMemoryCache memoryCache, IContainerService containerService, IPageTypeService pageTypeService, IComponentRepository componentRepository, IComponentTypeRepository componentTypeRepository, IAuthManager authManager, ILogger<PageComponentController> logger, IVersionService versionService, ICacheInvalidationQueue cacheInvalidationQueue)
        {
            _cacheInvalidationQueue = cacheInvalidationQueue;
            Configuration = configuration;
            _PageService = PageService;
            _pageComponentService = pageComponentService;
            _componentService = componentService;
            _webHostEnvironment = webHostEnvironment;
            _logService = logService;
            _userService = userService;

            _memoryCache = memoryCache;
            _containerService = containerService;
            _pageTypeService = pageTypeService;

            _componentRepository = componentRepository;
            _componentTypeRepository = componentTypeRepository;

            _authManager = authManager;
            _logger = logger;
            _versionService = versionService;
        }

        /// <summary>
        /// Belirtilen sayfanın web (FE) cache'ini async olarak temizler.
        /// </summary>
        [NonAction]
        private void InvalidateWebCache(int pageId)
        {
            // Loads the page, builds its path as "/" plus the page's full URL, and queues a clear
            // keyed by the page slug. For example, a full URL of "about/team" gives "/about/team".
            // If the page is missing, the method returns without queuing anything. Any exception
            // is logged and swallowed, so a cache failure never turns an already saved change into
            // a failed response.
            try
            {
                var page = _PageService.GetPageById(pageId);
                if (page is null) return;
                string slug = "/" + _PageService.GetFullUrlForPage(page);
                _cacheInvalidationQueue.EnqueuePageClear(page.PAG_Slug, slug);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "InvalidateWebCache hata (pageId={PageId})", pageId);
            }
        }


        /// <summary>
        /// Adds a component from a posted model. It fills in a missing pageID from the container,
        /// checks that the page exists, authenticates the user, normalizes ParentID and
        /// ContainerId, and then delegates to componentEkle with isMain true. componentEkle inserts
        /// the component plus one level of child components. The userid query value goes to
        /// componentEkle, while the token's user id goes to the logs.
        /// </summary>
        [Authorize("Permissions:502")]
        [Route("add")]
        [HttpPost]
        public async Task<GenericResponse<object>> Add([FromBody] PageComponentAddModel _component, int userid)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            // Pre-filled so that a null body returns this response with only the empty data object
            // set. Success and message stay at their defaults.
            response.data = new PageComponentAddResponse();

            if (_component == null)
                return response;
            // Example: if pageID is 0 and ContainerId is 7, PageID becomes container 7's
            // CON_PageID. If container 7 is not found, PageID stays 0 and the next check rejects
            // the request.
            if (_component.PageID <= 0 && _component.ContainerId > 0)
            {
                ServiceResult<Container> containerResp = _containerService.GetById(_component.ContainerId);
                if (containerResp?.Data != null)
                    _component.PageID = containerResp.Data.CON_PageID;
            }
            if (_component.PageID <= 0)
            {
                response.success = false;
                response.message = "Geçersiz sayfa. pageID ya da geçerli bir ContainerId gönderilmelidir.";
                return response;
            }
            // The page must exist before authentication is attempted. An unknown page is therefore
            // reported even to callers whose token does not resolve.
            if (_PageService.GetById(_component.PageID)?.Data == null)
            {
                response.success = false;
                response.message = "Sayfa bulunamadı (pageID geçersiz).";
                return response;
            }

            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();
            try
            {
                // A ParentID of 0 means top level. It is turned into null because componentEkle
                // compares ParentID against the stored parent ids when computing order and the
                // main id.
                if (_component.ParentID == 0)
                    _component.ParentID = null;

                // A ContainerId of 0 means the first container returned for the page. If the page
                // has no containers, ContainerId stays 0 and the component is stored with that
                // value.
                if (_component.ContainerId == 0)
                {
                    var pagecontainers = await _containerService.GetListByPageIdAsync(_component.PageID);
                    if (pagecontainers.Data != null && pagecontainers.Data.Count > 0)
                    {
                        _component.ContainerId = pagecontainers.Data[0].CON_ID;
                    }
                }

                // componentEkle returns the entity re-read from the store, which is what the
                // response model is built from.
                var _pcom = componentEkle(_component, userid, true, null);


                response.success = true;

                // The cache entry and web cache are cleared only after the insert has succeeded,
                // so readers rebuild from the new data.
                _memoryCache.Remove($"containerlist_{_component.PageID}");

                InvalidateWebCache(_component.PageID);


                // Replaces the PageComponentAddResponse placeholder with the model itself,
                // including passive children.
                response.data = new PageComponentModel(_pcom, true);
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "ADD", null, true, LogType.WARNING, requestIpAddress, dataAssosiated: _component, parentId: _component.PageID);
            }
            catch (Exception ex)
            {
                // With "showerror" set to "true", the exception propagates to the framework.
                // Otherwise a failed ADD log is written and a generic message is returned.
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "ADD", null, false, LogType.WARNING, requestIpAddress, dataAssosiated: _component);

                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/Add");
                return response;
            }
            return response;
        }
        /// <summary>
        /// Creates a component on a page from a component slug, inside a container that must belong
        /// to that page. It then adds one child page component for each direct child definition of
        /// that component. Only one level of children is created here, unlike componentEkle, which
        /// also fills in values from the request.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpGet("create")]
        public async Task<GenericResponse<PageComponentAddResponse>> Create(int containerId, int pageId, string componentSlug, int userid)
        {
            GenericResponse<PageComponentAddResponse> response = new GenericResponse<PageComponentAddResponse>();
            response.data = new PageComponentAddResponse();
            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();
            try
            {
                // Matches on both the container id and the page id, so a container from another
                // page is reported as not found.
                var container = await _containerService.Get(x => x.CON_ID == containerId && x.CON_PageID == pageId);
                if (container?.Data == null)
                {
                    response.success = false;
                    response.message = "Container not found";
                    return response;
                }


                // Loads every page component with no filter and then selects the top-level ones of
                // this page in memory, only to count them for the new order.
                List<PageComponent> pageComponents = _pageComponentService.GetList(null).Data;

                // If no definition has this slug, newComponent is null and the COM_ID read below
                // throws. The catch block then turns that into the generic failure.
                Component newComponent = _componentService.GetByPredicate(p => p.COM_Slug == componentSlug).Data;

                var items = pageComponents.Where(p => p.PCOM_PageID == container.Data.CON_PageID && p.PCOM_ParentID == null);


                PageComponent component = new PageComponent();
                component.PCOM_PageID = pageId;
                component.PCOM_ComponentID = newComponent.COM_ID;
                component.PCOM_CreateDate = DateTime.Now;
                component.PCOM_Status = 1;
                component.PCOM_Name = newComponent.COM_Name;
                // Example: if the page already has 3 top-level components, the new one gets order
                // 4. The count spans all containers of the page, not only the target container.
                component.PCOM_Order = items.Count() + 1;
                component.PCOM_ContainerID = containerId;
                // The parent must be inserted first, because each child below reads
                // component.PCOM_ID as both its parent id and its main id.
                _pageComponentService.Add(component);

                // Child definitions are taken regardless of their COM_Status. componentEkle, by
                // contrast, only takes definitions whose status is greater than 0.
                var subcomponents = _componentService.GetList(x => x.COM_ParentID == newComponent.COM_ID).Data;
                foreach (var subcomp in subcomponents)
                {
                    PageComponent mini = new PageComponent();
                    mini.PCOM_PageID = container.Data.CON_PageID;
                    mini.PCOM_ComponentID = subcomp.COM_ID;
                    mini.PCOM_ParentID = component.PCOM_ID;
                    mini.PCOM_CreateDate = DateTime.Now;
                    mini.PCOM_Status = 1;
                    mini.PCOM_Name = subcomp.COM_Name;
                    mini.PCOM_Order = 1;
                    mini.PCOM_ContainerID = containerId;
                    mini.PCOM_MainPcomID = component.PCOM_ID;
                    // Children default to order 1 and take the definition's COM_Order when it has
                    // one.
                    if (subcomp.COM_Order.HasValue)
                        mini.PCOM_Order = subcomp.COM_Order.Value;
                    _pageComponentService.Add(mini);
                }

                _memoryCache.Remove($"containerlist_{pageId}");

                InvalidateWebCache(pageId);

                response.success = true;
                response.data.data = new PageComponentModel(component, true);
                // The CREATE log records the new top-level component's id. The children are not
                // logged separately.
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "CREATE", component.PCOM_ID, true, LogType.WARNING, requestIpAddress);
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "CREATE", null, false, LogType.WARNING, requestIpAddress, data: new { error = ex.Message });

                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/Create");
            }
            return response;
        }

        /// <summary>
        /// Deletes a page component and all of its descendants. The component is located by
        /// pageComponentID alone.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpGet("delete")]
        public async Task<GenericResponse<object>> Delete(int containerId, int pageComponentID, int userid)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();

            try
            {
                var currentItem = _pageComponentService.GetByPredicate(x => x.PCOM_ID == pageComponentID).Data;
                if (currentItem == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }



                // The model is built before deletion so that the log holds the full pre-delete
                // state. This includes its children, which are loaded through getChildComponent
                // and therefore must still exist.
                PageComponentModel pc = new PageComponentModel(currentItem, false);


                // Deletes the subtree bottom-up before the log entry and the cache clears run. A
                // failure partway leaves any rows already deleted removed.
                componentSil(currentItem);

                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "DELETE", pageComponentID, true, LogType.WARNING, requestIpAddress, dataAssosiated: pc, parentId: pc.pageID);

                // Uses the page id captured on the loaded entity, which stays available after the
                // row is deleted.
                _memoryCache.Remove($"containerlist_{currentItem.PCOM_PageID}");

                InvalidateWebCache(currentItem.PCOM_PageID);

                response.message = "Bileşen başarıyla silindi";
                response.success = true;
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "DELETE", pageComponentID, false, LogType.WARNING, requestIpAddress);

                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/Delete");
            }
            return response;
        }

        /// <summary>
        /// Deletes recursively, depth first. It loads only the ids and parent ids of the children,
        /// deletes each child's subtree, and deletes the node last. Example: if A has child B and B
        /// has child C, the order is C, then B, then A, so no child row outlives its parent.
        /// </summary>
        [NonAction]
        public void componentSil(PageComponent component)
        {
            // Overwrites the subPcoms collection of the passed entity with the projected children.
            // The recursion therefore walks the lightweight copies, not whatever was loaded
            // before.
            component.subPcoms = _pageComponentService.GetListWithType<PageComponent>(x => x.PCOM_ParentID == component.PCOM_ID, t => new PageComponent()
            {
                PCOM_ID = t.PCOM_ID,
                PCOM_ParentID = t.PCOM_ParentID,
            }).Data;

            if (component.subPcoms != null)
            {
                foreach (var item in component.subPcoms)
                {
                    componentSil(item);
                }

            }
            _pageComponentService.Delete(component);
        }

        /// <summary>
        /// Saves an ordering sent as a list. Top-level components take their 1-based list position,
        /// while nested ones keep the order value sent with them. Entries whose id and container
        /// pair matches no stored row are skipped but still use up a position. Example: [X top, Y
        /// child with order 5, Z top] gives X=1, Y=5, Z=3.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpPost("order")]
        public async Task<GenericResponse<PageComponentResponse>> Order([FromBody] List<PageComponentModel> components, int userid)
        {
            GenericResponse<PageComponentResponse> response = new GenericResponse<PageComponentResponse>();

            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();


            // Every page component is loaded once before the loop and matched in memory. This load
            // sits outside the try block, so its exceptions are not converted into a failure
            // response.
            var pageComponents = _pageComponentService.GetList(null).Data;
            int pageId = 0;


            int i;
            
            try
            {
                for (i = 0; i < components.Count; i++)
                {
                    // pageId ends up as the last entry's page, and that page is the only one whose
                    // caches are cleared.
                    pageId = components[i].pageID;
                    var _comp = pageComponents.FirstOrDefault(x => x.PCOM_ID == components[i].id && x.PCOM_ContainerID == components[i].containerId);
                    if (_comp == null) continue;

                    if (_comp.PCOM_ParentID is null)
                        _comp.PCOM_Order = i + 1;
                    else
                        _comp.PCOM_Order = components[i].order; 


                    _pageComponentService.Update(_comp);

                }



                // Reads the first entry's page for the log. An empty list throws here inside the
                // try block and ends as the generic failure.
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "ORDER", null, true, LogType.WARNING, requestIpAddress, dataAssosiated: components, parentId: components[0].pageID);
                response.success = true;

                _memoryCache.Remove($"containerlist_{pageId}");

                InvalidateWebCache(pageId);

            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "ORDER", null, false, LogType.WARNING, requestIpAddress);

                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/Order");
            }

            return response;
        }

        /// <summary>
        /// Moves one child to a new order within its parent's children and shifts the siblings
        /// whose order is at or above the target. Example: siblings a1, b2, c3, d4 with d moved to
        /// 2 gives b=3, c=4, d=2, so the result is a1, d2, b3, c4. This endpoint does not resolve a
        /// token or write a log.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpPost("updateorder")]
        public async Task<PageComponentResponse> updateorder([FromBody] PageComponentModel component)
        {
            PageComponentResponse response = new PageComponentResponse();
            try
            {
                int _pageid = 0;
                // Finds the parent among all page components and orders its subPcoms collection as
                // the service returned it. If the parent is missing, the access throws and the
                // exception text becomes the response message.
                List<PageComponent> components = _pageComponentService.GetList(null).Data.FirstOrDefault(x => x.PCOM_ID == component.parentID).subPcoms.OrderBy(t => t.PCOM_Order).ToList();

                // Siblings below the target order keep their values, so only the tail from the
                // target position onward is renumbered.
                List<PageComponent> comps = components.Where(t => t.PCOM_ID != component.id && t.PCOM_Order >= component.order).ToList();
                int _order = component.order + 1;
                foreach (var m in comps)
                {
                    _pageid = m.PCOM_PageID;

                    m.PCOM_Order = _order;
                    _order++;
                    _pageComponentService.Update(m);
                }
                PageComponent _comp = components.FirstOrDefault(t => t.PCOM_ID == component.id);

                _comp.PCOM_Order = component.order;
                _pageid = _comp.PCOM_PageID;
                _pageComponentService.Update(_comp);
                response.status = true;

                _memoryCache.Remove($"containerlist_{_pageid}");

                InvalidateWebCache(_pageid);
            }
            catch (Exception ex)
            {
                // Unlike the other endpoints, this returns the raw exception message and never
                // consults "showerror".
                response.status = false;
                response.message = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Inserts one page component built from an add model. When createSubs is true and the
        /// child-definition lookup succeeds, it also inserts one child per active child definition,
        /// taking values from ChildComponents where the ComponentID matches. The recursive call
        /// passes createSubs false, so each call builds at most one level below itself. The return
        /// value is the inserted row re-read by id.
        /// </summary>
        [NonAction]
        public PageComponent componentEkle(PageComponentAddModel ekle, int userid, bool isMain, int? _mainPcom, bool createSubs = true)
        {

            // For a main insert, the main id is inherited from the parent's PCOM_MainPcomID. It is
            // null when no row matches ParentID. Child calls keep the _mainPcom value passed in.
            if (isMain)
                _mainPcom = _pageComponentService.GetByPredicate(t => t.PCOM_ID == ekle.ParentID).Data?.PCOM_MainPcomID;
            // These are the siblings under the same page and parent, used only for their count.
            var maxOrder = _pageComponentService.GetList(t => t.PCOM_PageID == ekle.PageID && t.PCOM_ParentID == ekle.ParentID);

            PageComponent component = new PageComponent();
            // Status must be an integer string. A null or non-numeric value makes int.Parse throw,
            // and the caller's catch handles it.
            component.PCOM_Status = int.Parse(ekle.Status);
            // Children keep the requested Order. A top-level component is placed after its
            // siblings: with 4 siblings it gets order 5. If the sibling query reports failure, the
            // requested Order is used.
            component.PCOM_Order = ekle.ParentID != null ? ekle.Order : (maxOrder.Success ? maxOrder.Data.Count + 1 : ekle.Order);
            component.PCOM_Name = ekle.Name;
            component.PCOM_ComponentID = ekle.ComponentID;
            component.PCOM_CreateDate = DateTime.Now;
            component.PCOM_PageID = ekle.PageID;
            component.PCOM_ParentID = ekle.ParentID;
            component.PCOM_ContainerID = ekle.ContainerId;
            component.PCOM_MainPcomID = _mainPcom;
            Component dumcom = _componentService.GetByPredicate(t => t.COM_ID == ekle.ComponentID).Data;
            // Image and file types store the path value as sent, or "" when it is empty, together
            // with the value tag.
            if (ekle.TypeSlug == "image"|| ekle.TypeSlug == "file")
            {
                if (!string.IsNullOrEmpty(ekle.Value))
                {
                    string extension = "." + ekle.Value.Split('.').Last();
                    string fileName = ekle.Value.Substring(0, (ekle.Value.Length - extension.Length));
                    PropertyModelV2 properties = JsonConvert.DeserializeObject<PropertyModelV2>(dumcom.COM_Properties);
                    if (properties != null && !string.IsNullOrEmpty(properties.imageSize) && properties.imageSize.Contains(","))
                    {
                        string[] sizes = properties.imageSize.Split(',');
                        int width = 0;
                        Int32.TryParse(sizes.FirstOrDefault().ToString(), out width);
                        int height = 0;
                        Int32.TryParse(sizes.LastOrDefault().ToString(), out height);
                        component.PCOM_Value = ekle.Value;
                    }
                    else
                    {
                        component.PCOM_Value = ekle.Value;
                    }
                }
                else
                {
                    component.PCOM_Value = "";
                }
                component.PCOM_ValueTag = ekle.ValueTag;
            }
            else if (ekle.TypeSlug == "number")
            {
                // An empty value stores null. Any other text must parse as an integer, otherwise
                // int.Parse throws.
                component.PCOM_ValueInt = string.IsNullOrEmpty(ekle.Value) ? null : int.Parse(ekle.Value);
            }
            else if (ekle.TypeSlug == "date")
            {
                // Dates must match "yyyy-MM-dd" exactly under the invariant culture, otherwise
                // ParseExact throws.
                component.PCOM_ValueDate = string.IsNullOrEmpty(ekle.Value) ? null : DateTime.ParseExact(ekle.Value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
                component.PCOM_Value = ekle.Value;

            // The heading level is stored as a small JSON object in PCOM_Properties. Without one,
            // PCOM_Properties is not set by this method.
            if (!string.IsNullOrEmpty(ekle.HeadingLevel))
            {
                component.PCOM_Properties = JsonConvert.SerializeObject(new Dashboard.Backend.DAL.DTO.PcomPropertiesModel
                {
                    headingLevel = ekle.HeadingLevel
                });
            }
            // The parent row is inserted before its children, because the child models below read
            // comres.Data for their page, parent and container ids.
            var comres = _pageComponentService.Add(component);

            // Only the direct child definitions with COM_Status above 0 are taken. Deeper
            // definitions are not walked from here.
            var subcomps = _componentService.GetList(t => t.COM_ParentID == component.PCOM_ComponentID
            && t.COM_Status > 0);
            if (createSubs && subcomps.Success == true)
            {
                int sayac = subcomps.Data.Count;
                for (var i = 0; i < sayac; i++)
                {
                    Component _subitem = subcomps.Data[i];
                    // A child definition with no matching ChildComponents entry gets null values,
                    // so its value columns are stored empty.
                    PageComponentAddModel subcomp = ekle.ChildComponents?.FirstOrDefault(t => t.ComponentID == _subitem.COM_ID);

                    PageComponentAddModel _ekle = new PageComponentAddModel()
                    {
                        Name = _subitem.COM_Name,
                        TypeSlug = _subitem.ComponentType?.CMT_Slug,
                        Order = _subitem.COM_Order ?? 1,
                        ComponentID = _subitem.COM_ID,
                        PageID = comres.Data.PCOM_PageID,
                        ParentID = comres.Data.PCOM_ID,
                        ContainerId = (int)comres.Data.PCOM_ContainerID,
                        Status = _subitem.COM_Status.Value.ToString(),
                        Value = subcomp?.Value,
                        ValueDate = subcomp?.ValueDate,
                        ValueInt = subcomp?.ValueInt,
                        ValueTag = subcomp?.ValueTag,
                        HeadingLevel = subcomp?.HeadingLevel,
                    };

                    // isMain false keeps the main id that was resolved for the top component, and
                    // createSubs false stops grandchildren from being generated.
                    componentEkle(_ekle, userid, false, _mainPcom, false);

                }
            }
            // Re-reads the row so that the caller receives the stored state rather than the
            // locally built object.
            var resultcomp = _pageComponentService.GetByPredicate(x => x.PCOM_ID == component.PCOM_ID);
            component = resultcomp.Data;
            return component;
        }

        /// <summary>
        /// For every page component that uses orginalCompID, except the reference component itself,
        /// calls Create to add the component named by referansCompSlug into the same container and
        /// page. The original components are left in place. It returns the list of page ids
        /// visited, or an ok=false object at the first failure. Components created before that
        /// failure remain.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpGet("ConvertComponentToReferance")]
        public async Task<object> ConvertComponentToReferance(int orginalCompID,
        string referansCompSlug, int referansPcomId)
        {
            List<int> pageslist = new List<int>();
            var comps = _pageComponentService.GetList(t => t.PCOM_ComponentID == orginalCompID && t.PCOM_ID != referansPcomId);

            // The reference component must exist before any page is processed.
            var _tempPcom = _pageComponentService.GetById(referansPcomId);
            if (_tempPcom is null || !_tempPcom.Success)
            {
                return new { ok = false, message = "Referans Pcom Bulunamadı!" };
            }
            var referansPcom = _tempPcom.Data;

            foreach (var item in comps.Data)
            {
                pageslist.Add(item.PCOM_PageID);
                referansPcom.PCOM_PageID = item.PCOM_PageID;

                // Create reuses this request's token for authentication and writes its own cache
                // clears and logs for each page. A component with no container throws on .Value.
                var response = await Create(item.PCOM_ContainerID.Value, item.PCOM_PageID, referansCompSlug, 1);
                if (!response.success)
                {
                    return new { ok = false, message = response.message };
                }

            }

            return pageslist;
        }

        /// <summary>
        /// Edits a component tree. It first attempts a page snapshot, then applies
        /// componentGuncelle recursively, and finally clears the page caches. Per-component EDIT
        /// logs are written inside componentGuncelle, and only when a value actually changed.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpPost("edit")]
        public async Task<GenericResponse<PageComponentResponse>> Edit([FromBody] PageComponentModel _component, int userid)
        {

            GenericResponse<PageComponentResponse> response = new GenericResponse<PageComponentResponse>();

            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();

            // Save current state to version history BEFORE applying changes
            try
            {
                // A failure here is only logged, so the edit still goes ahead without a snapshot.
                // It runs before componentGuncelle so that any snapshot reflects the state before
                // the edit.
                await _versionService.CreateVersionAsync(
                    operation: 1,
                    pageId: _component.pageID,
                    pcomId: 0,
                    userId: tokenUserResult.data,
                    reason: null,
                    tag: null
                );
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Sayfa versiyon snapshot alınırken hata oluştu. PageId: {PageId}", _component.pageID);
            }

            try
            {

                // Runs the whole recursive update. An exception partway leaves any earlier updates
                // in place and is reported by the catch block below.
                componentGuncelle(_component, userId, requestIpAddress);

                _memoryCache.Remove($"containerlist_{_component.pageID}");

                InvalidateWebCache(_component.pageID);

                response.success = true;

            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }

                // The failure log records the error message as its data.
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "EDIT", _component.id, false, LogType.WARNING, requestIpAddress, data: new { error = ex.Message });

                response.success = false;
                response.message = "Bir hata oluştu";

                _logger.LogError(ex, "Error in PageComponent/Edit");

                return response;
            }
            return response;
        }

        /// <summary>
        /// Updates one component from the posted model and then recurses into its children, except
        /// custom_data ones. It touches the page's modify date and saves the component last, so
        /// children are saved before their parent. An EDIT log is written only when a value field
        /// differs from the JSON copy taken before any change.
        /// </summary>
        [NonAction]
        public void componentGuncelle(PageComponentModel guncel, string userId, string requestIp)
        {
            // A missing id leaves component null, and the first assignment below throws.
            PageComponent component = _pageComponentService.GetById(guncel.id).Data;
            PageComponent _snapshot = JsonConvert.DeserializeObject<PageComponent>(JsonConvert.SerializeObject(component)); // Deep copy to compare changes after update

            // status must be an integer string, otherwise int.Parse throws.
            component.PCOM_Status = int.Parse(guncel.status);
            // An order of 0 is stored as 1, and any other value is stored unchanged.
            component.PCOM_Order = guncel.order == 0 ? 1 : guncel.order;
            component.PCOM_Name = guncel.name;
            component.PCOM_ContainerID = guncel.containerId;
            component.PCOM_AnchorId = guncel.anchorId;
            var id = guncel.containerId;

            component.PCOM_ContainerID = guncel.containerId;


            // Each type slug writes only its own column. The other value columns keep their
            // previous contents.
            if (guncel.typeSlug == "image" || guncel.typeSlug == "file")
            {
                if (!string.IsNullOrEmpty(guncel.value))
                {
                    component.PCOM_Value = guncel.value;
                }
                else
                {
                    component.PCOM_Value = "";
                }
                component.PCOM_ValueTag = guncel.valuetag;
            }
            else if (guncel.typeSlug == "number"|| guncel.typeSlug == "page_ref_comp" || guncel.typeSlug == "program")
            {
                component.PCOM_ValueInt = string.IsNullOrEmpty(guncel.value) ? null : int.Parse(guncel.value);
            }
            else if (guncel.typeSlug == "date")
            {
                // Dates must match "yyyy-MM-dd" exactly, and an empty value clears the date.
                component.PCOM_ValueDate = string.IsNullOrEmpty(guncel.value) ? null : DateTime.ParseExact(guncel.value, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
                component.PCOM_Value = guncel.value;

            if (!string.IsNullOrEmpty(guncel.headingLevel))
            {
                component.PCOM_Properties = JsonConvert.SerializeObject(new Dashboard.Backend.DAL.DTO.PcomPropertiesModel
                {
                    headingLevel = guncel.headingLevel
                });
            }

            // Text, integer and tag are compared only when the old value was non-null, while the
            // date is always compared. Example: an old Value of "a" and a new one of "b" counts as
            // a change, but an old null Value and a new "b" does not, unless another field
            // differs.
            bool dataValueChanged = component is not null && guncel is not null && ((_snapshot.PCOM_Value != null && !_snapshot.PCOM_Value.Equals(component.PCOM_Value)) ||
            (_snapshot.PCOM_ValueDate != component.PCOM_ValueDate) ||
            (_snapshot.PCOM_ValueInt != null && !_snapshot.PCOM_ValueInt.Equals(component.PCOM_ValueInt)) ||
            (_snapshot.PCOM_ValueTag != null && !_snapshot.PCOM_ValueTag.Equals(component.PCOM_ValueTag)));
            if (component is not null && guncel is not null && (dataValueChanged))
            {
                var pcomm = new PageComponentModel(component, false);
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "EDIT", component.PCOM_ID, true, LogType.WARNING, requestIp, data: _snapshot, dataAssosiated: pcomm, parentId: pcomm.pageID);
            }

            if (guncel is not null && guncel.childComponents is not null && guncel.childComponents.Any())
            {
                // Children of type custom_data are skipped. All other children are updated with
                // the same user and IP for their own logs.
                foreach (var item in guncel.childComponents.Where(x => x.typeSlug != "custom_data").ToList())
                {
                    componentGuncelle(item, userId, requestIp);
                }
            }

            // Runs once per updated component, so a tree edit updates the page's modify date
            // several times.
            var page = _PageService.GetById(component.PCOM_PageID);
            if (page.Success)
            {
                var _page = page.Data;
                _page.PAG_ModifyDate = DateTime.Now;
                _PageService.Update(_page);
            }
            _pageComponentService.Update(component);
        }



        /// <summary>
        /// Renames a component. The new name is taken from componentName, not from name. The log
        /// records the state read before the change and the model built after it.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpPost("editname")]
        public async Task<GenericResponse<PageComponentResponse>> EditName([FromBody] PageComponentModel component, int userid)
        {
            GenericResponse<PageComponentResponse> response = new GenericResponse<PageComponentResponse>();
            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();

            try
            {

                PageComponent _component = _pageComponentService.GetById(component.id).Data;

                PageComponent _compBefore = _pageComponentService.GetById(component.id).Data;

                _component.PCOM_Name = component.componentName;

                _pageComponentService.Update(_component);


                PageComponentModel pcomm = new PageComponentModel(_component, false);
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "EDIT-NAME", component.id, true, LogType.WARNING, requestIpAddress, data: _compBefore, dataAssosiated: pcomm, parentId: pcomm.pageID);
                response.success = true;

                // The cache key uses the pageID sent by the client, not the stored page of the
                // component.
                _memoryCache.Remove($"containerlist_{component.pageID}");

                InvalidateWebCache(component.pageID);
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "EDIT-NAME", component.id, false, LogType.WARNING, requestIpAddress);

                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/EditName");
            }
            return response;
        }



        /// <summary>
        /// Lists a page's top-level components in order, each with its child tree. showpassives is
        /// passed down so that, when it is false, only children with status 1 are included. A
        /// top-level component whose model throws during construction is left out without any
        /// error.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpGet("list")]
        public GenericResponse<List<PageComponentModel>> List(int pageID, bool showpassives = false)
        {
            GenericResponse<List<PageComponentModel>> response = new GenericResponse<List<PageComponentModel>>();
            try
            {
                // An unknown page leaves page null, and the next line throws into the catch block,
                // whose message is the exception text.
                Page page = _PageService.GetById(pageID).Data;
                var resultComponents = _pageComponentService.GetList(x => x.PCOM_PageID == page.PAG_ID && x.PCOM_ParentID == null).Data.OrderBy(x => x.PCOM_Order).ToList();

                response.data = new List<PageComponentModel>();
                foreach (var item in resultComponents)
                {
                    try
                    {
                        PageComponentModel pcom = new PageComponentModel(item, showpassives);
                        response.data.Add(pcom);
                    }
                    catch (Exception)
                    {
                    }
                }
                response.success = true;
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                response.success = false;
                response.message = ex.Message;
            }
            return response;
        }


        /// <summary>
        /// Returns one page of a parent's children whose definition slug is multiple_file_item,
        /// ordered by order and then by id, and optionally filtered by search. totalCount is the
        /// count after filtering and before paging. Example: 45 matches with page 3 and pageSize 20
        /// skips 40 and returns 5 items, with totalCount 45.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpGet("listpaged")]
        public GenericResponse<PagedPageComponentResponse> ListPaged(int parentId, int page = 1, int pageSize = 20, string search = null)
        {
            GenericResponse<PagedPageComponentResponse> response = new GenericResponse<PagedPageComponentResponse>();
            try
            {
                var allComponents = _pageComponentService.GetList(x => x.PCOM_ParentID == parentId).Data ?? new List<PageComponent>();

                // Find the child page components that are file item components (multiple_file_item slug)
                var childComponentIds = allComponents.Select(x => x.PCOM_ComponentID).Distinct().ToList();
                // The definition ids are collected into a hash set, so each child is checked with
                // a constant-time lookup.
                var fileItemComponentIds = (_componentService.GetList(x => childComponentIds.Contains(x.COM_ID) && x.COM_Slug == "multiple_file_item").Data ?? new List<Component>()).Select(x => x.COM_ID).ToHashSet();

                var items = allComponents
                    .Where(x => fileItemComponentIds.Contains(x.PCOM_ComponentID))
                    .OrderBy(x => x.PCOM_Order)
                    .ThenBy(x => x.PCOM_ID)
                    .ToList();

                // filtering
                if (!string.IsNullOrWhiteSpace(search))
                {
                    // The search is a case-insensitive substring match on the value or the value
                    // tag, and null values count as empty.
                    items = items.Where(x =>
                        (x.PCOM_Value ?? "").Contains(search, StringComparison.OrdinalIgnoreCase) ||
                        (x.PCOM_ValueTag ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)
                    ).ToList();
                }

                // A page of 0 or less gives a negative skip, which LINQ treats as 0, so the first
                // page is returned.
                var pageItems = items.Skip((page - 1) * pageSize)
                                     .Take(pageSize)
                                     .Select(x => new PageComponentModel(x, true))
                                     .ToList();

                response.data = new PagedPageComponentResponse
                {
                    items = pageItems,
                    totalCount = items.Count
                };
                response.success = true;
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/ListPaged");
            }
            return response;
        }

        /// <summary>
        /// Response body for listpaged. items holds only the requested slice.
        /// </summary>
        public class PagedPageComponentResponse
        {
            public int totalCount { get; set; }
            public List<PageComponentModel> items { get; set; } = new List<PageComponentModel>();
        }

        /// <summary>
        /// Body of setstatus: the page component id and the status to store.
        /// </summary>
        public class SetPcomStatusRequest
        {
            public int id { get; set; }
            public int status { get; set; }
        }

        /// <summary>
        /// Stores the sent status on one component without checking its range. It logs the before
        /// and after models and clears the caches of the page the component belongs to.
        /// </summary>
        [Authorize("Permissions:502")]
        [HttpPost("setstatus")]
        public async Task<GenericResponse<object>> SetStatus([FromBody] SetPcomStatusRequest model, int userid)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            var tokenUserResult = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenUserResult == null || !tokenUserResult.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            string requestIpAddress = GenericHelper.GetIPAddress(Request);
            string userId = tokenUserResult.data.ToString();

            try
            {

                PageComponent component = _pageComponentService.GetById(model.id).Data;
                if (component == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }

                // The before-model is built before the status changes, and its child tree includes
                // passive children.
                PageComponentModel _modelBefore = new PageComponentModel(component, true);

                component.PCOM_Status = model.status;
                _pageComponentService.Update(component);
                _memoryCache.Remove($"containerlist_{component.PCOM_PageID}");
                InvalidateWebCache(component.PCOM_PageID);

                PageComponentModel _modelAfter = new PageComponentModel(component, true);
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "SET-STATUS", model.id, true, LogType.WARNING, requestIpAddress, data: _modelBefore, dataAssosiated: _modelAfter, parentId: _modelAfter.pageID);
                response.success = true;
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "SET-STATUS", model.id, false, LogType.WARNING, requestIpAddress);

                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/SetStatus");
            }
            return response;
        }


        /// <summary>
        /// Lists every top-level page component across all pages as an id string plus a "page title
        /// : component name" label. Unlike the other endpoints, it requires only an authenticated
        /// user, not permission 502.
        /// </summary>
        [Authorize]
        [HttpGet("listforreferances")]
        public GenericResponse<ReferansItemResponse> ListForReferances()
        {
            GenericResponse<ReferansItemResponse> response = new GenericResponse<ReferansItemResponse>();
            response.data = new ReferansItemResponse();
            try
            {
                List<ReferansItem> referanses = _pageComponentService.GetListWithType<ReferansItem>(x => x.PCOM_ParentID == null, t => new ReferansItem()
                {
                    pcomid = t.PCOM_ID.ToString(),
                    name = t.Page.PAG_Title + " : " + t.PCOM_Name,
                    pageID = t.PCOM_PageID,
                }).Data;
                // Only data is set on the inner response. Its status and message stay at their
                // defaults.
                response.data.data = referanses;
                response.success = true;
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/ListForReferances");
            }
            return response;
        }

        public class ReferansItemResponse
        {
            public bool status { get; set; }
            public string message { get; set; }
            public List<ReferansItem> data { get; set; }
        }

        public class ReferansItem
        {
            public string pcomid { get; set; }
            public string name { get; set; }
            public int pageID { get; set; }
        }


        /// <summary>
        /// Builds a sample model from a component definition. It loads the definition, its children
        /// with their own children, and a page component that uses it, then returns a model of the
        /// first child whose COM_TypeID is 12. If no child has that type, success is false and no
        /// message is set.
        /// </summary>
        [Authorize]
        [HttpGet("dummy")]
        public GenericResponse<PageComponentResponse> Dummy(int componentID)
        {
            GenericResponse<PageComponentResponse> response = new GenericResponse<PageComponentResponse>();
            response.data = new PageComponentResponse();
            try
            {
                var item = _componentService.GetById(componentID).Data;
                var subits = _componentService.GetList(x => x.COM_ParentID == item.COM_ID).Data;
                item.Pcom = _pageComponentService.GetByPcomComponentId(item.COM_ID).Data;
                if (item.Pcom is not null)
                {
                    item.Pcom.PCOM_ID = item.Pcom.PCOM_ID;
                    item.Pcom.PCOM_PageID = item.Pcom.PCOM_PageID;
                }

                foreach (var comp in subits)
                {
                    // Each child definition gets its own child definitions attached, so the model
                    // built from it sees two levels.
                    comp.SubComponents = _componentService.GetList(x => x.COM_ParentID == comp.COM_ID).Data;
                }

                var subitem = subits.FirstOrDefault(p => p.COM_TypeID == 12);

                if (subitem == null)
                {
                    response.success = false;
                    return response;
                }

                var duummyPcom = new PageComponentModel(subitem, true);
                response.data.data = new List<PageComponentModel>();
                response.data.data.Add(duummyPcom);
                response.success = true;
                response.data.status = true;
            }
            catch (Exception ex)
            {
                if (Configuration.GetSection("showerror").Get<string>() == "true")
                {
                    throw ex;
                }
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in PageComponent/Dummy");
            }
            return response;
        }

        /// <summary>
        /// Response wrapper used by updateorder and Dummy. data carries a list of models.
        /// </summary>
        public class PageComponentResponse
        {
            public bool status { get; set; }

            public string message { get; set; }

            public List<PageComponentModel> data { get; set; }

        }

        /// <summary>
        /// Response wrapper for Add and Create. data carries a single model.
        /// </summary>
        public class PageComponentAddResponse
        {

            public bool status { get; set; }

            public string message { get; set; }

            public PageComponentModel data { get; set; }

        }
        /// <summary>
        /// Add model. The JsonPropertyName attributes map the camelCase body names when the
        /// System.Text.Json serializer binds it. componentEkle also builds instances of it for
        /// child components.
        /// </summary>
        public class PageComponentAddModel
        {

            [JsonPropertyName("id")]
            public int Id { get; set; }

            [JsonPropertyName("pageID")]
            public int PageID { get; set; }

            [JsonPropertyName("componentID")]
            public int ComponentID { get; set; }

            [JsonPropertyName("order")]
            public int Order { get; set; }
            [JsonPropertyName("porder")]
            public int POrder { get; set; }

            [JsonPropertyName("name")]
            public string Name { get; set; }

            /// <summary>
            /// Kept as text and parsed with int.Parse in componentEkle, so it must hold an integer.
            /// </summary>
            [JsonPropertyName("status")]
            public string Status { get; set; }

            [JsonPropertyName("componentstatus")]
            public string ComponentStatus { get; set; }

            /// <summary>
            /// Add turns 0 into null, meaning a top-level component.
            /// </summary>
            [JsonPropertyName("parentID")]
            public int? ParentID { get; set; }

            [JsonPropertyName("typeSlug")]
            public string TypeSlug { get; set; }


            [JsonPropertyName("componentName")]
            public string ComponentName { get; set; }

            [JsonPropertyName("showInList")]
            public bool ShowInList { get; set; }

            /// <summary>
            /// Add uses 0 to mean the page's first container.
            /// </summary>
            [JsonPropertyName("containerId")]
            public int ContainerId { get; set; }

            [JsonPropertyName("value")]
            public string? Value { get; set; }

            [JsonPropertyName("valueint")]
            public int? ValueInt { get; set; }

            [JsonPropertyName("valuedate")]
            public DateTime? ValueDate { get; set; }

            [JsonPropertyName("valuetag")]
            public string? ValueTag { get; set; }
            [JsonPropertyName("headingLevel")]
            public string? HeadingLevel { get; set; }

            [JsonPropertyName("item_list")]
            public List<System.Text.Json.JsonElement>? ItemList { get; set; }
            [JsonPropertyName("properties")]
            public ComponentProperties? Properties { get; set; } = null;

            /// <summary>
            /// Supplies the values of child components. componentEkle matches each entry to a child
            /// definition by ComponentID.
            /// </summary>
            [JsonPropertyName("childComponents")]
            public List<PageComponentAddModel>? ChildComponents { get; set; } = null;

        }

        public class ComponentProperties
        {

            [JsonPropertyName("description")]
            public string Description { get; set; }
            [JsonPropertyName("image")]
            public string Image { get; set; }

            [JsonPropertyName("required")]
            public bool Required { get; set; }

            [JsonPropertyName("maxlength")]
            public int? MaxLength { get; set; }

            [JsonPropertyName("filetypes")]
            public string FileTypes { get; set; }

            [JsonPropertyName("items")]
            public System.Text.Json.JsonElement? Items { get; set; }
            [JsonPropertyName("imageSize")]
            public string ImageSize { get; set; }
            [JsonPropertyName("pagetype")]
            public string PageType { get; set; }
        }


        public partial class PageComponentModel
        {
            public int id { get; set; }
            public int pageID { get; set; }
            public int componentID { get; set; }
            /// <summary>
            /// Both order and porder are filled from PCOM_Order by the mapping constructor.
            /// </summary>
            public int order { get; set; }
            public int porder { get; set; }
            public string name { get; set; }
            public IFormFile File { get; set; }
            /// <summary>
            /// The numeric PCOM_Status as text. componentGuncelle parses it back with int.Parse.
            /// </summary>
            public string status { get; set; }
            public string componentstatus { get; set; }
            /// <summary>
            /// Null marks a top-level component.
            /// </summary>
            public int? parentID { get; set; }
            public PropertyModelV2 properties { get; set; }
            public string typeSlug { get; set; }
            public string slug { get; set; }
            public string headingLevel { get; set; }
            public List<item_listmodel> item_list { get; set; } = new List<item_listmodel>();
            /// <summary>
            /// Built recursively through getChildComponent and ordered by order.
            /// </summary>
            public List<PageComponentModel> childComponents { get; set; } = new List<PageComponentModel>();
            public string componentName { get; set; }
            public bool showInList { get; set; }
            /// <summary>
            /// A single text form of whichever typed column holds the value. The mapping
            /// constructor chooses the column by typeSlug.
            /// </summary>
            public string value { get; set; }
            public string valuetag { get; set; }
            public int? valueint { get; set; }
            public DateTime? valuedate { get; set; }
            public string anchorId { get; set; }
            public int containerId { get; set; }




            /// <summary>
            /// Maps a stored page component to the view model. When both optional services are
            /// given, they replace the shared static fields for all later callers. If PComponent is
            /// not loaded, the definition and its type are fetched from the static repositories. It
            /// then copies the fields, builds the child tree, derives value from the type slug, and
            /// fills item_list for page and checklist types.
            /// </summary>
            public PageComponentModel(PageComponent component, bool showpassives, IPageComponentService pageComponentService = null, IComponentRepository componentRepository = null)
            {
                if (pageComponentService != null && componentRepository != null)
                {
                    _pageComponentService = pageComponentService;
                    _componentRepository = componentRepository;
                }
                // Builds a fresh Component from the repository detail and attaches the
                // ComponentType from the type repository. An unknown component id leaves comDetail
                // null, and its first use throws.
                if (component.PComponent == null)
                {
                    Component comDetail = _componentRepository.GetDetail(component.PCOM_ComponentID);
                    ComponentType comType = _componentTypeRepository.Get(x => x.CMT_ID == comDetail.COM_TypeID);
                    Component comp = _componentRepository.GetDetail(component.PCOM_ComponentID);
                    component.PComponent = new Component()
                    {
                        COM_CreateDate = comDetail.COM_CreateDate,
                        COM_ID = comDetail.COM_ID,
                        COM_Name = comDetail.COM_Name,
                        COM_Order = comDetail.COM_Order,
                        COM_ParentID = comDetail.COM_ParentID,
                        COM_Properties = comDetail.COM_Properties,
                        COM_ShowInList = comDetail.COM_ShowInList,
                        COM_Slug = comDetail.COM_Slug,
                        COM_Status = comDetail.COM_Status,
                        COM_TypeID = comDetail.COM_TypeID,
                        ComponentType = comType
                    };
                }

                try
                {
                    // These defaults apply whenever nothing below overrides them. valueint is set
                    // to 0 here.
                    value = "";
                    valuetag = "";
                    valuedate = component.PCOM_ValueDate;
                    valueint = 0;
                    this.id = component.PCOM_ID;
                    this.pageID = component.PCOM_PageID;
                    this.componentID = component.PCOM_ComponentID;
                    this.order = (int)component.PCOM_Order;
                    porder = (int)component.PCOM_Order;
                    this.name = component.PCOM_Name;
                    this.status = component.PCOM_Status.ToString();
                    this.parentID = component.PCOM_ParentID;
                    this.containerId = component.PCOM_ContainerID ?? 0;

                    try
                    {
                        // If reading the definition status throws, componentstatus becomes "" and
                        // the rest of the mapping still runs.
                        componentstatus = component.PComponent.COM_Status.ToString();
                    }
                    catch (Exception)
                    {
                        componentstatus = "";
                    }

                    showInList = component.PComponent.COM_ShowInList ?? false;
                    properties = new PropertyModelV2(component.PComponent.COM_Properties);
                    typeSlug = component.PComponent.ComponentType.CMT_Slug;
                    slug = component.PComponent.COM_Slug;
                    // Reads headingLevel back from the JSON that componentEkle and
                    // componentGuncelle store, and uses null when no properties are stored.
                    headingLevel = string.IsNullOrEmpty(component.PCOM_Properties) ? null : new Dashboard.Backend.DAL.DTO.PcomPropertiesModel(component.PCOM_Properties).headingLevel;

                    // childcomponent datasını modele atar.
                    childComponents = getChildComponent(component, showpassives, pageComponentService).OrderBy(t => t.order).ToList();


                    componentName = component.PComponent.COM_Name;


                    // With text present, the slug picks the source. image, file and
                    // multiple_file_item copy the text and tag, integer types show PCOM_ValueInt,
                    // date shows "yyyy-MM-dd", and every other slug, dropdown included, shows the
                    // text. Without text, later checks overwrite earlier ones, so the tag beats
                    // the integer, which beats the date. Example: no text, ValueInt 5 and ValueTag
                    // "x" gives a value of "x".
                    if (component.PCOM_Value != null)
                    {
                        if (typeSlug == "dropdown")
                        {
                            value = component.PCOM_Value;
                        }
                        if (typeSlug == "image"|| typeSlug== "file"|| typeSlug== "multiple_file_item")
                        {
                            value = component.PCOM_Value;

                            valuetag = component.PCOM_ValueTag;

                        }
                        else if (typeSlug == "number" || typeSlug == "page_ref_comp"|| typeSlug == "program")
                        {
                            value = component.PCOM_ValueInt == null ? "" : component.PCOM_ValueInt.ToString();
                        }
                        else if (typeSlug == "date")
                        {
                            value = component.PCOM_ValueDate.HasValue ? component.PCOM_ValueDate.Value.ToString("yyyy-MM-dd") : "";
                        }
                        else
                            value = component.PCOM_Value;
                    }
                    else
                    {
                        if (component.PCOM_ValueDate != null)
                        {
                            value = component.PCOM_ValueDate.Value.ToString("yyyy-MM-dd");
                        }
                        if (component.PCOM_ValueInt != null)
                        {
                            value = component.PCOM_ValueInt.ToString();
                        }
                        if (component.PCOM_ValueTag != null)
                        {
                            value = component.PCOM_ValueTag;
                        }

                    }

                    try
                    {
                        // Page pickers list active pages (PAG_Status above 0) through the static
                        // page service. When properties.pagetype is set, the list is narrowed to
                        // that numeric page type id.
                        if (typeSlug == "page")
                        {
                            item_list = new List<item_listmodel>();
                            if (string.IsNullOrEmpty(properties.pagetype))
                            {
                                var resultpages = _PageService.GetListWithType<Page>(t => t.PAG_Status > 0, t => new Page()
                                {
                                    PAG_ID = t.PAG_ID,
                                    PAG_Title = t.PAG_Title

                                });

                                if (resultpages.Success)
                                {
                                    foreach (var page in resultpages.Data)
                                    {
                                        item_list.Add(new item_listmodel()
                                        {
                                            id = page.PAG_ID.ToString(),
                                            name = page.PAG_Title

                                        });
                                    }
                                }
                            }
                            else
                            {
                                // pagetype is parsed with int.Parse inside the query, so a
                                // non-numeric value fails the listing.
                                var resultpages = _PageService.GetListWithType<Page>(t => t.PAG_Status > 0
                                && t.PAG_TypeID == int.Parse(properties.pagetype), t => new Page()
                                {
                                    PAG_ID = t.PAG_ID,
                                    PAG_Title = t.PAG_Title

                                });
                                if (resultpages.Success)
                                {
                                    foreach (var page in resultpages.Data)
                                    {
                                        item_list.Add(new item_listmodel()
                                        {
                                            id = page.PAG_ID.ToString(),
                                            name = page.PAG_Title

                                        });
                                    }
                                }

                            }


                        }

                        // Checklist options come from properties.items as comma-separated
                        // "id|name" pairs. Example: "1|Red,2|Blue" gives (1, Red) and (2, Blue),
                        // while an entry without '|' such as "x" gives (x, x).
                        if (typeSlug == "checklist")
                        {
                            item_list = new List<item_listmodel>();
                            try
                            {
                                string[] parts = properties.items.Split(',');

                                foreach (var item in parts)
                                {
                                    item_list.Add(new item_listmodel()
                                    {
                                        id = item.Split('|').FirstOrDefault(),
                                        name = item.Split('|').LastOrDefault()
                                    });
                                }
                            }
                            catch (Exception)
                            {
                                // If items is null or splitting fails, the list holds a single
                                // empty option instead of throwing.
                                item_list.Add(new item_listmodel()
                                {
                                    id = "",
                                    name = ""
                                });
                            }

                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }

                }
                catch
                {
                    throw;
                }
            }

            public PageComponentModel()
            {
            }
        }
        public class Disctrict
        {
            public string id { get; set; }
            public string name { get; set; }
        }

        /// <summary>
        /// Typed view of a definition's COM_Properties JSON. The string constructor copies the
        /// parsed fields, leaves everything at its default for a null or empty string, and rethrows
        /// when the JSON cannot be parsed.
        /// </summary>
        public class PropertyModelV2
        {
            public string description { get; set; }
            public string image { get; set; }
            public Boolean required { get; set; }
            public string maxlength { get; set; }
            public string filetypes { get; set; }
            /// <summary>
            /// Comma-separated "id|name" pairs, read by the checklist branch of PageComponentModel.
            /// </summary>
            public string items { get; set; }
            /// <summary>
            /// A "width,height" pair, which componentEkle splits on the comma.
            /// </summary>
            public string imageSize { get; set; }
            /// <summary>
            /// A numeric page type id as text, parsed with int.Parse when page picker options are
            /// listed.
            /// </summary>
            public string pagetype { get; set; }

            public PropertyModelV2(string _value)
            {
                if (!string.IsNullOrEmpty(_value))
                {
                    try
                    {
                        var _prop = JsonConvert.DeserializeObject<PropertyModelV2>(_value);
                        description = _prop.description;
                        required = _prop.required;
                        image = _prop.image;
                        maxlength = _prop.maxlength;
                        filetypes = _prop.filetypes;
                        items = _prop.items;
                        imageSize = _prop.imageSize;
                        pagetype = _prop.pagetype;
                    }
                    catch (Exception ex)
                    {
                        throw ex;
                    }
                }

            }

            public PropertyModelV2()
            {
            }
        }

        public class item_listmodel
        {
            public string id { get; set; }
            public string name { get; set; }
        }
        /// <summary>
        /// Builds the child models of a page component. It runs only when _component.subPcoms is
        /// non-null, but it queries the children afresh, keeping those with status 1 unless
        /// showpassives is set, ordered by PCOM_Order. Each child is mapped through the
        /// PageComponentModel constructor, which calls back here, so the whole subtree is built
        /// recursively.
        /// </summary>
        private static List<PageComponentModel> getChildComponent(PageComponent _component, bool showpassives = false, IPageComponentService pageComponentService = null, IComponentRepository componentRepository = null)
        {
            JsonSerializerSettings _jsonSettings = new JsonSerializerSettings();
            _jsonSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

            List<PageComponentModel> responselist = new List<PageComponentModel>();
            try
            {
                // A null subPcoms returns an empty list, even if child rows exist in the store.
                if (_component.subPcoms != null)
                {
                    // The model constructor passes only the service, so componentRepository is
                    // null on that path and the shared fields stay unchanged.
                    if (pageComponentService != null && componentRepository != null)
                    {
                        _pageComponentService = pageComponentService;
                        _componentRepository = componentRepository;
                    }
                    // Same definition loading as in the model constructor, with properties, Status
                    // and usecount also copied.
                    if (_component.PComponent == null)
                    {
                        Component comDetail = _componentRepository.GetDetail(_component.PCOM_ComponentID);
                        ComponentType comType = _componentTypeRepository.Get(x => x.CMT_ID == comDetail.COM_TypeID);
                        Component comp = _componentRepository.GetDetail(_component.PCOM_ComponentID);
                        _component.PComponent = new Component()
                        {
                            properties = comDetail.properties,
                            Status = comDetail.Status,
                            usecount = comDetail.usecount,
                            ComponentType = comType,
                            COM_CreateDate = comDetail.COM_CreateDate,
                            COM_ID = comDetail.COM_ID,
                            COM_Name = comDetail.COM_Name,
                            COM_Order = comDetail.COM_Order,
                            COM_ParentID = comDetail.COM_ParentID,
                            COM_Properties = comDetail.COM_Properties,
                            COM_ShowInList = comDetail.COM_ShowInList,
                            COM_Slug = comDetail.COM_Slug,
                            COM_Status = comDetail.COM_Status,
                            COM_TypeID = comDetail.COM_TypeID
                        };
                    }
                    // If the query returns null Data, listpcom is null and the loop below throws.
                    var listpcom = _pageComponentService.GetList(t => t.PCOM_ParentID == _component.PCOM_ID &&
                    (showpassives == true || t.PCOM_Status == 1)).Data?.ToList().OrderBy(t => t.PCOM_Order).ToList();
                    foreach (var pcom in listpcom)
                    {
                        // For a ref_comp child, the top-level definition with the same slug is
                        // found, and GetComponentByParentId is called with its id. The result's
                        // COM_ParentID becomes PCOM_ComponentID, and a copy of the result becomes
                        // PComponent. These changes are made only on the loaded entity and are not
                        // saved here.
                        if(pcom?.PComponent?.ComponentType?.CMT_Slug == "ref_comp")
                        {
                             var getReferans =   _componentRepository.Get(t=>t.COM_Slug == pcom.PComponent.COM_Slug && t.COM_ParentID == null);
                            Component pReferansParent =    _componentRepository.GetComponentByParentId(getReferans.COM_ID);
                            pcom.PCOM_ComponentID = pReferansParent.COM_ParentID.Value;
                            pcom.PComponent = new Component() { ComponentType = pReferansParent.ComponentType, COM_CreateDate = pReferansParent.COM_CreateDate, COM_ID = pReferansParent.COM_ID, COM_Name = pReferansParent.COM_Name, COM_Order = pReferansParent.COM_Order, COM_ParentID = pReferansParent.COM_ParentID, COM_Properties = pReferansParent.COM_Properties, COM_ShowInList = pReferansParent.COM_ShowInList, COM_Slug = pReferansParent.COM_Slug, COM_Status = pReferansParent.COM_Status, COM_TypeID = pReferansParent.COM_TypeID};
                        }
                        // The child model is built from the possibly substituted definition, so a
                        // ref_comp child is shown with the referenced component's slug, type and
                        // properties.
                        PageComponentModel scm = new PageComponentModel(pcom, showpassives);
                        responselist.Add(scm);
                    }
                }

            }
            catch (Exception)
            {

                throw;
            }


            return responselist;
        }
    }
}
