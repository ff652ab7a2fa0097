/*
 * HTTP endpoints for creating, editing, deleting, copying, listing, exporting and inspecting
 * components, plus setting a component's image. Most write actions first resolve the caller's user
 * id from the request through _authManager and stop early with a message if that fails. They then
 * hand the view model or id, the user id and the raw Request to _componentManager and return its
 * response unchanged. Read actions skip the user lookup. Every action catches exceptions, logs
 * them as critical and returns a generic failure instead of letting them propagate. SetImage is
 * the one action that edits the entity itself through _ComponentService.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Resource;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Filter;
using Dashboard.Backend.DAL.DTO;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.Hosting;
using System.Transactions;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// The [controller] token takes the class name without its "Controller" suffix, so the actions
    /// resolve to paths such as Component/delete and Component/setimage.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    public class ComponentController : ControllerBase
    {
        private readonly ILogger<ComponentController> _logger;
        private readonly IComponentManager _componentManager;
        private readonly IAuthManager _authManager;
        private readonly IHttpContextAccessor _httpcontextService;
        /// <summary>
        /// Static, so every instance writes this one shared field on construction, and all
        /// instances read the last value written.
        /// </summary>
        public static IWebHostEnvironment _webHostEnvironment;
        private IComponentService _ComponentService;
        private IPageComponentService _PageComponentService;
        public List<Component> deleteList = new List<Component>();
        private IMapper _mapper;
        public ComponentController(IPageComponentService PageComponentService, IMapper mapper, IComponentService ComponentService, IWebHostEnvironment webHostEnvironment, IHttpContextAccessor httpcontextService, IComponentManager componentManager, IAuthManager authManager, ILogger<ComponentController> logger)
        {
            _ComponentService = ComponentService;
            _mapper = mapper;
            _webHostEnvironment = webHostEnvironment;
            _httpcontextService = httpcontextService;
            _PageComponentService = PageComponentService;
            _componentManager = componentManager;
            _authManager = authManager;
            _logger = logger;
        }

        [Authorize("Permissions:252")]
        [HttpGet("delete")]
        public async Task<GenericResponse<object>> Delete(int componentID)
        {
            // The response is created before the try so the catch block can fill in and return the
            // same object.
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                // token.data carries the user id handed to the manager. On failure only message is
                // set before returning, and success is left as constructed.
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // This is the one component write that awaits an async manager call. The manager's
                // response, success or failure, goes back to the client unchanged.
                var r = await _componentManager.DeleteAsync(componentID, token.data, Request);
                return r;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/Delete");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// [DisableRequestSizeLimit] removes the request body size cap for this action only, so
        /// large component payloads are accepted here but not by createwithchildren or createbatch.
        /// </summary>
        [Authorize("Permissions:250")]
        [HttpPost("create")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> Create(ComponentViewModel vm)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The manager call is synchronous. The action is async only because of the token
                // lookup above.
                return _componentManager.Create(vm, token.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/Create");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Takes a bare ComponentDto from the JSON body rather than a form-bound view model.
        /// </summary>
        [Authorize("Permissions:250")]
        [HttpPost("createwithchildren")]
        public async Task<GenericResponse<object>> CreateWithChildren([FromBody] ComponentDto componentDto)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // Wraps the DTO in a ComponentViewModel so the manager receives the same
                // view-model type as Create, with only ComponentDto set.
                ComponentViewModel vm = new ComponentViewModel()
                {
                    ComponentDto = componentDto
                };
                return _componentManager.CreateWithChildren(vm, token.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/CreateWithChildren");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize("Permissions:250")]
        [HttpPost("createbatch")]
        public async Task<GenericResponse<List<object>>> CreateBatch([FromBody] List<ComponentDto> components)
        {
            // The response wraps a List<object>, so the early-return and error paths send back a
            // list-typed response with no list filled in here.
            GenericResponse<List<object>> res = new GenericResponse<List<object>>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The whole list goes to the manager in a single call together with the one
                // resolved user id.
                return _componentManager.CreateBatch(components, token.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/CreateBatch");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Returns a ContentResult instead of a GenericResponse so the JSON text is produced here,
        /// with its own serializer settings, rather than by the output formatter.
        /// </summary>
        [Authorize("Permissions:253")]
        [HttpGet("exportwithchildren")]
        public ContentResult ExportWithChildren(int id)
        {
            try
            {
                var json = _componentManager.ExportWithChildren(id);
                // DefaultContractResolver writes property names exactly as they are declared on
                // the exported object.
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver(),
                    Formatting = Formatting.Indented //Bunu kullanmasak tek satır halinde geliyor.
                };
                var jsonString = JsonConvert.SerializeObject(json, settings);

                return new ContentResult
                {
                    Content = jsonString,
                    ContentType = "application/json"
                };
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/ExportWithChildren");
                // Newtonsoft serializes the tuple through its public properties, so the body is
                // {"Item1":false,"Item2":"Bir hata oluştu"} with status 500. This is unlike the
                // other actions, which report failure inside a GenericResponse.
                var msg = JsonConvert.SerializeObject(new Tuple<bool, string>(false, "Bir hata oluştu"));
                return new ContentResult
                {
                    Content = msg,
                    ContentType = "application/json",
                    StatusCode = 500
                };
            }
        }

        [Authorize("Permissions:251")]
        [HttpPost("edit")]
        public async Task<GenericResponse<object>> Edit(ComponentViewModel vm)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // Edit hands the manager the whole view model. Which fields change is decided
                // there.
                return _componentManager.Edit(vm, token.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/Edit");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize("Permissions:253")]
        [HttpGet("getbyid")]
        public async Task<GenericResponse<ComponentDto>> GetById(int id)
        {
            GenericResponse<ComponentDto> res = new GenericResponse<ComponentDto>();
            try
            {
                // No user lookup is needed for reads. A failed lookup inside the manager comes
                // back as its own response, not as an exception.
                var r = _componentManager.GetById(id);
                return r;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/GetById");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Bir komponentin hangi sayfalarda kullanıldığını döndürür
        /// </summary>
        /// <param name="componentId">Komponent ID</param>
        [Authorize("Permissions:253")]
        [HttpGet("usagepages")]
        public GenericResponse<List<ComponentUsagePageDto>> GetUsagePages(int componentId)
        {
            GenericResponse<List<ComponentUsagePageDto>> res = new GenericResponse<List<ComponentUsagePageDto>>();
            try
            {
                var r = _componentManager.GetUsagePages(componentId);
                return r;
            }
            catch (Exception ex)
            {
                // {ComponentId} is a message-template placeholder, so the id is logged as a named
                // structured property as well as in the text.
                _logger.LogCritical(ex, "Error in Component/GetUsagePages. componentId={ComponentId}", componentId);
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Copy is a GET that creates data, and it is gated by the same policy as create and
        /// createbatch.
        /// </summary>
        [Authorize("Permissions:250")]
        [HttpGet("copy")]
        public async Task<GenericResponse<object>> Copy(int componentID)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                return _componentManager.Copy(componentID, token.data, Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/Copy");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        [Authorize("Permissions:253")]
        [HttpGet("getall")]
        public async Task<GenericResponse<List<ComponentDto>>> List(int parentID, bool onlyActive = false)
        {
            GenericResponse<List<ComponentDto>> res = new GenericResponse<List<ComponentDto>>();
            try
            {
                // onlyActive defaults to false when the query string omits it, so by default the
                // manager is asked for all children of parentID.
                var r = _componentManager.GetAll(parentID, onlyActive);
                return r;
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in Component/List");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }

        /// <summary>
        /// Component'in Image alanını günceller
        /// </summary>
        /// <param name="request">Component ID ve Image URL içeren request</param>
        /// <returns></returns>
        [Authorize("Permissions:251")]
        [HttpPost("setimage")]
        public async Task<GenericResponse<object>> SetImage([FromBody] SetImageRequest request)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                // With a null body, request?.ComponentId is a null int? and null <= 0 is false,
                // but IsNullOrEmpty(null) is true, so the request is still rejected. Examples:
                // ComponentId 0 is rejected, and ComponentId 5 with an empty ImageUrl is rejected.
                if (request?.ComponentId <= 0 || string.IsNullOrEmpty(request?.ImageUrl))
                {
                    res.message = "Component ID ve Image URL gerekli";
                    return res;
                }

                // Component'i bul
                var component = _ComponentService.GetById(request.ComponentId);
                // The component is looked up before the user, so a missing component reports "not
                // found" even when the token would also have failed.
                if (!component.Success)
                {
                    res.message = "Component bulunamadı";
                    return res;
                }

                // A failed user lookup returns before the properties are touched or Update is
                // called.
                var token = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!token.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }

                // Properties'i parse et
                var properties = component.Data.COM_Properties != null
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(component.Data.COM_Properties)
                    : new Dictionary<string, object>();

                // Image alanını güncelle
                properties["Image"] = request.ImageUrl;

                // Properties'i JSON string olarak kaydet
                component.Data.COM_Properties = JsonConvert.SerializeObject(properties);

                // Component'i güncelle
                _ComponentService.Update(component.Data);

                // By this point COM_Properties has been parsed, or started as an empty dictionary
                // when it was null. Its "Image" key has been added or overwritten and the other
                // keys kept. For example, {"Title":"A"} becomes {"Title":"A","Image":"<url>"}.
                // Success is reported once Update returns without throwing.
                res.success = true;
                res.message = "Görsel başarıyla kaydedildi";
                return res;
            }
            catch (Exception ex)
            {
                // Malformed JSON in COM_Properties makes JsonConvert throw, and that case ends
                // here as well.
                _logger.LogCritical(ex, "Error in Component/SetImage");
                res.success = false;
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }

    /// <summary>
    /// JSON body for setimage. ComponentId must be positive and ImageUrl non-empty, or the action
    /// returns a message without changes.
    /// </summary>
    public class SetImageRequest
    {
        public int ComponentId { get; set; }
        public string ImageUrl { get; set; }
    }
}
