using Entities.Dtos.PFile;
using Entities.Dtos.PMenu;
using Entities.Dtos.PPage;
using Entities.Dtos.PPcom;
using Entities.Dtos.PSetting;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Contracts;
using Dashboard.Backend.DAL.DTO.Page;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using System.IO;
using Microsoft.Net.Http.Headers;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class PublishController : ControllerBase
    {
        #region props definitions
        public IConfiguration Configuration { get; }
        private readonly IUserService _userService;
        private readonly IPageService _pageService;
        private readonly IMenuService _menuService;
        private readonly ISettingService _settingService;
        private readonly IPageComponentService _pageComponentService;
        private readonly IFileTypeService _fileTypeService;
        private readonly IFileService _fileService;
        private readonly IPublishService _publishService;
        private readonly IComponentService _componentService;
        private readonly ILogService _logService;
        private readonly IContainerService _containerService;
        private readonly IOperationClaimService _operationClaimService;
        private readonly IHttpClientFactory _clientFactory;
        private readonly IAuthManager _authManager;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly ILogger<PublishController> _logger;
        private readonly IUserOperationClaimRepository _userOperationClaimRepository;
        private readonly IPublishSyncClient _publishSyncClient;
        private readonly IVersionService _versionService;
        private static BaseConfig _baseConfig;
        private static ProxyConfig _proxyConfig;
        #endregion

        #region constructor definitions
        public PublishController(IComponentService componentService,IConfiguration configuration,
            IOperationClaimService operationClaimService,IPublishService publishService,
            IFileTypeService fileTypeService,IFileService fileService,
            ISettingService settingService,IPageComponentService pageComponentService,IMenuService menuService, IPageService pageService,
            IUserService userService, ILogService logService, IContainerService containerService, 
            IHttpClientFactory clientFactory, IAuthManager authManager, IHttpContextAccessor httpContextAccessor, 
            ILogger<PublishController> logger, IUserOperationClaimRepository userOperationClaimRepository,
            IPublishSyncClient publishSyncClient, IVersionService versionService)
        {
            this._publishSyncClient = publishSyncClient;
            this._versionService = versionService;
            Configuration = configuration;
            _baseConfig = Configuration.GetSection("BaseConfig").Get<BaseConfig>();
            _proxyConfig = Configuration.GetSection("Proxy").Get<ProxyConfig>();
            _publishService = publishService;
            _pageService = pageService;
            _menuService = menuService;
            _pageComponentService = pageComponentService;
            _userService = userService;
            _settingService = settingService;
            _fileTypeService = fileTypeService;
            _fileService = fileService;
            _componentService = componentService;
            _logService = logService;
            _containerService = containerService;
            _operationClaimService = operationClaimService;
            _clientFactory = clientFactory;
            _authManager = authManager;
            _httpContextAccessor = httpContextAccessor;
            _logger = logger;
            _userOperationClaimRepository = userOperationClaimRepository;
        }
        #endregion

        #region list actions
        [HttpGet("list")]
        [Authorize(Policy = "Permissions:550")]
        public async Task<GenericResponse<PublishList>> List([FromQuery] int status = 0)
        {
            GenericResponse<PublishList> response = new GenericResponse<PublishList>();
            PublishList publishlist = new PublishList
            {
                objects = new List<PackModel>()
            };
            try
            {
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var kullanici = _userService.GetById(rUser.data);
                if (kullanici == null || !kullanici.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var data = await _publishService.GetPackageListByStatusAsync(status);
                if (!data.Success)
                {
                    response.message = data.Message;
                    return response;
                }
                foreach (var package in data.Data)
                {
                    PackModel model = new PackModel(package);
                    var uslResult = _userService.GetById(package.PACK_UserID);
                    if (uslResult!=null)
                    {
                       model.username = uslResult.Data.USR_Email;
                    }
                    publishlist.objects.Add(model);
                }
                publishlist.status = true;
                response.success = true;
                response.data = publishlist;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/List");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        #endregion

        #region add actions
        /// <summary>
        /// Yayınlanmaya aday içerik (sayfa, dosya, ayar, bileşen, container) için yayın paketi oluşturur.
        /// Yayın izni olmayan kullanıcının isteği reddedilir; hata nedeni mesaja yazılır ve loglanır.
        /// </summary>
        [HttpPost("add")]
        [Authorize(Policy = "Permissions:551")]
        public async Task<GenericResponse<object>> Add([FromBody] AddInput addInput)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var user = _userService.GetById(currentUser.data);
                if (user == null || !user.Data.USR_UsePublish)
                {
                    _logger.LogWarning("Publish/Add: kullanıcının yayın izni yok. UserId: {UserId}", currentUser.data);
                    response.message = "Yayına gönderme izniniz yok. Yöneticinizden yayın izni isteyin.";
                    return response;
                }

                if (addInput == null)
                {
                    response.message = "Gönderilecek içerik bilgisi eksik.";
                    return response;
                }

                var resp = await _publishService.AddPackageAsync(addInput, currentUser.data);
                if (!resp.Success)
                {
                    _logger.LogWarning("Publish/Add: paket oluşturulamadı. UserId: {UserId}, Tip: {Type}, Id: {Id}, ContainerId: {ContainerId}, Hata: {Error}",
                        currentUser.data, addInput.type, addInput.id, addInput.containerId, resp.Message);
                    response.message = resp.Message;
                    return response;
                }

                response.success = true;
                response.data = resp.Data;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Publish/Add: beklenmeyen hata. Tip: {Type}, Id: {Id}", addInput?.type, addInput?.id);
                response.message = "Paket oluşturulurken beklenmeyen bir hata oluştu: " + ex.Message;
            }
            return response;
        }
        #endregion

        #region approve actions
        /// <summary>
        /// Paket tipini kullanıcıya gösterilecek okunabilir adıyla verir (hata mesajlarında kullanılır).
        /// </summary>
        [NonAction]
        private static string PackTypeLabel(int packType)
        {
            switch (packType)
            {
                case 1: return "Sayfa";
                case 2: return "Menü";
                case 3: return "Dosya";
                case 4: return "Ayar";
                case 5: return "Bileşen";
                case 6: return "Container";
                default: return "Tip " + packType;
            }
        }

        /// <summary>
        /// Toplu onayda paket tiplerinin işlenme sırası: önce sayfa, ardından container, sonra bileşen,
        /// en son diğer içerikler (menü, dosya, ayar).
        /// </summary>
        [NonAction]
        private static int GetApprovalTypePriority(int packType)
        {
            switch (packType)
            {
                case 1: return 0;  // sayfa
                case 6: return 1;  // container
                case 5: return 2;  // bileşen
                default: return 3; // menü, dosya, ayar
            }
        }

        /// <summary>
        /// Yayın listesindeki tüm paketleri tek seferde onaylar.
        /// Onaylanamayan her paketin sebebi ayrı ayrı toplanır ve sonuçla birlikte döner.
        /// </summary>
        [HttpGet("approveallpackages")]
        [Authorize(Policy = "Permissions:552")]
        public async Task<GenericResponse<object>> ApproveAll([FromQuery] int status = 0)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var kullanici = _userService.GetById(rUser.data);
                if (kullanici == null || !kullanici.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var resultData = await _publishService.GetPackageListByStatusAsync(status);
                if (!resultData.Success)
                {
                    response.message = resultData.Message;
                    return response;
                }

                var packages = resultData.Data.Select(p => new PackModel(p)).ToList();
                // Sayfalar, kendilerine bağlı container ve bileşenlerden önce onaylanır.
                packages = packages.OrderBy(t => GetApprovalTypePriority(t.type)).ToList();

                var successPackages = new List<PackModel>();
                var errorPackages = new List<PackModel>();
                var errorMessages = new List<string>();
                foreach (var item in packages)
                {
                    var ok = await ApproveAsync(new ApproveInput { id = item.id, type = 1 });
                    if (ok.success)
                    {
                        successPackages.Add(item);
                    }
                    else
                    {
                        var reason = ok.data?.error ?? ok.message ?? "sebep bilinmiyor";
                        errorPackages.Add(item);
                        errorMessages.Add(reason);
                        _logger.LogWarning("ApproveAll: paket onaylanamadı. PackageId: {PackageId}, Mesaj: {Message}", item.id, reason);
                    }
                }

                response.success = !errorPackages.Any();
                if (errorPackages.Any())
                {
                    response.message = $"{successPackages.Count}/{packages.Count} paket onaylandı, {errorPackages.Count} paket onaylanamadı. "
                        + string.Join(" | ", errorMessages.Take(5))
                        + (errorMessages.Count > 5 ? $" | ... ve {errorMessages.Count - 5} hata daha (detay logda)" : "");
                }
                response.data = new
                {
                    OnaylananPaketler = successPackages,
                    OnaylanamayanPaketler = errorPackages,
                    Hatalar = errorMessages
                };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/ApproveAll");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        /// <summary>
        /// Yayın listesindeki tüm bekleyen paketleri tek seferde reddeder.
        /// </summary>
        [HttpPost("rejectallpackages")]
        [Authorize(Policy = "Permissions:552")]
        public async Task<GenericResponse<object>> RejectAll()
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                var resultData = await _publishService.GetPackageListByStatusAsync(0);
                if (!resultData.Success)
                {
                    response.message = resultData.Message;
                    return response;
                }

                var rejectedIds = new List<int>();
                var errorIds = new List<int>();
                foreach (var pack in resultData.Data)
                {
                    var result = await ApproveAsync(new ApproveInput { id = pack.PACK_ID, type = 0 });
                    if (result.success)
                    {
                        rejectedIds.Add(pack.PACK_ID);
                    }
                    else
                    {
                        errorIds.Add(pack.PACK_ID);
                        response.message = result.message;
                    }
                }

                response.success = !errorIds.Any();
                response.data = new { Reddedilen = rejectedIds.Count, Hatalar = errorIds };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/RejectAll");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        /// <summary>
        /// Tek bir paketi onaylar, reddeder ya da onayını geri alır.
        /// </summary> 
        [HttpPost("approve")] 
        [Authorize(Policy = "Permissions:552")] 
        public async Task<GenericResponse<SyncResult<dynamic>>> Approve(ApproveInput input) 
        {
            return await ApproveAsync(input);
        }

        /// <summary>
        /// Tekli ve toplu onay tarafından paylaşılan asıl iş akışı. Hedef sunucu başarısız olursa
        /// paket durumu değiştirilmez ve hata sebebi sonuca yazılır.
        /// </summary>
        private async Task<GenericResponse<SyncResult<dynamic>>> ApproveAsync(ApproveInput input)
        {
            GenericResponse<SyncResult<dynamic>> response = new GenericResponse<SyncResult<dynamic>>();
            SyncResult<dynamic> result = new SyncResult<dynamic> { status = false };
            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var getCurrentUser = _userService.GetById(currentUser.data);
                if (!string.IsNullOrEmpty(getCurrentUser?.Data.USR_Pages) && getCurrentUser.Data.USR_Type != 2 && !getCurrentUser.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var packData = await _publishService.GetPackageByIdAsync(input.id);
                if (!packData.Success || packData.Data == null)
                {
                    response.message = "Paket bulunamadı!";
                    return response;
                }
                var pack = packData.Data;
                var publishusername = _baseConfig.UploadPathUsername;
                var publishpassword = _baseConfig.UploadPathPassword;
                var nextServer = _baseConfig.NextServer;

                if (input.type == 0) // ONAY REDDEDİLDİ
                {
                    pack.PACK_Status = -1;
                    await _publishService.UpdatePackageAsync(pack);

                    result.status = true;
                    result.data = "Paket red edildi.";
                    response.success = true;
                    response.data = result;
                    return response;
                }

                else if (input.type == -1) // ONAY GERİ ALINDI
                {
                    if (pack.PACK_Type == 1)
                    {
                        var pack_last = (await _publishService.GetLastApprovedPackageByPageIdAsync(pack.PACK_PageID.GetValueOrDefault())).Data;
                        if (pack_last == null) 
                        { 
                            var pageObj = JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object);
                            pageObj.status = 0;
                            pack_last = new Package(pack);
                            pack_last.PACK_Object = JsonConvert.SerializeObject(pageObj);
                        }
                        var pageModel = JsonConvert.DeserializeObject<PageModel>(pack_last.PACK_Object);
                        var serviceUrl = nextServer + "/publish/syncpage";
                        var raw = HttpPostClient(serviceUrl, pageModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);

                        if (result.status)
                        {
                            pack.PACK_ApproveUserID = null;
                            pack.PACK_ApproveDate = null;
                            pack.PACK_Status = 0;
                            result.data = "Paket geri çekildi ve onaysız hale getirildi.";
                            await _publishService.UpdatePackageAsync(pack);
                        }
                    }
                    else if (pack.PACK_Type == 2)
                    {
                        var pack_last = (await _publishService.GetLastApprovedPackageByMenuIdAsync(pack.PACK_MenuID.GetValueOrDefault())).Data;
                        if (pack_last == null) 
                        { 
                            var menuObj = JsonConvert.DeserializeObject<MenuModel>(pack.PACK_Object);
                            menuObj.status = 0;
                            pack_last = new Package(pack);
                            pack_last.PACK_Object = JsonConvert.SerializeObject(menuObj);
                        }
                        var menuModel = JsonConvert.DeserializeObject<MenuModel>(pack_last.PACK_Object);
                        var serviceUrl = nextServer + "/publish/syncMenu";
                        var raw = HttpPostClient(serviceUrl, menuModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 3)
                    {
                        var pack_last = (await _publishService.GetLastApprovedPackageByFileIdAsync(pack.PACK_FileID.GetValueOrDefault())).Data;
                        if (pack_last == null) 
                        { 
                            var fileObj = JsonConvert.DeserializeObject<FileModel>(pack.PACK_Object);
                            fileObj.status = 0;
                            pack_last = new Package(pack);
                            pack_last.PACK_Object = JsonConvert.SerializeObject(fileObj);
                        }
                        var fileModel = JsonConvert.DeserializeObject<FileModel>(pack_last.PACK_Object);
                        var serviceUrl = nextServer + "/publish/syncfile";
                        var raw = HttpPostClient(serviceUrl, fileModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 4)
                    {
                        var pack_last = (await _publishService.GetLastApprovedPackageBySettingIdAsync(pack.PACK_SettingID.GetValueOrDefault())).Data;
                        if (pack_last == null) 
                        { 
                            var settingObj = JsonConvert.DeserializeObject<SettingModel>(pack.PACK_Object);
                            settingObj.status = 0;
                            pack_last = new Package(pack);
                            pack_last.PACK_Object = JsonConvert.SerializeObject(settingObj);
                        }
                        var settingModel = JsonConvert.DeserializeObject<SettingModel>(pack_last.PACK_Object);
                        var serviceUrl = nextServer + "/publish/syncsetting";
                        var raw = HttpPostClient(serviceUrl, settingModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 5)
                    {
                        var pack_last = (await _publishService.GetLastApprovedPackageByPcomIdAsync(pack.PACK_PcomID.GetValueOrDefault())).Data;
                        if (pack_last == null) 
                        { 
                            var pcomObj = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object);
                            pcomObj.status = 0;
                            pack_last = new Package(pack);
                            pack_last.PACK_Object = JsonConvert.SerializeObject(pcomObj);
                        }
                        var pcomModel = JsonConvert.DeserializeObject<PcomModel>(pack_last.PACK_Object);
                        var serviceUrl = nextServer + "/publish/syncpcom";
                        var raw = HttpPostClient(serviceUrl, pcomModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }

                    if (result.status)
                    {
                        pack.PACK_ApproveUserID = null;
                        pack.PACK_ApproveDate = null;
                        pack.PACK_Status = 0;
                        result.data = "Paket geri çekildi ve onaysız hale getirildi.";
                        await _publishService.UpdatePackageAsync(pack);
                    }
                    response.success = result.status;
                    response.data = result;
                    return response;
                }

                else if (input.type == 1) // ONAY VERİLDİ
                {
                    if (pack.PACK_Type == 1)
                    {
                        var pageObj = JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object);
                        pageObj.isPublishPackage = true;
                        var serviceUrl = nextServer + "/publish/syncpage";
                        var raw = HttpPostClient(serviceUrl, pageObj, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 2)
                    {
                        var menuObj = JsonConvert.DeserializeObject<MenuModel>(pack.PACK_Object);
                        menuObj.isPublishPackage = true;
                        var serviceUrl = nextServer + "/publish/syncMenu";
                        var raw = HttpPostClient(serviceUrl, menuObj, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 3)
                    {
                        var fileObj = JsonConvert.DeserializeObject<FileModel>(pack.PACK_Object);
                        fileObj.isPublishPackage = true;
                        var serviceUrl = nextServer + "/publish/syncfile";
                        var raw = HttpPostClient(serviceUrl, fileObj, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 4)
                    {
                        var settingModel = JsonConvert.DeserializeObject<SettingModel>(pack.PACK_Object);
                        var serviceUrl = nextServer + "/publish/syncsetting";
                        var raw = HttpPostClient(serviceUrl, settingModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 5)
                    {
                        var pcomModel = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object);
                        pcomModel.isPublishPackage = true;
                        var serviceUrl = nextServer + "/publish/syncpcom";
                        var raw = HttpPostClient(serviceUrl, pcomModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    else if (pack.PACK_Type == 6)
                    {
                        var containerModel = JsonConvert.DeserializeObject<PContainerModel>(pack.PACK_Object);
                        var serviceUrl = nextServer + "/publish/synccontainer";
                        var raw = HttpPostClient(serviceUrl, containerModel, publishusername, publishpassword);
                        result = ParseSyncResult(raw, nextServer);
                    }
                    if (result.status)
                    {
                        if (pack.PACK_Type == 1)
                        {
                            var pagService = _pageService.GetById(pack.PACK_PageID.Value);
                            if (pagService.Success)
                            {
                                var pag = pagService.Data;
                                pag.PAG_PublishStatus = 1;
                                _pageService.Update(pag);
                            }
                        }
                        pack.PACK_ApproveUserID = getCurrentUser.Data.USR_ID;
                        pack.PACK_ApproveDate = DateTime.Now;
                        pack.PACK_Status = 1;
                        result.data = "Paket başarıyla onaylandı.";
                        await _publishService.UpdatePackageAsync(pack);

                        // Sürüm kaydı alınamazsa onay geri alınmaz; yalnızca hata loglanır.
                        try
                        {
                            int? verPageId = null;
                            if (pack.PACK_Type == 1 || pack.PACK_Type == 5 || pack.PACK_Type == 6)
                            {
                                verPageId = pack.PACK_PageID;
                                if (verPageId == null && pack.PACK_Type == 6 && pack.PACK_ContainerID.HasValue)
                                {
                                    var contService = _containerService.GetById(pack.PACK_ContainerID.Value);
                                    if (contService.Success) verPageId = contService.Data.CON_PageID;
                                }
                                if (verPageId == null && pack.PACK_Type == 5 && pack.PACK_PcomID.HasValue)
                                {
                                    var compService = _pageComponentService.GetById(pack.PACK_PcomID.Value);
                                    if (compService.Success) verPageId = compService.Data.PCOM_PageID;
                                }
                            }
                            if (verPageId.HasValue)
                            {
                                await _versionService.CreateVersionAsync(1, verPageId.Value, 1, getCurrentUser.Data.USR_ID, null, pack.PACK_Note);
                            }
                        }
                        catch (Exception vEx)
                        {
                            _logger.LogError(vEx, "Yayın versiyon snapshot alınırken hata oluştu. PackageId: {PackageId}", pack.PACK_ID);
                        }
                    }
                    if (!result.status)
                    {
                        var targetError = string.IsNullOrWhiteSpace(result.error)
                            ? "hedef sunucu hata mesajı döndürmedi"
                            : result.error;
                        _logger.LogError(
                            "Paket onayı başarısız: hedef sunucu hata döndü. PackageId: {PackageId}, Tip: {PackType}, NextServer: {NextServer}, Hata: {Error}",
                            pack.PACK_ID, pack.PACK_Type, nextServer, targetError);
                        result.error = $"Paket #{pack.PACK_ID} ({PackTypeLabel(pack.PACK_Type)}) yayınlanamadı: {targetError}";
                    }
                    response.success = result.status;
                    response.data = result;
                    return response;
                }

                response.data = result;
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/Approve. PackageId: {PackageId}", input?.id);
                response.message = $"Paket #{input?.id} onaylanırken beklenmeyen bir hata oluştu: {ex.GetBaseException().Message}";
                response.data = new SyncResult<dynamic> { status = false, error = response.message };
                return response;
            }
        }
        #endregion

        #region prevcms actions
        [HttpGet("getprevpacklist")]
        [Authorize]
        public async Task<GenericResponse<PublishList>> GetPrevPackageList([FromQuery] int status = 0)
        {
            GenericResponse<PublishList> response = new GenericResponse<PublishList>();
            var publishlist = new PublishList();

            try
            {
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var kullanici = _userService.GetById(rUser.data);
                if (kullanici == null || !kullanici.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var site = _baseConfig.PrevCMSUrl;
                var userToken = "";

                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    _baseConfig.UploadPathUsername,
                    _baseConfig.UploadPathPassword,
                    PreviewCode = ""
                }), System.Text.Encoding.UTF8, "application/json");

                using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
                {
                    HttpResponseMessage response3 = await client.PostAsync(site + "/auth/login", content);
                    string responseString_user = await response3.Content.ReadAsStringAsync();
                    LoginResponse loginresponse = JsonConvert.DeserializeObject<LoginResponse>(responseString_user);
                    userToken = loginresponse.Data.Token;
                }

                var responseString = HttpGetClient(site + "/publish/list", userToken);

                if (!string.IsNullOrEmpty(responseString))
                {
                    publishlist = JsonConvert.DeserializeObject<PublishList>(responseString);
                    publishlist.status = true;
                }

                response.success = true;
                response.data = publishlist;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/GetPrevPackageList");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [HttpGet("getpackdetail")]
        [Authorize]
        public async Task<GenericResponse<PackageDetail>> GetPackageDetail([FromQuery] int packID)
        {
            GenericResponse<PackageDetail> response = new GenericResponse<PackageDetail>();
            PackageDetail packageDetail = new PackageDetail();
            try
            {
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var getCurrentUser = _userService.GetById(rUser.data);
                if (!String.IsNullOrEmpty(getCurrentUser?.Data.USR_Pages) && getCurrentUser.Data.USR_Type != 2 && !getCurrentUser.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var packData = await _publishService.GetPackageByIdAsync(packID);
                if (!packData.Success || packData.Data == null)
                {
                    response.message = "Paket bulunamadı!";
                    return response;
                }

                var pack = packData.Data;
                if (pack.PACK_Status != 0)
                {
                    response.message = "Paket bulunamadı!";
                    return response;
                }
                packageDetail.status = true;
                packageDetail.package = pack;
                response.success = true;
                response.data = packageDetail;
                return response;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/GetPackageDetail");
                response.message = "Bir hata oluştu";
                return response;
            }
        }
        #endregion

        #region sync actions
        [HttpPost("syncprevpackage")]
        [Authorize]
        public async Task<GenericResponse<SyncResult<dynamic>>> SyncPrevPackage(SyncRequest req)
        {
            GenericResponse<SyncResult<dynamic>> genericResponse = new GenericResponse<SyncResult<dynamic>>();
            try
            {
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    genericResponse.message = "Kullanıcı bulunamadı";
                    return genericResponse;
                }

                var user = _userService.GetById(rUser.data);
                if (user == null || !user.Data.USR_UsePublish)
                {
                    genericResponse.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return genericResponse;
                }
                var site = _baseConfig.PrevCMSUrl;
                var userToken = "";

                StringContent content = new StringContent(JsonConvert.SerializeObject(new
                {
                    _baseConfig.UploadPathUsername,
                    _baseConfig.UploadPathPassword,
                    PreviewCode = ""
                }), System.Text.Encoding.UTF8, "application/json");

                using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
                {
                    HttpResponseMessage response3 = client.PostAsync(site + "/auth/login", content).Result;
                    string responseString_user = response3.Content.ReadAsStringAsync().Result;
                    LoginResponse loginresponse = JsonConvert.DeserializeObject<LoginResponse>(responseString_user);
                    userToken = loginresponse.Data.Token;
                }

                var prevPack = HttpGetClient(site + "/publish/getpackdetail?packID=" + req.packID, userToken);
                if (!String.IsNullOrEmpty(prevPack))
                {
                    PackageDetail prevPackModel = JsonConvert.DeserializeObject<PackageDetail>(prevPack);
                    if (prevPackModel != null && prevPackModel.status && prevPackModel.package != null)
                    {
                        var pack = prevPackModel.package;
                        if (pack.PACK_Type == 1)
                        {
                            _ = pack.PACK_PageID.Value;
                            var pageModel = JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object);
                            pageModel.isPublishPackage = true;
                            genericResponse.data = SyncPage(pageModel);
                        }
                        else if (pack.PACK_Type == 2)
                        {
                            _ = pack.PACK_MenuID.Value;
                            var menuModel = JsonConvert.DeserializeObject<MenuModel>(pack.PACK_Object);
                            menuModel.isPublishPackage = true;
                            genericResponse.data = await SyncMenu(menuModel);
                        }
                        else if (pack.PACK_Type == 3)
                        {
                            _ = pack.PACK_FileID.Value;
                            var fileModel = JsonConvert.DeserializeObject<FileModel>(pack.PACK_Object);
                            fileModel.isPublishPackage = true;
                            genericResponse.data = await SyncFile(fileModel);
                        }
                        else if (pack.PACK_Type == 4)
                        {
                            _ = pack.PACK_SettingID.Value;
                            var settingModel = JsonConvert.DeserializeObject <SettingModel>(pack.PACK_Object);
                            genericResponse.data = await SyncSetting(settingModel);

                        }
                        else if (pack.PACK_Type == 5)
                        {
                            _ = pack.PACK_PcomID.Value;
                            var pcomModel = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object);
                            pcomModel.isPublishPackage = true;
                            genericResponse.data = await SyncPcom(pcomModel);
                        }
                        else if (pack.PACK_Type == 6)
                        {
                            _ = pack.PACK_ContainerID.Value;
                            var containerModel = JsonConvert.DeserializeObject<PContainerModel>(pack.PACK_Object);
                            genericResponse.data = await SyncContainer(containerModel);
                        }

                        if (genericResponse.data?.status == true)
                        {
                            string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                            _logService.AddLog(user.Data.USR_ID.ToString(), "PACKAGE", "SYNC", null, true, Dashboard.Backend.DAL.Enums.Enums.LogType.PackSync, ip, null, req);
                            string addPackError = "";
                            // conf veri tabanından paket kayıt
                            if (_baseConfig.CMSType == "toslatest")
                            {
                                try
                                {
                                    pack.PACK_UserID = user.Data.USR_ID;
                                    await _publishService.AddPackageObjAsync(pack);
                                }
                                catch (Exception sEx)
                                {
                                    addPackError = "Paket eşitlendi, yeni paket oluşturmada hata." + sEx.Message;
                                }
                            }

                            // prevCMS veri tabanında paket durumu güncelleme.

                            var prevUpdatePackStatus = HttpPostClient(site + "/publish/updatepackagestatus", req, userToken, "", "", site);
                            if (!string.IsNullOrEmpty(prevUpdatePackStatus))
                            {
                                genericResponse.data = JsonConvert.DeserializeObject<SyncResult<dynamic>>(prevUpdatePackStatus);
                            }

                            genericResponse.message += addPackError;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/SyncPrevPackage");
                genericResponse.message = "Bir hata oluştu";
            }
            return genericResponse;
        }

        [HttpPost("updatepackagestatus")]
        [Authorize]
        public async Task<GenericResponse<SyncResult<dynamic>>> UpdatePackageStatus(SyncRequest req)
        {
            GenericResponse<SyncResult<dynamic>> response = new GenericResponse<SyncResult<dynamic>>();
            SyncResult<dynamic> result = new SyncResult<dynamic>();
            try
            {
                var rUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!rUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var currentUser = _userService.GetById(rUser.data);
                if (!String.IsNullOrEmpty(currentUser?.Data.USR_Pages) && currentUser.Data.USR_Type != 2 && !currentUser.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var packData = await _publishService.GetPackageByIdAsync(req.packID);
                if (!packData.Success || packData.Data == null)
                {
                    response.message = "Paket bulunamadı!";
                    return response;
                }
                var pack = packData.Data;

                pack.PACK_ApproveDate = DateTime.Now;
                pack.PACK_Status = 1;
                var updatePackageStatus = await _publishService.UpdatePackageAsync(pack);

                result.status = true;
                result.data = "Paket başarıyla onaylandı.";
                response.success = true;
                response.data = result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/UpdatePackageStatus");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        [Authorize]
        [HttpGet("syncmenu")]
        public async Task<SyncResult<dynamic>> SyncMenu(int id = 0, string note = "")
        {
            SyncResult<dynamic> response = new SyncResult<dynamic>() { status = false };

            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;

            var _user = _userService.GetByMail(_email);
            if (!_user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(_user.USR_ID.ToString(), "MNU_MENU", "PUBLISH", id, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageMenuPublish, ip, new { resultMessage = "Yayın izni yok." }, null);
                response = await SendAdminNotificationForPublish(id, _user, PublishType.Menu, note);
                return response;
            }

            MenuModel menuModel = new MenuModel();

            var _obj = _menuService.GetById(id).Data;
            if (_obj != null)
            {
                var allData_ = await _menuService.GetList();
                menuModel = new MenuModel(_obj, allData_.Data ?? new List<Menu>());
                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    string servName = "";
                    if (nextServer.EndsWith("/"))
                        servName = nextServer + "publish/syncmenu";
                    else
                        servName = nextServer + "/publish/syncmenu";

                    var request = HttpPostClient(servName, menuModel, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                        _logService.AddLog(_user.USR_ID.ToString(), "MNU_MENU", "PUBLISH", null, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageMenuPublish, ip, null, menuModel);
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                    }
                }
            }
            else
            {
                response.error = Messages.ContentNotFound;
            }
            return response;
        }

        [Authorize]
        [HttpPost("syncmenu")]
        public async Task<SyncResult<dynamic>> SyncMenu(MenuModel menu)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false, error = "Menü yayınlanamadı." };

            if (menu == null)
            {
                response.error = "Menü verisi boş geldi, paket içeriği okunamadı.";
                return response;
            }

            if (menu.parentID != null && _menuService.GetById((int)menu.parentID) == null) {
                response.status = false;
                response.error = Messages.PublishNotConfirmedParent;
                return response;
            }
            try
            {
                string lastScript = "";
                StringBuilder _deletes = new StringBuilder();
                StringBuilder _inserts = new StringBuilder();

                DeleteMenu(menu.id, _deletes);
                var _deletedScriptSql = _deletes.ToString();
                if (!string.IsNullOrEmpty(_deletedScriptSql))
                {
                    await _publishService.CommandAsync(_deletedScriptSql);
                }

                MenuAdd(menu, _inserts, _baseConfig, _proxyConfig);
                if (_inserts.Length > 0)
                {
                    lastScript += $"SET IDENTITY_INSERT [dbo].[MNU_MENU] ON; {_inserts} SET IDENTITY_INSERT [dbo].[MNU_MENU] OFF;";
                }

                if (!string.IsNullOrWhiteSpace(lastScript))
                {
                    var dbResult = await _publishService.CommandAsync(lastScript);
                    response.status = dbResult.Success;
                    response.error = dbResult.Success ? "" : "Menü veritabanına yazılamadı: " + dbResult.Message;
                    if (!dbResult.Success)
                    {
                        _logger.LogError("SyncMenu: menü kaydı yazılamadı. MenuId: {MenuId}, Hata: {Error}", menu.id, dbResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncMenu: beklenmeyen hata. MenuId: {MenuId}", menu?.id);
                response.error = "Menü yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
                response.status = false;
            }

            ApplySiblingSync(response, menu.isPublishPackage, () => menu.isPublishPackage = false,
                "/publish/syncMenu", menu, "Menü", menu.id);

            return response;
        }

        [NonAction]
        private void MenuAdd(MenuModel menu, StringBuilder _inserts, BaseConfig _config, ProxyConfig _proxyConfig)
        {
            _inserts.Append(MenuModel.InsertScriptFromMenuModel(menu, _config, _proxyConfig));
            if (menu.submenus != null && menu.submenus.Count > 0)
            {
                foreach (var item in menu.submenus)
                {
                    MenuAdd(item, _inserts, _config, _proxyConfig);
                }
            }
        }

        [NonAction]
        private void DeleteMenu(int id, StringBuilder _deletes)
        {
            // Menü ve tüm alt menüleri için açık DELETE script'i üretilir.
            var menus = _publishService.GetMenuList().Data;
            var _menu = menus.FirstOrDefault(t => t.MNU_ID == id);
            if (_menu != null)
            {
                var srvDeletes = menus.Where(t => t.MNU_ParentID == _menu.MNU_ID).ToList();
                foreach (var srv in srvDeletes)
                {
                   DeleteMenu(srv.MNU_ID, _deletes); 
                }
                _deletes.Append(MenuModel.DeleteScriptFromMNU_MENU(_menu.MNU_ID));
            }
        }

        [Authorize]
        [HttpGet("syncsetting")]
        public async Task<SyncResult<dynamic>> SyncSetting(int id = 0, string note = "")
        {
            SyncResult<dynamic> response = new SyncResult<dynamic>() { status = false };

            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;

            var _user = _userService.GetByMail(_email);
            if (!_user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(_user.USR_ID.ToString(), "SET_SETTING", "PUBLISH", id, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageComponentPublish, ip, null, new { resultMessage = "Yayın izni yok" });
                response = await SendAdminNotificationForPublish(id, _user, PublishType.Setting, note);
                return response;
            }

            var _obj = _settingService.GetById(id).Result.Data;
            if (_obj != null)
            {
                SettingModel settingModel = new SettingModel(_obj);

                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    string servName = "";
                    if(nextServer.EndsWith("/"))
                        servName = nextServer + "publish/syncsetting";
                    else
                        servName = nextServer + "/publish/syncsetting";

                    var request = HttpPostClient(servName, settingModel, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                        _logService.AddLog(_user.USR_ID.ToString(), "SET_SETTING", "PUBLISH", null, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageSettingPublish, ip, null, settingModel);
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                    }
                }
            }
            else
            {
                response.error = Messages.ContentNotFound;
            }

            return response;
        }

        [Authorize]
        [HttpPost("syncsetting")]
        public async Task<SyncResult<dynamic>> SyncSetting(SettingModel setting)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false, error = "Ayar yayınlanamadı." };

            if (setting == null)
            {
                response.error = "Ayar verisi boş geldi, paket içeriği okunamadı.";
                return response;
            }
            try
            {
                string lastScript = "";

                var _settingCheck = await _settingService.GetById(setting.id);
                if (_settingCheck.Success && _settingCheck != null)
                {
                    // UPDATE
                    var queryDS = SettingModel.DeleteScriptFromSET_SETTING(_settingCheck.Data.SET_ID);
                    if (!string.IsNullOrEmpty(queryDS))
                    {
                        await _publishService.CommandAsync(queryDS);
                    }
                }

                // insert
                var _insert = SettingModel.InsertScriptFromSettingModel(setting, _baseConfig);
                if (!String.IsNullOrEmpty(_insert))
                {
                    lastScript += $"SET IDENTITY_INSERT [dbo].[SET_SETTING] ON; {_insert} SET IDENTITY_INSERT [dbo].[SET_SETTING] OFF;";

                    var dbResult = await _publishService.CommandAsync(lastScript);
                    response.status = dbResult.Success;
                    response.error = dbResult.Success ? "" : "Ayar veritabanına yazılamadı: " + dbResult.Message;
                    if (!dbResult.Success)
                    {
                        _logger.LogError("SyncSetting: ayar kaydı yazılamadı. SettingId: {SettingId}, Hata: {Error}", setting.id, dbResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncSetting: beklenmeyen hata. SettingId: {SettingId}", setting?.id);
                response.error = "Ayar yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
                response.status = false;
            }
            return response;
        }

        [Authorize]
        [HttpGet("syncfile")]
        public async Task<SyncResult<dynamic>> SyncFile(int id = 0, string note = "")
        {
            SyncResult<dynamic> response = new SyncResult<dynamic>() { status = false };

            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;

            var _user = _userService.GetByMail(_email);
            if (!_user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(_user.USR_ID.ToString(), "FL_FILE", "PUBLISH", null, false, Dashboard.Backend.DAL.Enums.Enums.LogType.FileFlowTypesPublish, ip, new { resultMessage = "Yayın izni yok." }, null);
                response = await SendAdminNotificationForPublish(id, _user, PublishType.File, note);
                return response;
            }

            var _obj = _fileService.GetById(id).Data;
            if (_obj != null)
            {
                // feed at file model
                FileModel fileModel = new FileModel(_obj);

                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    string servName = "";
                    if (nextServer.EndsWith("/"))
                        servName = nextServer + "publish/syncfile";
                    else
                        servName = nextServer + "/publish/syncfile";

                    var request = HttpPostClient(servName, fileModel, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                        _logService.AddLog(_user.USR_ID.ToString(), "FL_FILE", "PUBLISH", null, true, Dashboard.Backend.DAL.Enums.Enums.LogType.FileFlowTypesPublish, ip, null, fileModel);
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                    }
                }
            }
            else
            {
                response.error = Messages.ContentNotFound;
            }
            return response;
        }

        [Authorize]
        [HttpPost("syncfile")]
        public async Task<SyncResult<dynamic>> SyncFile(FileModel file)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false, error = "Hata oluştu" };
            try
            {
                string userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                if (!file.isPublishPackage)
                {
                    _logService.AddLog("30", "SIBLINGS", "SIBLINGS", null, true, Dashboard.Backend.DAL.Enums.Enums.LogType.FileFlowTypesPublish, userIp, null, file);
                }

                if (file != null && file.id > 0)
                {
                    var _queryDP = (await _publishService.CommandAsync(FileModel.DeleteScriptFromFL_FILE(file.id)));
                    if (!_queryDP.Success)
                    {
                        _logger.LogError("SyncFile: eski dosya kaydı silinemedi. FileId: {FileId}, Hata: {Error}", file.id, _queryDP.Message);
                    }
                }

                if (file != null)
                {
                    if (!file.isPublishPackage)
                    {
                        _logService.AddLog("30", "SIBLINGS1", "SIBLINGS1", null, true, Dashboard.Backend.DAL.Enums.Enums.LogType.FileFlowTypesPublish, userIp, null, file);
                    }

                    string q = "";
                    // dosya bağlı olduğu dosya türleri.
                    if (file.typeChain != null && file.typeChain.Any())
                    {
                        foreach (var item in file.typeChain)
                        {
                            var ext = (_fileTypeService.GetById(item.id)).Data;
                            if (ext == null)
                            {
                                string parentIDStr = item.parentid.HasValue ? item.parentid.Value.ToString() : "NULL";
                                string useSlugPathStr = item.useSlugPath.HasValue ? (item.useSlugPath.Value ? "1" : "0") : "NULL";
                                string nameStr = item.name?.Replace("'", "''");
                                q += $"SET IDENTITY_INSERT [dbo].[FLT_FILETYPE] ON;" +
                                    $"INSERT INTO [dbo].[FLT_FILETYPE] ([FLT_ID], [FLT_Name], [FLT_ParentID], [FLT_UseSlugPath]) VALUES ({item.id}, N'{nameStr}', {parentIDStr}, {useSlugPathStr});" +
                                    $"SET IDENTITY_INSERT [dbo].[FLT_FILETYPE] OFF;";
                            }
                            else if (ext.FLT_UseSlugPath != item.useSlugPath)
                            {
                                string useSlugPathStr = item.useSlugPath.HasValue ? (item.useSlugPath.Value ? "1" : "0") : "NULL";
                                q += $"UPDATE [dbo].[FLT_FILETYPE] SET [FLT_UseSlugPath] = {useSlugPathStr} WHERE [FLT_ID] = {item.id};";
                            }
                        }
                    }

                    if (Entities.Dtos.PFile.FileModel.ParsePackageDate(file.date) == null)
                    {
                        _logger.LogWarning("SyncFile: paket tarihi çözülemedi, şu anki tarih yazılacak. FileId: {FileId}, Gelen tarih: '{Date}'", file.id, file.date);
                    }

                    var _insert = FileModel.InsertScriptFromFileModel(file, _baseConfig, _proxyConfig);
                    if (!string.IsNullOrEmpty(_insert))
                    {
                        q += $"SET IDENTITY_INSERT [dbo].[FL_FILE] ON; {_insert} SET IDENTITY_INSERT [dbo].[FL_FILE] OFF;";
                    }

                    if (!string.IsNullOrWhiteSpace(q))
                    {
                        var dbResult = await _publishService.CommandAsync(q);
                        response.status = dbResult.Success;
                        response.error = dbResult.Success ? "" : "Dosya (" + file.name + ") veritabanına yazılamadı: " + dbResult.Message;
                        if (!dbResult.Success)
                        {
                            _logger.LogError("SyncFile: dosya kaydı yazılamadı. FileId: {FileId}, Ad: {Name}, Hata: {Error}", file.id, file.name, dbResult.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncFile: beklenmeyen hata. FileId: {FileId}, Ad: {Name}, Tarih: '{Date}'", file?.id, file?.name, file?.date);
                response.error = "Dosya (" + file?.name + ") yayınlanamadı: " + ex.GetBaseException().Message;
                response.status = false;
            }

            if (file != null)
            {
                ApplySiblingSync(response, file.isPublishPackage, () => file.isPublishPackage = false,
                    "/publish/syncfile", file, "Dosya", file.id);
            }

            return response;
        }

        [Authorize(Policy = "Permissions:504")]
        [HttpGet("syncpage")]
        public async Task<SyncResult<dynamic>> SyncPage(int id = 0, bool userCheck = true, string note = "")
        {
            User user = null;
            SyncResult<dynamic> response = new SyncResult<dynamic>() { status = false };

            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
            user = _userService.GetByMail(_email);
            if (userCheck)
            {
                if (!user.USR_UsePublish)
                {
                    string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                    _logService.AddLog(user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageComponentPublish, ip, null, new { resultMessage = "Yayın izni yok" });
                    response = await SendAdminNotificationForPublish(id, user, PublishType.Page, note);
                    return response;
                }
            }
            var pageServiceResult = _pageService.GetById(id, false);
            if (!pageServiceResult.Success)
            {
                response.error = pageServiceResult.Message;
                return response;
            }

            var _obj = pageServiceResult.Data;
            if (_obj != null)
            {
                PageModel pageModel = new PageModel(_obj);

                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    string servName = "";
                    if(nextServer.EndsWith("/"))
                        servName = nextServer + "publish/syncpage";
                    else
                        servName = nextServer + "/publish/syncpage";

                    var request = HttpPostClient(servName, pageModel, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                        _logService.AddLog(user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, true, Dashboard.Backend.DAL.Enums.Enums.LogType.PagePublish, ip, null, pageModel);
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                    }
                }
            }
            else
            {
                response.error = Messages.ContentNotFound;
            }
            return response;
        }

        [Authorize]
        [HttpPost("syncpage")]
        public SyncResult<dynamic> SyncPage(PageModel model)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };
            try
            {
                if (model == null || model.id.Equals(0))
                {
                    response.error = "Sayfa verisi boş geldi, paket içeriği okunamadı.";
                    return response;
                }
                // Sayfa dil URL'lerini BaseConfig'deki prev domaininden UiDomain'e yeniden yaz
                if (model.languages != null && model.languages.Any())
                {
                    foreach (var item in model.languages)
                    {
                        if (!string.IsNullOrWhiteSpace(item.url) &&
                            !string.IsNullOrWhiteSpace(_baseConfig.PrevUI) &&
                            !string.IsNullOrWhiteSpace(_baseConfig.UiDomain))
                        {
                            item.url = item.url.Replace(_baseConfig.PrevUI, "");
                            // Başta hâlâ "//" varsa kaldır
                            if (item.url.StartsWith("//"))
                                item.url = item.url.Replace("//", "");
                            
                            if (item.url.StartsWith("/"))
                                item.url = item.url.Substring(1);
                            
                            if (_baseConfig.UiDomain.EndsWith("/"))
                                item.url = _baseConfig.UiDomain + item.url;
                            else
                                item.url = _baseConfig.UiDomain + "/" + item.url;
                        }
                    }
                }
                if (model.parentId != null && !_publishService.GetPageByID((int)model.parentId).Success)
                {
                    response.error = Messages.PublishNotConfirmedParent;
                    return response;
                }

                var getPageByID = _publishService.GetPageByID(model.id);
                string q = "";
                if (!_publishService.GetPageType(model.typeId).Success)
                {
                    q += $"SET IDENTITY_INSERT [dbo].[PGT_PAGE_TYPE] ON;{PageTypeModel.AddPageTypeQuery(model.typeModel)}SET IDENTITY_INSERT [dbo].[PGT_PAGE_TYPE] OFF;";
                }
                if (getPageByID.Success)
                {
                    q += PageModel.UpdatePageQuery(model);
                }
                else
                {
                    q += $"SET IDENTITY_INSERT [dbo].[PAG_PAGE] ON;{PageModel.AddPageQuery(model)}SET IDENTITY_INSERT [dbo].[PAG_PAGE] OFF;";
                }
                if (!string.IsNullOrWhiteSpace(q))
                {
                    var dbResult = _publishService.Command(q);
                    if (dbResult.Success && getPageByID.Data != null)
                    {
                        var pag = getPageByID.Data;
                        pag.PAG_ModifyDate = DateTime.Now;
                        try { _pageService.Update(pag); } catch { }
                    }
                    response.status = dbResult.Success;
                    response.error = dbResult.Success ? "" : "Sayfa veritabanına yazılamadı: " + dbResult.Message;
                    if (!dbResult.Success)
                    {
                        _logger.LogError("SyncPage: sayfa kaydı yazılamadı. PageId: {PageId}, Hata: {Error}", model.id, dbResult.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncPage: beklenmeyen hata. PageId: {PageId}", model?.id);
                response.status = false;
                response.error = "Sayfa yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
            }

            if (model != null)
            {
                ApplySiblingSync(response, model.isPublishPackage, () => model.isPublishPackage = false,
                    "/publish/syncpage", model, "Sayfa", model.id);
            }

            return response;
        }

        [HttpGet("SyncPageForPassivePcom")]
        [Authorize]
        public async Task<SyncResult<dynamic>> SyncPageForPassivePcom(int id = 0, int userid = 0, bool userCheck = true)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };
            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            if (userCheck)
            {
                var handler = new JwtSecurityTokenHandler();
                var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
                var _user = _userService.GetByMail(_email);
                if (!_user.USR_UsePublish)
                {
                    string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                    _logService.AddLog(_user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageComponentPublish, ip, null, new { resultMessage = "Yayın izni yok" });
                    response = await SendAdminNotificationForPublish(id, _user, PublishType.Page, "");
                    return response;
                }
            }

            if (id.Equals(0) && userid.Equals(0))
                return response;

            if (_publishService.GetPageByID(id).Data != null)
            {
                PageModel model = new PageModel(_pageService.GetById(id, false).Data);

                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    var request = HttpPostClient(nextServer + "/publish/SyncPageForPassivePcom", model, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                        return response;
                    }
                }
            }
            return response;
        }

        [HttpPost("SyncPageForPassivePcom")]
        [Authorize]
        public async Task<SyncResult<dynamic>> SyncPageForPassivePcom(PageModel model)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };
            if (model == null || model.id.Equals(0))
            {
                response.error = "Page is null";
                return response;
            }

            if (model.parentId != null && (await _publishService.GetPageByIdAsync((int)model.parentId)).Data == null)
            {
                response.error = "Üst sayfası onaylanmayan bir sayfa yayına alınamaz, önce üst sayfasını onaylayınız!";
                return response;
            }
            try
            {
                var pag = await _publishService.GetPageByIdAsync(model.id);
                var UPDATE = $"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_Status] = 0 WHERE [PCOM_PageID] = {pag.Data.PAG_ID};";
                await _publishService.CommandAsync(UPDATE);
                response.status = true;
                response.error = "";
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncPageForPassivePcom: beklenmeyen hata. PageId: {PageId}", model.id);
                response.status = false;
                response.error = "Sayfanın bileşenleri pasife alınamadı: " + ex.GetBaseException().Message;
            }
            return response;
        }

        [Authorize]
        [HttpGet("syncpcom")]
        public async Task<SyncResult<dynamic>> SyncPcom(int id = 0, bool userCheck = true, string note = "")
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };

            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            if (userCheck)
            {
                var handler = new JwtSecurityTokenHandler();
                var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
                var _user = _userService.GetByMail(_email);
                if (!_user.USR_UsePublish)
                {
                    response = await SendAdminNotificationForPublish(id, _user, PublishType.PageComponent, note);
                    return response;
                }
            }

            var _obj = await _publishService.GetPageComponentByIdAsync(id);
            if (_obj != null)
            {
                PcomModel model = new PcomModel(_obj.Data);
                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    string servName = "";
                    if(nextServer.EndsWith("/"))
                        servName = nextServer + "publish/syncpcom";
                    else
                        servName = nextServer + "/publish/syncpcom";

                    var request = HttpPostClient(servName, model, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                    }
                }
            }
            else
            {
                response.error = Messages.ContentNotFound;
            }
            return response;
        }

        [Authorize]
        [HttpPost("syncpcom")]
        public async Task<SyncResult<dynamic>> SyncPcom(PcomModel pcom)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };

            if (pcom == null)
            {
                response.error = "Bileşen verisi boş geldi, paket içeriği okunamadı.";
                return response;
            }

            var pageData = await _publishService.GetPageByIdAsync(pcom.pageId);
            if (!pageData.Success)
            {
                response.error = Messages.PublishNotConfirmedPage;
                return response;
            }

            try
            {
                PcomModel.InsertScriptFromPcomModel(null, null, null, true);
                string q = "";
                StringBuilder _deletes = new StringBuilder();
                StringBuilder _inserts = new StringBuilder();
                StringBuilder insertsNewComp = new StringBuilder();
                List<int> AddedNewComIds = new List<int>();
                List<String> downloadErrors = new List<String>();

                DeletePcom(pcom.id, _deletes);
                var _deletedScriptSql = _deletes.ToString();
                q += _deletedScriptSql;

                if (pcom.status > 0)
                {
                    PcomAdd(pcom, _inserts, AddedNewComIds,insertsNewComp, downloadErrors);
                    if (insertsNewComp.Length > 0)
                    {
                        q += $"SET IDENTITY_INSERT [dbo].[COM_COMPONENT] ON; {insertsNewComp} SET IDENTITY_INSERT [dbo].[COM_COMPONENT] OFF;";
                    }
                    if (_inserts.Length > 0)
                    {
                        q += $"SET IDENTITY_INSERT [dbo].[PCOM_PAGE_COMPONENT] ON; {_inserts} SET IDENTITY_INSERT [dbo].[PCOM_PAGE_COMPONENT] OFF;";
                    }
                }

                if (!string.IsNullOrWhiteSpace(q))
                {
                    var dbResult = await _publishService.CommandAsync(q);
                    response.status = dbResult.Success;
                    response.error = dbResult.Success ? "" : "Bileşen yazılamadı, değişiklik geri alındı: " + dbResult.Message;
                    if (!dbResult.Success)
                    {
                        _logger.LogError("SyncPcom: bileşen kaydı yazılamadı, işlem geri alındı. PcomId: {PcomId}, Hata: {Error}", pcom.id, dbResult.Message);
                    }
                }
                else
                {
                    response.status = true;
                }

                PcomModel.InsertScriptFromPcomModel(pcom, _baseConfig, _proxyConfig, true);
                if (downloadErrors.Any())
                {
                    _logger.LogWarning("SyncPcom: bileşen yazıldı ancak {Count} dosya indirilemedi. PcomId: {PcomId}, Dosyalar: {Files}",
                        downloadErrors.Count, pcom.id, string.Join(" | ", downloadErrors));
                    if (response.status)
                    {
                        response.error = $"Bileşen yayınlandı ancak {downloadErrors.Count} dosya kaynak sunucudan indirilemedi: "
                            + string.Join(" | ", downloadErrors);
                    }
                }

                if (response.status)
                {
                    if(!string.IsNullOrEmpty(_deletedScriptSql) || _inserts.Length > 0)
                    {
                        Page pag = pageData.Data;
                        pag.PAG_ModifyDate = DateTime.Now;
                        try { _pageService.Update(pag); } catch { }
                    }
                }

                var publishErrorText = response.error;

                ApplySiblingSync(response, pcom.isPublishPackage, () => pcom.isPublishPackage = false,
                    "/publish/syncpcom", pcom, "Bileşen", pcom.id);

                if (response.status && !string.IsNullOrEmpty(publishErrorText))
                {
                    response.error = publishErrorText;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncPcom: beklenmeyen hata. PcomId: {PcomId}", pcom.id);
                response.error = "Bileşen yayınlanırken beklenmeyen bir hata oluştu, canlıdaki bileşen değiştirilmedi: " + ex.GetBaseException().Message;
                response.status = false;
                PcomModel.InsertScriptFromPcomModel(pcom, _baseConfig, _proxyConfig, true);
            }

            return response;
        }

        [NonAction]
        private void PcomAdd(PcomModel pcom, StringBuilder _inserts, List<int> AddedNewComIds, StringBuilder insertNewComp, List<string> downloadErrors)
        {
            if (!_componentService.IsExist(pcom.componentId).Success && !AddedNewComIds.Contains(pcom.componentId))
            {
                AddedNewComIds.Add(pcom.componentId);
                insertNewComp.Append(ComponentModel.AddComponentQuery(pcom.componentModel));
            }
            _inserts.Append(PcomModel.InsertScriptFromPcomModel(pcom, _baseConfig, _proxyConfig, false, downloadErrors));
            if (pcom.subPcomModels != null && pcom.subPcomModels.Count > 0)
            {
                foreach (var item in pcom.subPcomModels)
                {
                    PcomAdd(item, _inserts, AddedNewComIds, insertNewComp, downloadErrors);
                }
            }
        }

        [NonAction]
        private void DeletePcom(int id, StringBuilder _deletes)
        {
            // Bileşen ve tüm alt bileşenleri için açık DELETE script'i üretilir.
            var data = _pageComponentService.GetById(id);
            if (data != null && data.Data != null)
            {
                var srv = _pageComponentService.GetList(t => t.PCOM_ParentID == data.Data.PCOM_ID);
                if (srv != null && srv.Success)
                {
                    foreach (var item in srv.Data)
                    {
                        DeletePcom(item.PCOM_ID, _deletes);
                    }
                }
                _deletes.Append(PcomModel.DeleteQueryPCOM_PAGE_COMPONENT(data.Data.PCOM_ID));
            }
        }
        #endregion

        #region container actions
        [Authorize]
        [HttpGet("synccontainer")]
        public async Task<SyncResult<dynamic>> SyncContainer(int id = 0, bool userCheck = true, string note="")
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };
            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            if (userCheck)
            {
                var handler = new JwtSecurityTokenHandler();
                var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
                var _user = _userService.GetByMail(_email);
                if (!_user.USR_UsePublish)
                {
                    string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                    _logService.AddLog(_user.USR_ID.ToString(), "CON_CONTAINER", "PUBLISH", id, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageComponentPublish, ip, new { resultMessage = "Yayın izni yok" }, null);
                    response = await SendAdminNotificationForPublish(id, _user, PublishType.PageComponent, note);
                    return response;
                }
            }

            var _obj = _publishService.GetPageContainerByID(id).Data;
            if (_obj != null)
            {
                PContainerModel model = new PContainerModel(_obj);
                var nextServer = _baseConfig.NextServer;
                if (!string.IsNullOrEmpty(nextServer))
                {
                    string servName = "";
                    if(nextServer.EndsWith("/"))
                        servName = nextServer + "publish/synccontainer";
                    else
                        servName = nextServer + "/publish/synccontainer";

                    var request = HttpPostClient(servName, model, _token);
                    if (!String.IsNullOrEmpty(request))
                    {
                        response = ParseSyncResult(request, _baseConfig.NextServer);
                    }
                }
            }
            else
            {
                response.error = Messages.ContentNotFound;
            }
            return response;
        }

        [Authorize]
        [HttpPost("synccontainer")]
        public async Task<SyncResult<dynamic>> SyncContainer(PContainerModel containerModel)
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };
            if (containerModel == null)
            {
                response.error = "Container verisi boş geldi, paket içeriği okunamadı.";
                return response;
            }

            if (!(await _publishService.GetPageByIdAsync(containerModel.PageId)).Success)
            {
                response.error = Messages.PublishNotConfirmedPage;
                return response;
            }

            try
            {
                string lastScript = "";
                StringBuilder _deletes = new StringBuilder();
                StringBuilder _insertsNewCont = new StringBuilder();
                List<int> AddedNewComIds = new List<int>();

                DeleteContainer(containerModel.Id, _deletes);
                var _deletedScriptSql = _deletes.ToString();
                if (!string.IsNullOrEmpty(_deletedScriptSql))
                {
                    await _publishService.CommandAsync(_deletedScriptSql);
                }

                if (containerModel.Status > 0)
                {
                    ContainerAdd(containerModel, AddedNewComIds, _insertsNewCont);
                    if (_insertsNewCont.Length > 0)
                    {
                        lastScript += $"SET IDENTITY_INSERT [dbo].[CON_CONTAINER] ON; {_insertsNewCont} SET IDENTITY_INSERT [dbo].[CON_CONTAINER] OFF;";
                    }
                    if (!string.IsNullOrWhiteSpace(lastScript))
                    {
                        var dbResult = await _publishService.CommandAsync(lastScript);
                        response.status = dbResult.Success;
                        response.error = dbResult.Success ? "" : "Container veritabanına yazılamadı: " + dbResult.Message;
                        if (!dbResult.Success)
                        {
                            _logger.LogError("SyncContainer: container kaydı yazılamadı. ContainerId: {ContainerId}, Hata: {Error}", containerModel.Id, dbResult.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncContainer: beklenmeyen hata. ContainerId: {ContainerId}", containerModel.Id);
                response.error = "Container yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
                response.status = false;
            }

            return response;
        }

        [NonAction]
        private void ContainerAdd(PContainerModel container, List<int> AddedNewContIds, StringBuilder insertNewCont)
        {
            var _container = _containerService.GetById(container.Id);
            if (_container == null || _container.Data == null)
            {
                AddedNewContIds.Add(container.Id);
                insertNewCont.Append(PContainerModel.InsertScriptFromContainerModel(container, _baseConfig));
            }
        }

        [NonAction]
        private void DeleteContainer(int id, StringBuilder _deletes)
        {
            var dealContainer = _containerService.GetById(id);
            if (dealContainer != null && dealContainer.Data != null)
            {
                var container = dealContainer.Data;
                var srvDel = _containerService.GetList(t => t.CON_ParentID == container.CON_ID);
                if (srvDel != null)
                {
                    foreach (var item in srvDel)
                    {
                        DeleteContainer(item.CON_ID, _deletes);
                    }
                }
                _deletes.Append(PContainerModel.DeleteQueryCON_CONTAINER(container.CON_ID));
            }
        }
        #endregion

        #region multi sync actions
        [Authorize]
        [HttpGet("syncallpage")]
        public async Task<SyncResult<dynamic>> SyncAllPage(int id = 0, bool userCheck = true, string note="")
        {
            SyncResult<dynamic> result = new SyncResult<dynamic> { status = false };
            Dictionary<string, SyncResult<dynamic>> publishResults = new Dictionary<string, SyncResult<dynamic>>();
            if (userCheck)
            {
                var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
                var handler = new JwtSecurityTokenHandler();
                var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
                var _user = _userService.GetByMail(_email);
                if (!_user.USR_UsePublish)
                {
                    result = await SendAdminNotificationForPublish(id, _user, PublishType.Page, note);
                    return result;
                }
            }

            // Önce SyncPage sonra SyncPageForPassivePcom sonra SyncPcom işlemlerini sırasıyla yap.
            var syncPage = await SyncPage(id, false, note); // sayfa publish
            publishResults.Add($"PageID:{id}", syncPage);
            if (syncPage.status)
            {
                await SyncPageForPassivePcom(id, 0, false); // active to pasive

                var pcomsOnPage = _pageComponentService.GetPageParentPcoms(id).Data;
                foreach (var pcom in pcomsOnPage)
                {
                    var syncPcom = await SyncPcom(pcom.PCOM_ID, false, note); // component publish
                    publishResults.Add(pcom.PCOM_ID+": "+pcom.PCOM_Name, syncPcom);
                }
            }
            result.status = !publishResults.Any(t => t.Value.status == false);
            result.error = !result.status ? string.Join(",", publishResults?.Select(t => t.Value.error)) : "";
            result.data = publishResults;
            return result;
        }

        [Authorize]
        [HttpGet("syncpagebackup")]
        public async Task<SyncResult<dynamic>> SyncPageBackup(int id = 0, string note = "")
        {
            SyncResult<dynamic> response = new SyncResult<dynamic> { status = false };
            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(_email);
            if (!user.USR_UsePublish)
            {
                response = await SendAdminNotificationForPublish(id, user, PublishType.PageBackup, note);
                return response;
            }

            var nextServer = _baseConfig.NextServer;
            if (!string.IsNullOrEmpty(nextServer))
            {
                string serviceURL = "";
                if (nextServer.EndsWith("/"))
                    serviceURL = nextServer + "publish/syncallpage?id=" + id + "&userCheck=false&note=";
                else
                    serviceURL = nextServer + "/publish/syncallpage?id=" + id + "&userCheck=false&note=";

                var request = HttpGetClient(serviceURL,_token);
                if (!string.IsNullOrEmpty(request))
                {
                    try
                    {
                        var o = JsonConvert.DeserializeObject<SyncResult<Dictionary<string, SyncResult<dynamic>>>>(request);
                        response.data = o;
                        response.status = o.status;
                        response.error = o.error;
                    }
                    catch (Exception ex)
                    {
                        response.status = false;
                        response.error = ex.Message;
                    }
                }
            }

            return response;
        }

        [Authorize]
        [HttpGet("syncallsubpage")]
        public async Task<SyncResult<dynamic>> SyncAllSubPage(int id = 0, string note="")
        {
            SyncResult<dynamic> result = new SyncResult<dynamic> { status = false };
            var _token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            var _email = handler.ReadJwtToken(_token).Claims.First(claim => claim.Type == "email").Value;
            var _user = _userService.GetByMail(_email);
            if (!_user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(_user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, false, Dashboard.Backend.DAL.Enums.Enums.LogType.PageComponentPublish, ip, new { resultMessage = "Yayın izni yok" }, null);
                result = await SendAdminNotificationForPublish(id, _user, PublishType.SubPages, note);
                return result;
            }

            Dictionary<string, SyncResult<dynamic>> publishResults = new Dictionary<string, SyncResult<dynamic>>();
            var subPackages = _pageService.GetSubPageList(id);
            if (subPackages.Success)
            {
                foreach (var item in subPackages.Data)
                {
                    var syncPage = await SyncPage(item.PAG_ID, false);  // sayfa publish
                    publishResults.Add($"PageID:{item.PAG_ID}", syncPage);
                    if (syncPage.status)
                    {
                        var pcomsOnPage = _pageComponentService.GetPageParentPcoms(item.PAG_ID);
                        if (pcomsOnPage.Success)
                        {
                            foreach (var pcom in pcomsOnPage.Data)
                            {
                                var syncPcom = await SyncPcom(pcom.PCOM_ID, false); // component publish
                                publishResults.Add($"P:{item.PAG_ID}:PCOM:{pcom.PCOM_ID}-{pcom.PCOM_Name}", syncPcom);
                            }
                        }
                    }
                }
            }
            result.data = publishResults;
            result.status = !publishResults.Any(t => t.Value.status == false);
            result.error = !result.status ? string.Join(",", publishResults?.Select(t => t.Value.error)) : "";
            return result;
        }
        #endregion

        #region private functions
        /// <summary>
        /// Publish edilen içeriklerle ilgili admin group içerisindeki tüm üyelere mail atmak içindir.
        /// </summary>
        [NonAction]
        private async Task SendMail(string email, string title, string body)
        {
            var result = await _settingService.GetList();

            try
            {
                var server = result.Data.FirstOrDefault(t => t.SET_Name == "smtp_server");
                var port = result.Data.FirstOrDefault(t => t.SET_Name == "smtp_port");
                var ssl = result.Data.FirstOrDefault(t => t.SET_Name == "smtp_ssl");
                var username = result.Data.FirstOrDefault(t => t.SET_Name == "smtp_username");
                var password = result.Data.FirstOrDefault(t => t.SET_Name == "smtp_password");

                MailMessage message = new MailMessage(username.SET_Value, email);
                message.IsBodyHtml = true;
                message.Body = body;
                message.Subject = title;
                SmtpClient smtp = new SmtpClient(server.SET_Value);
                try
                {
                    smtp.Port = int.Parse(port.SET_Value);
                }
                catch
                {
                    smtp.Port = 587;
                }
                smtp.EnableSsl = (ssl.SET_Value == "1" || ssl.SET_Value == "true") ? true : false;
                System.Net.NetworkCredential nc = new System.Net.NetworkCredential(username.SET_Value, password.SET_Value);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = false;
                smtp.Credentials = nc;
                smtp.Send(message);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Templete okuma işlemi yapar.
        /// </summary>
        [NonAction]
        private static SyncResult<string> ReadFile(string path = "")
        {
            SyncResult<string> response = new SyncResult<string>();
            string file = "";
            if (System.IO.File.Exists(path))
            {
                byte[] fileBytes = System.IO.File.ReadAllBytes(path);
                file = System.Text.Encoding.UTF8.GetString(fileBytes);
            }
            response.status = !String.IsNullOrEmpty(file);
            response.error = response.status ? "" : "İlgili dosya okunamadı:" + path;
            response.data = file;
            return response;
        }

        /// <summary>
        /// Publish edilen içerikleri gerekli sunuculara gönderir.
        /// </summary>
        [NonAction]
        private string HttpPostClient(string serviceUrl, object request, string userToken, string username = "", string password = "", string prevCMSServer = "")
        {
            return _publishSyncClient.Post(serviceUrl, request, userToken, username, password, prevCMSServer);
        }

        /// <summary>
        /// Kardeş sunuculara senkronizasyonun açık olup olmadığını BaseConfig:SiblingSyncEnabled ayarından okur.
        /// </summary>
        private bool SiblingSyncEnabled => string.Equals(_baseConfig.SiblingSyncEnabled, "true", StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Ham HTTP yanıtını sarmalayıcı modele çevirir. Boş yanıt (hedef sunucu kapalı/erişilemez) veya
        /// geçersiz JSON durumunda sebebi açıklayan bir hata sonucu döner.
        /// </summary>
        [NonAction]
        private static SyncResult<dynamic> ParseSyncResult(string raw, string target)
        {
            if (string.IsNullOrWhiteSpace(raw))
            {
                return new SyncResult<dynamic>
                {
                    status = false,
                    error = "Hedef sunucudan (" + target + ") yanıt alınamadı. Sunucu kapalı olabilir ya da yayın kullanıcısıyla oturum açılamamış olabilir."
                };
            }

            try
            {
                var parsed = JsonConvert.DeserializeObject<SyncResult<dynamic>>(raw);
                if (parsed != null)
                {
                    if (!parsed.status && string.IsNullOrWhiteSpace(parsed.error))
                    {
                        parsed.error = "Hedef sunucu (" + target + ") işlemi reddetti ancak sebep belirtmedi.";
                    }
                    return parsed;
                }
            }
            catch (JsonException)
            {
                // JSON olmayan yanıt (HTML ya da düz metin): aşağıdaki genel mesaj döner.
            }

            return new SyncResult<dynamic>
            {
                status = false,
                error = "Hedef sunucu (" + target + ") beklenmeyen bir yanıt döndü; yetki/oturum hatası veya sunucu hatası olabilir."
            };
        }

        /// <summary>
        /// Onaylanan içeriği tüm kardeş sunuculara (BaseConfig:SiblingServers, virgülle ayrılmış adresler) iletir.
        /// Başarısız olan sunucular toplanıp açık bir hata mesajı olarak döner; hepsi başarılıysa null döner.
        /// </summary>
        [NonAction]
        private string? SyncToSiblings(string path, object model, string contentLabel, object? contentId)
        {
            var sites = ((_baseConfig.SiblingServers ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                .Select(s => s.TrimEnd('/'))
                .Where(s => s.Length > 0)
                .ToList();
            if (sites.Count == 0)
            {
                _logger.LogWarning("Kardeş sunucu senkronizasyonu açık ama BaseConfig:SiblingServers boş. {Label} Id: {Id}", contentLabel, contentId);
                return contentLabel + " yayınlandı ancak kardeş sunucu listesi (SiblingServers) boş olduğu için diğer sunuculara iletilemedi.";
            }

            var failures = new List<string>();
            foreach (var site in sites)
            {
                try
                {
                    var raw = HttpPostClient(site + path, model, null, "", "", site);
                    var r = ParseSyncResult(raw, site);
                    if (!r.status)
                    {
                        failures.Add($"{site}: {r.error}");
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Kardeş sunucuya iletilemedi. {Label} Id: {Id}, Sunucu: {Site}", contentLabel, contentId, site);
                    failures.Add($"{site}: {ex.GetBaseException().Message}");
                }
            }
            if (failures.Count == 0) return null;
            _logger.LogError("Kardeş sunucu senkronizasyonu kısmen başarısız. {Label} Id: {Id}, Hatalar: {Errors}",
                contentLabel, contentId, string.Join(" | ", failures));
            return $"{contentLabel} ana sunucuda yayınlandı ancak {failures.Count}/{sites.Count} kardeş sunucuda başarısız oldu. Paketi tekrar onaylayarak yeniden deneyebilirsiniz. Detay: {string.Join(" | ", failures)}";
        }

        /// <summary>
        /// Yayın paketi olarak gelen ve başarıyla yazılan içeriği, kardeş senkronizasyonu açıksa kardeş sunuculara iletir.
        /// İletmeden önce markForwarded ile paket bayrağı kapatılır, böylece kardeş sunucu içeriği tekrar iletmez.
        /// </summary>
        [NonAction]
        private void ApplySiblingSync(SyncResult<dynamic> result, bool isPublishPackage, Action markForwarded, string path, object model, string contentLabel, object contentId)
        {
            if (isPublishPackage && result.status && SiblingSyncEnabled)
            {
                markForwarded();
                var siblingError = SyncToSiblings(path, model, contentLabel, contentId);
                if (siblingError != null)
                {
                    result.status = false;
                    result.error = siblingError;
                }
            }
        }

        /// <summary>
        /// Publish edilen içeriklerin alınması için gerekli sunuculara istekte bulunur.
        /// </summary>
        [NonAction]
        private string HttpGetClient(string serviceUrl, string userToken, string username = "", string password = "")
        {
            using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                if (!string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
                {
                    var authenticationBytes = System.Text.Encoding.ASCII.GetBytes(username + ":" + password);
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", System.Convert.ToBase64String(authenticationBytes));
                }
                if (!string.IsNullOrWhiteSpace(userToken))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", userToken);
                }
                client.BaseAddress = new Uri(serviceUrl);
                var result = client.GetAsync(serviceUrl).Result.Content.ReadAsStringAsync().Result;
                return result;
            }
        }

        private enum PublishType
        {
            Page = 0,
            Menu = 1,
            File = 2,
            PageComponent = 3,
            Setting = 4,
            SubPages = 5,
            PageBackup = 6
        }

        [NonAction]
        private async Task<SyncResult<dynamic>> SendAdminNotificationForPublish(int id, User user, PublishType pt, string note)
        {
            SyncResult<dynamic> result = new SyncResult<dynamic> { status = false, error = "Genel hata oluştu" };
            var claim = _operationClaimService.GetList().Data.FirstOrDefault();
            IEnumerable<int> adminClaimUsers = _userOperationClaimRepository.GetList(t => t.UOC_OperationClaimID == claim.OC_ID).Select(s => s.UOC_UserID);
            List<string> emails = _userService.GetList().Where(t => t.USR_Email.Contains("@") && adminClaimUsers.Any(a => a == t.USR_ID)).Select(e => e.USR_Email).ToList();
            string adminEmails = "";
            if (!emails.Any())
            {
                result.error = "Admin hesaplarına erişilemedi!"; return result;
            }
            else
            {
                adminEmails = string.Join(",", emails);
            }

            string path = _baseConfig.MailTempPath;
            if (path.EndsWith("\\")) path += "page_publish\\index.html";
            else path += "\\page_publish\\index.html";

            var readTemp = ReadFile(path);
            if (readTemp.status)
            {
                var baseurl = _baseConfig.BaseUrl;
                if (baseurl.EndsWith("/"))
                {
                    baseurl = baseurl.Substring(0, baseurl.Length - 1);
                }
                string body = readTemp.data;
                body = body.Replace("{username}", user.USR_Email);
                body = body.Replace("{note}", note);

                switch (pt)
                {
                    case PublishType.Page:
                        var pageData = _pageService.GetById(id, false).Data;
                        if (pageData != null)
                        {
                            body = body.Replace("{title}", pageData.PAG_Title + " sayfa");
                            body = body.Replace("{link}", $"{baseurl}/page_list/{pageData.PAG_ParentID.GetValueOrDefault()}");
                        }
                        break;
                    case PublishType.PageComponent:
                        var pcomData = _pageComponentService.GetById(id).Data;
                        if (pcomData != null)
                        {
                            body = body.Replace("{title}", pcomData.Page.PAG_Title + " -> " + pcomData.PCOM_Name + " sayfa bileşen");
                            body = body.Replace("{link}", $"{baseurl}/page_list_edit/{pcomData.PCOM_PageID}");
                        }
                        break;
                    case PublishType.Menu:
                        var menuData = _menuService.GetById(id).Data;
                        if (menuData != null)
                        {
                            body = body.Replace("{title}", menuData.MNU_Title + " menü");
                            body = body.Replace("{link}", $"{baseurl}/menu_list/{menuData.MNU_ParentID.GetValueOrDefault(1)}");
                        }
                        break;
                    case PublishType.Setting:
                        var settingData = await _settingService.GetById(id);
                        if (settingData != null)
                        {
                            body = body.Replace("{title}", settingData.Data.SET_Name + " ayar");
                            body = body.Replace("{link}", $"{baseurl}/setting_list");
                        }
                        break;
                    case PublishType.File:
                        var fileData = _fileService.GetById(id).Data;
                        if (fileData != null)
                        {
                            body = body.Replace("{title}", fileData.FL_Name + " dosya");
                            body = body.Replace("{link}", $"{baseurl}/file_list");
                        }
                        break;
                    case PublishType.SubPages:
                        var subPageData = _pageService.GetById(id, false).Data;
                        if (subPageData != null)
                        {
                            body = body.Replace("içeriği", "");
                            body = body.Replace("{title}", subPageData.PAG_Title + " sayfasının tüm alt sayfaları");
                            body = body.Replace("{link}", $"{baseurl}/page_list/{subPageData.PAG_ParentID.GetValueOrDefault()}");
                        }
                        break;
                    case PublishType.PageBackup:
                        var pageBackupData = _pageService.GetById(id, false).Data;
                        if (pageBackupData != null)
                        {
                            body = body.Replace("içeriği", "");
                            body = body.Replace("{title}", pageBackupData.PAG_Title + " içerği yayından geri alınması için");
                            body = body.Replace("{link}", $"{baseurl}/page_list/{pageBackupData.PAG_ParentID.GetValueOrDefault()}");
                        }
                        break;
                    default:
                        break;
                }

                try
                {
                    await SendMail(adminEmails, "Onay bekleyen içerik", body);
                    result.error = "İçerik Adminlere bildirildi!";
                    result.status = true;
                }
                catch (Exception ex)
                {
                    result.error = "Admin bildirimi yapılamadı! "+ adminEmails + " -> " + ex.Message;
                }
            }
            return result;
        }
        #endregion

        #region private classes
        /// <summary>
        /// Publish edilen içeriklerden gelen cevaplar için dinamik model oluşturur.
        /// </summary>
        public class SyncResult<T> where T : class
        {
            public bool status { get; set; }
            public string error { get; set; }
            public T data { get; set; }
        }

        /// <summary>
        /// Giriş yapılan kullanıcı bilgisi.
        /// </summary>
        public class ResponseData
        {
            public string Token { get; set; }
        }

        /// <summary>
        /// Web service üzerinden gelen response değeri
        /// </summary>
        public class LoginResponse
        {
            public bool Status { get; set; }
            public ResponseData Data { get; set; }
        }
        #endregion
    }
}
