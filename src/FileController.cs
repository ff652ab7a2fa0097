/*
 * Exposes authenticated HTTP endpoints for creating, editing and deleting folders and for
 * uploading, deleting, reordering, renaming, listing and searching files. Every action first
 * resolves the caller's user id from the request token through _authManager. It then hands that
 * id, the input and, for mutating calls, the raw request to _fileTypeManager for folders or
 * _fileManager for files, and returns that manager's GenericResponse unchanged. A failed user
 * lookup yields a fresh response carrying only a message. Exceptions are logged and mapped to a
 * generic error message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Web;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.Authorization;
using Dashboard.Backend.BLL.DTO.Request.Web.Index;
using Dashboard.Backend.BLL.DTO.Request.FileType;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// The "[controller]/" template gives the base path "File/", so for example CreateFolder
    /// answers at File/createfolder. The class-level [Authorize] requires an authenticated caller,
    /// and each action's policy attribute must pass as well.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    [Authorize]
    public class FileController : ControllerBase
    {
        /// <summary>
        /// Backs the file actions: upload, delete, reorder, set order, rename, list and search.
        /// </summary>
        private readonly IFileManager _fileManager;
        /// <summary>
        /// Backs only the three folder actions.
        /// </summary>
        private readonly IFileTypeManager _fileTypeManager;
        /// <summary>
        /// Turns the request's token into a user id; every action calls it before doing any work.
        /// </summary>
        private readonly IAuthManager _authManager;
        private readonly ILogger<FileController> _logger;
        private readonly IMemoryCache _memoryCache;
        public IConfiguration Configuration { get; }
        /// <summary>
        /// All dependencies arrive through dependency injection and are stored once per controller
        /// instance.
        /// </summary>
        public FileController(IConfiguration configuration, IMemoryCache memoryCache, IFileTypeManager fileTypeManager, ILogger<FileController> logger, IAuthManager authManager, IFileManager fileManager)
        {
            Configuration = configuration;
            _memoryCache = memoryCache;
            _fileTypeManager = fileTypeManager;
            _logger = logger;
            _authManager = authManager;
            _fileManager = fileManager;
        }

        /// <summary>
        /// CreateFolder binds its DTO from the request body, whereas EditFolder binds the same DTO
        /// type from form fields, so clients must encode the two calls differently.
        /// </summary>
        [Authorize("Permissions:604")]
        [HttpPost("createfolder")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> CreateFolder([FromBody] FileTypeDto vm)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                // The lookup reads the token from the current request; its data value is the user
                // id passed to the manager.
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    // Only the message is set here, so success keeps whatever default
                    // GenericResponse gives it.
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The manager call is synchronous, and its response is returned as-is, including
                // its own success flag and message.
                return _fileTypeManager.CreateFolder(vm, getUserIdResponse.data, this.Request);
            }
            catch (Exception ex)
            {
                // The null-conditional accesses keep the log call itself from throwing when vm is
                // null.
                _logger.LogCritical(ex,
                    "Error in File/CreateFolder. Name={Name} ParentID={ParentID} UseSlugPath={UseSlugPath}",
                    vm?.Name, vm?.ParentID, vm?.UseSlugPath);
                res.success = false;
                res.message = "Bir hata oluştu.";
                return res;
            }
        }

        /// <summary>
        /// Permission 605 guards editing. The DTO is read from form data, not JSON.
        /// </summary>
        [Authorize("Permissions:605")]
        [HttpPost("editfolder")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> EditFolder([FromForm] FileTypeDto vm)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "KullanÄ±cÄ± bulunamadÄ±";
                    return res;
                }
                // Receives the whole DTO plus the user id and the request, mirroring CreateFolder.
                return _fileTypeManager.EditFolder(vm, getUserIdResponse.data, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in File/EditFolder");
                res.success = false;
                res.message = "Bir hata oluÅŸtu.";
                return res;
            }
        }

        /// <summary>
        /// Only the id from the delete request is used.
        /// </summary>
        [Authorize("Permissions:606")]
        [HttpPost("deletefolder")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> DeleteFolder([FromBody] BLL.DTO.Request.FileType.FileTypeDeleteRequest req)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "KullanÄ±cÄ± bulunamadÄ±";
                    return res;
                }
                // If req is null, reading req.id throws a NullReferenceException. The catch below
                // logs it and returns the generic error.
                return _fileTypeManager.DeleteFolder(req.id, getUserIdResponse.data, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogCritical(ex, "Error in File/DeleteFolder");
                res.success = false;
                res.message = "Bir hata oluÅŸtu.";
                return res;
            }
        }

        /// <summary>
        /// SoftUpload and UploadFile share permission 601 and the same form-bound view model, so
        /// uploaded files arrive as multipart form data.
        /// </summary>
        [Authorize("Permissions:601")]
        [HttpPost("softupload")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> SoftUpload([FromForm] BLL.DTO.Dashboard.ViewModel.FileViewModel vm)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // Unlike the folder calls, the upload managers are asynchronous and are awaited,
                // so their exceptions still reach this catch.
                return await _fileManager.SoftUpload(getUserIdResponse.data, vm, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/SoftUpload");
                res.success = false;
                res.message = "Bir hata oluştu.";
                return res;
            }
        }

        [Authorize("Permissions:601")]
        [HttpPost("uploadfile")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> UploadFile([FromForm] BLL.DTO.Dashboard.ViewModel.FileViewModel vm)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                return await _fileManager.UploadFile(getUserIdResponse.data, vm, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/UploadFile");
                res.success = false;
                res.message = "Bir hata oluştu.";
                return res;
            }
        }

        /// <summary>
        /// Delete has no binding attribute; under [ApiController], a complex parameter like this is
        /// inferred to come from the body.
        /// </summary>
        [Authorize("Permissions:602")]
        [HttpPost("delete")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> Delete(BLL.DTO.Request.File.FileDeleteInput input)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The manager gets the whole input object, so which fields matter is decided
                // there.
                return _fileManager.Delete(getUserIdResponse.data, input, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/Delete");
                res.message = "Bir hata oluştu";
                res.success = false;
                return res;
            }
        }

        /// <summary>
        /// Body model for Reorder. The direction string is passed through unparsed, so its accepted
        /// values are defined by _fileManager.Reorder.
        /// </summary>
        [Authorize("Permissions:607")]
        public class FileReorderInput
        {
            public int id { get; set; }
            public string direction { get; set; }
        }

        [Authorize("Permissions:601")]
        [HttpPost("reorder")]
        public async Task<GenericResponse<object>> Reorder([FromBody] FileReorderInput input)
        {
            var res = new GenericResponse<object>();
            try
            {
                // An unreadable or empty body leaves input null. This returns early with a message
                // before any token lookup.
                if (input == null)
                {
                    res.message = "İstek gövdesi okunamadı.";
                    return res;
                }

                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                // This action and SetOrder also guard against a null lookup result, which the
                // other actions would surface as an exception caught below.
                if (getUserIdResponse == null || !getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The id and the raw direction string are passed to the manager along with the
                // user id.
                return _fileManager.Reorder(getUserIdResponse.data, input.id, input.direction, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/Reorder. id={Id} direction={Direction}", input?.id, input?.direction);
                res.success = false;
                res.message = "Bir hata oluştu.";
                return res;
            }
        }

        /// <summary>
        /// Body model for SetOrder. order is an absolute target position, unlike the relative
        /// direction used by Reorder.
        /// </summary>
        public class FileSetOrderInput
        {
            public int id { get; set; }
            public int order { get; set; }
        }

        [Authorize("Permissions:601")]
        [HttpPost("setorder")]
        public async Task<GenericResponse<object>> SetOrder([FromBody] FileSetOrderInput input)
        {
            var res = new GenericResponse<object>();
            try
            {
                if (input == null)
                {
                    res.message = "İstek gövdesi okunamadı.";
                    return res;
                }

                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (getUserIdResponse == null || !getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The value of input.order is forwarded unchanged, so range checks are left to the
                // manager.
                return _fileManager.SetOrder(getUserIdResponse.data, input.id, input.order, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/SetOrder. id={Id} order={Order}", input?.id, input?.order);
                res.success = false;
                res.message = "Bir hata oluştu.";
                return res;
            }
        }

        /// <summary>
        /// Rename shares upload permission 601 rather than having its own code. Its input is
        /// inferred from the body.
        /// </summary>
        [Authorize("Permissions:601")]
        [HttpPost("rename")]
        public async Task<GenericResponse<object>> Rename(BLL.DTO.Request.File.FileRenameInput input)
        {
            GenericResponse<object> res = new GenericResponse<object>();
            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The whole rename input goes to the manager with the user id and request.
                return _fileManager.Rename(getUserIdResponse.data, input, this.Request);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/Rename");
                res.success = false;
                res.message = "Bir hata oluştu.";
                res.success = false;
                return res;
            }
        }

        /// <summary>
        /// id defaults to 0 when the query string omits it; for example, GET File/list passes 0 to
        /// the manager.
        /// </summary>
        [Authorize("Permissions:600")]
        [HttpGet("list")]
        public async Task<GenericResponse<object>> List(int id = 0)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The listing calls pass only the user id and the id, without the request.
                return _fileManager.List(getUserIdResponse.data, id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/List");
                res.message = "Bir hata oluştu";
                res.success = false;
                return res;
            }
        }

        /// <summary>
        /// ListForPage has the same permission, default and flow as List, but calls a separate
        /// manager method.
        /// </summary>
        [Authorize("Permissions:600")]
        [HttpGet("listforpage")]
        public async Task<GenericResponse<object>> ListForPage(int id = 0)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                // The result shape comes entirely from _fileManager.ListForPage.
                return _fileManager.ListForPage(getUserIdResponse.data, id);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in File/ListForPage");
                res.message = "Bir hata oluştu";
                res.success = false;
                return res;
            }
        }

        /// <summary>
        /// key comes from the query string. It is null when absent and is forwarded unchanged.
        /// </summary>
        [Authorize("Permissions:600")]
        [HttpGet("search")]
        public async Task<GenericResponse<object>> Search(string key)
        {
            GenericResponse<object> res = new GenericResponse<object>();

            try
            {
                var getUserIdResponse = await _authManager.GetUserIdFromTokenAsync(this.Request);
                if (!getUserIdResponse.success)
                {
                    res.message = "Kullanıcı bulunamadı";
                    return res;
                }
                return _fileManager.Search(getUserIdResponse.data, key);
            }
            catch (Exception ex)
            {
                // This catch sets only the message, so success keeps its default here, unlike most
                // other handlers, which set it to false explicitly.
                _logger.LogError(ex, "Error in File/Search");
                res.message = "Bir hata oluştu";
                return res;
            }
        }
    }
}
