/*
 * Exposes HTTP endpoints that create publish packages and approve pending packages in bulk. Add
 * resolves the caller from the request token and passes the input to the publish service.
 * ApproveAll loads the packages of one status, sorts them so pages come before containers and
 * components, and approves them through ApproveAsync over up to five passes. Private helpers check
 * the caller's publish permission and work out which page a package belongs to. Another helper
 * turns raw failure text into hints that name the page or container to approve first. Both
 * endpoints report their outcome inside a GenericResponse rather than through HTTP status codes.
 */
using AutoMapper;
using Entities.Dtos.PPage;
using Entities.Dtos.PPcom;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Repositories;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Managers;
using Dashboard.Backend.BLL.Mapping.AutoMapper;
using Dashboard.Backend.DAL.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public partial class PublishController : ControllerBase
    {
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
        private readonly Microsoft.Extensions.Logging.ILogger<PublishController> _logger;
        private readonly IUserOperationClaimRepository _userOperationClaimRepository;
        private readonly IPublishSyncClient _publishSyncClient;
        private readonly IVersionService _versionService;
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;
        /// <summary>
        /// Cache for the remote server settings. It starts null, is filled by Servers on first
        /// read, and is reused while it stays non-null.
        /// </summary>
        private RemoteServerSettings _servers;
        /// <summary>
        /// Static, so both config fields are shared by all controller instances, and each
        /// constructor call overwrites them with whatever configuration holds at that moment.
        /// </summary>
        private static BaseConfig _baseConfig;
        private static ProxyConfig _proxyConfig;
        /// <summary>
        /// Lazy accessor: returns the cached settings, or asks the provider and stores the result
        /// when the cache is null.
        /// </summary>
        private RemoteServerSettings Servers => _servers ?? (_servers = _remoteServerSettingsProvider.Get());

        public Microsoft.Extensions.Configuration.IConfiguration Configuration { get; }

        /// <summary>
        /// Stores the injected services. Configuration is the only one read during construction; it
        /// is bound into the two static config fields.
        /// </summary>
        public PublishController(IComponentService componentService, Microsoft.Extensions.Configuration.IConfiguration configuration, IOperationClaimService operationClaimService, IPublishService publishService, IFileTypeService fileTypeService, IFileService fileService, ISettingService settingService, IPageComponentService pageComponentService, IMenuService menuService, IPageService pageService, IUserService userService, ILogService logService, IContainerService containerService, IHttpClientFactory clientFactory, IAuthManager authManager, IHttpContextAccessor httpContextAccessor, Microsoft.Extensions.Logging.ILogger<PublishController> logger, IUserOperationClaimRepository userOperationClaimRepository, IPublishSyncClient publishSyncClient, IVersionService versionService, IRemoteServerSettingsProvider remoteServerSettingsProvider)
        {
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
            _publishSyncClient = publishSyncClient;
            _versionService = versionService;
            Configuration = configuration;
            // Get<T> yields null when the section is absent, so the static field can end up null.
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

        /// <summary>
        /// Creates a publish package for the content described in the body. The caller is resolved
        /// first, so an unknown token is rejected before the body is checked, and a null body then
        /// stops with a message. The service result is passed straight through: a failure is logged
        /// with the user, type, id and container id and its message returned, while a success
        /// copies its data into the response and sets success.
        /// </summary>
        [HttpPost("add")]
        [Authorize(Policy = "Permissions:551")]
        public async Task<GenericResponse<object>> Add([FromBody] AddInput addInput)
        {
            var response = new GenericResponse<object>();

            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                if (addInput == null)
                {
                    response.message = "Gönderilecek içerik bilgisi eksik.";
                    return response;
                }

                // The user id read from the token is passed along with the input as the package's
                // creator.
                var packResult = await _publishService.AddPackageAsync(addInput, currentUser.data);

                if (!packResult.Success)
                {
                    _logger.LogWarning(
                        "Publish/Add: paket oluşturulamadı. UserId: {UserId}, Tip: {Type}, Id: {Id}, ContainerId: {ContainerId}, Hata: {Error}",
                        currentUser.data, addInput.type, addInput.id, addInput.containerId, packResult.Message);
                    response.message = packResult.Message;
                    return response;
                }

                response.success = true;
                response.data = packResult.Data;
            }
            catch (Exception ex)
            {
                // The returned message appends the exception text, and the null-conditional reads
                // keep logging itself from failing when the body is null.
                _logger.LogError(ex, "Publish/Add: beklenmeyen hata. Tip: {Type}, Id: {Id}", addInput?.type, addInput?.id);
                response.message = "Paket oluşturulurken beklenmeyen bir hata oluştu: " + ex.Message;
            }

            return response;
        }
        /// <summary>
        /// Admin (SystemAdmin / Admin) kullanıcıyı PublishApproval kısıtlamalarından muaf tutar.
        /// </summary>
        private bool IsAdminUser => User.HasClaim(ClaimTypes.Role, "SystemAdmin") || User.HasClaim(ClaimTypes.Role, "Admin");

        /// <summary>
        /// Paket onaylama için kullanıcının yayın iznini (USR_UsePublish) denetler.
        /// Geçerliyse null, değilse açıklayıcı mesaj döner. Admin kullanıcılar muaftır.
        /// </summary>
        [NonAction]
        private string CheckPublishApproval(int userId)
        {
            // Admin muafiyeti
            if (IsAdminUser)
            {
                // Callers holding the SystemAdmin or Admin role claim skip both the user lookup
                // and the USR_UsePublish flag.
                return null;
            }

            // A null result, a failed result or empty data are all treated as an unknown user.
            var userResult = _userService.GetById(userId);
            if (userResult == null || !userResult.Success || userResult.Data == null)
            {
                return "Kullanıcı bulunamadı";
            }

            // Non-admins need the USR_UsePublish flag. A null return from this method means
            // approval may go ahead, and any string is the message to send back.
            if (!userResult.Data.USR_UsePublish)
            {
                _logger.LogWarning("Paket onayı reddedildi: kullanıcının yayın izni yok. UserId: {UserId}", userId);
                return "Paket onaylamak için yayın izniniz yok. Yöneticinizden kullanıcı ayarlarınızda yayın iznini açmasını isteyin.";
            }

            return null;
        }

        /// <summary>
        /// Maps a package type to a readable label for error messages. Types not listed fall back
        /// to a label holding the raw number, so a new type still yields usable text.
        /// </summary>
        [NonAction]
        private static string PackTypeLabel(int packType)
        {
            switch (packType)
            {
                case PackTypes.Page: return "Sayfa";
                case PackTypes.Menu: return "Menü";
                case PackTypes.File: return "Dosya";
                case PackTypes.Setting: return "Ayar";
                case PackTypes.Component: return "Bileşen";
                case PackTypes.Container: return "Container";
                case PackTypes.ComponentOrder: return "Sıralama";
                default: return "Tip " + packType;
            }
        }

        /// <summary>
        /// Toplu ApproveAll onay sırası: PARENT → CONTAINER → COMPONENT. Böylece
        /// bağlı olan paket, onlara FK/çözümleme ile bağlı pakete göre önce biter
        /// ve bağlı paket ilk denemede çözümlenebilir olur.
        /// </summary>
        [NonAction]
        private static int GetApprovalTypePriority(int packType)
        {
            // Lower values are approved first, with ties broken by id. Example: Component #5, Page
            // #9, Menu #3 and ComponentOrder #1 sort as Page #9 (0), Component #5 (2), Menu #3 (3)
            // and ComponentOrder #1 (4). Menu, File, Setting and every other unlisted type share
            // 3.
            switch (packType)
            {
                case PackTypes.Page: return 0;      // parent
                case PackTypes.Container: return 1; // sayfa altı
                case PackTypes.Component: return 2; // container/sayfa altı (Pcom)
                case PackTypes.ComponentOrder: return 4;
                default: return 3;
            }
        }

        /// <summary>
        /// Onay hatasına hangi kaydın eksik olduğu ve hangi üst paketin önce
        /// onaylanması gerektiğini ekler. Ham FK mesajı talep sahibi için anlaşılmaz.
        /// </summary>
        [NonAction]
        private string AppendMissingParentHint(Package pack, string error)
        {
            // There is nothing to add without error text or a JSON payload. A null package also
            // returns here, so the catch block's pack.PACK_ID read never meets a null.
            if (string.IsNullOrEmpty(error) || string.IsNullOrEmpty(pack?.PACK_Object))
            {
                return error;
            }

            try
            {
                string hint = null;
                // Each branch deserializes the payload into the model for its type and reacts only
                // to specific markers in the error text. Any other error, or a type not listed,
                // leaves hint null and the error unchanged.
                switch (pack.PACK_Type)
                {
                    case PackTypes.Component:
                        var com = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object);
                        if (com != null)
                        {
                            // The page marker is checked before the container foreign-key name, so
                            // an error containing both gets the page hint.
                            if (error.Contains(Messages.PublishNotConfirmedPage))
                            {
                                hint = $"Bağlı olduğu sayfa {DescribeSourcePage(com.pageId)} hedefte yok. Önce sayfayı yayına gönderip onaylayın, sonra bu paketi tekrar onaylayın.";
                            }
                            else if (error.Contains("FK_PCOM_PAGE_COMPONENT_CONTAINER"))
                            {
                                hint = $"Bağlı olduğu container (#{com.containerId}, sayfa {DescribeSourcePage(com.pageId)}) hedefte yok. Önce container'ı ya da sayfanın tamamını yayına gönderip onaylayın, sonra bu paketi tekrar onaylayın.";
                            }
                        }
                        break;
                    case PackTypes.Container:
                        var con = JsonConvert.DeserializeObject<Dashboard.Backend.BLL.DTO.Request.Publish.PContainer.PContainerModel>(pack.PACK_Object);
                        if (con != null && error.Contains(Messages.PublishNotConfirmedPage))
                        {
                            hint = $"Bağlı olduğu sayfa {DescribeSourcePage(con.PageId)} hedefte yok. Önce sayfayı yayına gönderip onaylayın, sonra bu paketi tekrar onaylayın.";
                        }
                        break;
                    case PackTypes.Page:
                        var pag = JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object);
                        // Only a page with a parentId can be missing its parent, so a root page
                        // keeps the plain error.
                        if (pag != null && pag.parentId.HasValue && error.Contains(Messages.PublishNotConfirmedParent))
                        {
                            hint = $"Üst sayfa {DescribeSourcePage(pag.parentId.Value)} hedefte yok. Önce üst sayfayı yayına gönderip onaylayın, sonra bu paketi tekrar onaylayın.";
                        }
                        break;
                }

                // Example: error E for a component on page 7 becomes E, an arrow, and the hint
                // naming page 7.
                return hint == null ? error : $"{error} → {hint}";
            }
            catch (Exception ex)
            {
                // Bad JSON or a failing page lookup must not hide the original failure, so the
                // unmodified error is returned after logging.
                _logger.LogWarning(ex, "ApproveAll: eksik üst kayıt bilgisi hazırlanamadı. PackageId: {PackageId}", pack.PACK_ID);
                return error;
            }
        }

        /// <summary>
        /// Paket içeriğindeki sayfa id'si yalnızca sayı olarak görünmesin diye
        /// kaynak sunucudaki sayfa başlığı/URL'i ile birlikte açıklar.
        /// </summary>
        [NonAction]
        private string DescribeSourcePage(int pageId)
        {
            // Ids of zero or below skip the lookup. Example: page 7 found with title T and slug s
            // gives "T" (s) #7. A missing page, a failed result or id 0 gives just #7 or #0.
            var pageResult = pageId > 0 ? _pageService.GetById(pageId) : null;
            var page = pageResult?.Success == true ? pageResult.Data : null;
            return page != null ? $"\"{page.PAG_Title}\" ({page.PAG_Slug}) #{pageId}" : $"#{pageId}";
        }

        /// <summary>
        /// Aynı içerik için birden fazla bekleyen paket varsa (örn. bir container'ın
        /// art arda birden çok düzenlemesi) bunları "aynı içerik" olarak eşlemek için
        /// paketin bağlı olduğu kaydın kimliği ve türü döndürülür.
        /// </summary>
        [NonAction]
        private static string GetPackageContentKey(Package p)
        {
            int? id;
            // Only types with a dedicated id column are grouped, and the key is built from the
            // type value and that id. Two Container packages for container 12 share a key. A
            // ComponentOrder package 17, or any package whose id column is null, gets the unique
            // key pack:17 and is never paired with another package.
            switch (p.PACK_Type)
            {
                case PackTypes.Page: id = p.PACK_PageID; break;
                case PackTypes.Menu: id = p.PACK_MenuID; break;
                case PackTypes.File: id = p.PACK_FileID; break;
                case PackTypes.Setting: id = p.PACK_SettingID; break;
                case PackTypes.Component: id = p.PACK_PcomID; break;
                case PackTypes.Container: id = p.PACK_ContainerID; break;
                default: id = null; break;
            }

            return id.HasValue ? $"{p.PACK_Type}:{id.Value}" : $"pack:{p.PACK_ID}";
        }

        /// <summary>
        /// Paketin bağlı olduğu sayfanın onay bekleyen bir sayfa paketi olup olmadığını
        /// ve sayfanın onaylanmış olup olmadığını paket kayıtlarından denetler.
        /// Uygunsa null, değilse açıklayıcı mesaj döner.
        /// </summary>
        [NonAction]
        private async Task<string> CheckPageApprovedForPackageAsync(Package pack)
        {
            // If no page can be resolved, that is reported as an error. Otherwise the status 0
            // list for the page must hold no Page package and the status 1 list must hold at least
            // one. A service failure returns the service's own message.
            int? pageId = ResolvePackagePageId(pack);
            if (!pageId.HasValue)
                return $"Paket #{pack.PACK_ID}: bağlı olduğu sayfa tespit edilemedi.";

            // A one-element array lets the service method for page-id lists serve a single page.
            int[] pageIds = { pageId.Value };
            var pendingPackages = await _publishService.GetPackageListByStatusAndPageIdsAsync(0, pageIds);
            if (!pendingPackages.Success)
                return pendingPackages.Message;

            // Only Page-type packages matter here; pending component or container packages for the
            // same page do not block.
            if (pendingPackages.Data.Any(x => x.PACK_Type == PackTypes.Page))
                return $"Paket #{pack.PACK_ID} ({PackTypeLabel(pack.PACK_Type)}): sayfanın (#{pageId}) onay bekleyen paketi var. Önce sayfa paketini onaylayınız.";

            var pendingNotificationPackages = await _publishService.GetPackageListByStatusAndPageIdsAsync(1, pageIds);
            if (!pendingNotificationPackages.Success)
                return pendingNotificationPackages.Message;

            if (!pendingNotificationPackages.Data.Any(x => x.PACK_Type == PackTypes.Page))
                return $"Paket #{pack.PACK_ID} ({PackTypeLabel(pack.PACK_Type)}): sayfa (#{pageId}) henüz onaylanmamış. Lütfen önce sayfayı onaylayınız.";

            return null;
        }

        [NonAction]
        private int? ResolvePackagePageId(Package pack)
        {
            // Resolution order is the stored page id, then the JSON payload, then the stored page
            // component's page or container, and finally the stored container. The first positive
            // page id wins, and null means none was found.
            if (pack.PACK_PageID.HasValue && pack.PACK_PageID.Value > 0)
                return pack.PACK_PageID;

            if (!string.IsNullOrEmpty(pack.PACK_Object))
            {
                try
                {
                    // Each type keeps its page id under a different member: id for a page, pageId
                    // for a component, PageId for a container. Other types, or a payload that
                    // deserializes to null, give 0.
                    int pageId = pack.PACK_Type == PackTypes.Page
                        ? JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object)?.id ?? 0
                        : pack.PACK_Type == PackTypes.Component
                            ? JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object)?.pageId ?? 0
                            : pack.PACK_Type == PackTypes.Container
                                ? JsonConvert.DeserializeObject<Dashboard.Backend.BLL.DTO.Request.Publish.PContainer.PContainerModel>(pack.PACK_Object)?.PageId ?? 0
                                : 0;
                    if (pageId > 0)
                        return pageId;

                    // A component whose payload has no page id may still sit in a container, so
                    // that container's page is tried.
                    if (pack.PACK_Type == PackTypes.Component)
                    {
                        int containerId = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object)?.containerId ?? 0;
                        var packContainerPageId = GetContainerPageId(containerId);
                        if (packContainerPageId.HasValue)
                            return packContainerPageId;
                    }
                }
                catch (JsonException ex)
                {
                    // Only JsonException is caught. An unreadable payload is logged and resolution
                    // falls through to the service lookups below.
                    _logger.LogWarning(ex, "ResolvePackagePageId: paket içeriği okunamadı. PackageId: {PackageId}", pack.PACK_ID);
                }
            }

            // The lifted comparison is false when the result or its data is null. A missing page
            // component therefore falls through to GetContainerPageId(0), which returns null
            // without a lookup.
            var pcomResult = pack.PACK_PcomID.HasValue ? _pageComponentService.GetById(pack.PACK_PcomID.Value) : null;
            if (pcomResult?.Data?.PCOM_PageID > 0)
                return pcomResult.Data.PCOM_PageID;
            var containerPageId = GetContainerPageId(pcomResult?.Data?.PCOM_ContainerID ?? 0);
            if (containerPageId.HasValue)
                return containerPageId;

            // This is the last resort for container packages whose payload gave no usable page id.
            return pack.PACK_ContainerID.HasValue ? GetContainerPageId(pack.PACK_ContainerID.Value) : null;
        }

        /// <summary>
        /// True for the three types whose page id ResolvePackagePageId can read from the payload.
        /// </summary>
        [NonAction]
        private static bool IsPageBoundPackage(int packType)
            => packType == PackTypes.Page || packType == PackTypes.Component || packType == PackTypes.Container;

        [NonAction]
        private int? GetContainerPageId(int containerId)
        {
            // Non-positive ids skip the service call, which lets callers pass 0 for an absent
            // container.
            if (containerId <= 0)
                return null;

            // A null result, null data and a page id of 0 all collapse to null.
            int pageId = _containerService.GetById(containerId)?.Data?.CON_PageID ?? 0;
            return pageId > 0 ? pageId : null;
        }

        /// <summary>
        /// Approves every package with the given status (default 0) after resolving the caller and
        /// checking CheckPublishApproval. success is true only when no package is left over. data
        /// carries the approved packages, the leftover packages and their last error texts.
        /// </summary>
        [HttpGet("approveallpackages")]
        [Authorize(Policy = "Permissions:552")]
        public async Task<GenericResponse<object>> ApproveAll([FromQuery] int status = 0)
        {
            var response = new GenericResponse<object>();

            try
            {
                var currentUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!currentUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                var approvalCheck = CheckPublishApproval(currentUser.data);
                if (approvalCheck != null)
                {
                    response.message = approvalCheck;
                    return response;
                }

                // A failed list query is returned as is. An empty list skips the loop and ends
                // with success, zero packages and no message.
                var resultList = await _publishService.GetPackageListByStatusAsync(status);
                if (!resultList.Success)
                {
                    response.message = resultList.Message;
                    return response;
                }

                // The loop works on PackModel for id and type, while the raw entities are still
                // used below to build the content keys.
                var packages = resultList.Data.Select(p => new PackModel(p)).ToList();

                // Sorting by priority and then by id puts parents first and, within one content,
                // older packages before newer ones.
                packages = packages.OrderBy(t => GetApprovalTypePriority(t.type)).ThenBy(t => t.id).ToList();

                // Paketler tur tur onaylanır: bir paketin başarısızlığı diğerlerini etkilemez,
                // başarısız kalanlar bir sonraki turda tekrar denenir. Bekleyen paket kalmadığında,
                // ilerleme sağlanamadığında ya da 5 tur dolduğunda döngü durur; kalanlar hata raporuna yansır.
                var successPackages = new List<PackModel>();
                var pending = packages;
                var lastErrors = new Dictionary<int, string>();
                // Aynı içeriğin daha yeni bir paketi yayınlandıysa eski paket atlanır.
                var contentKeys = resultList.Data.ToDictionary(p => p.PACK_ID, GetPackageContentKey);
                // Maps each content key to the highest package id approved so far in this run.
                var publishedNewest = new Dictionary<string, int>();

                for (int pass = 1; pass <= 5 && pending.Count > 0; pass++)
                {
                    var failed = new List<PackModel>();
                    foreach (var item in pending)
                    {
                        var key = contentKeys[item.id];
                        // Example: Container packages #10 and #12 share a key. If #10 fails in
                        // pass 1 and #12 succeeds, pass 2 finds #12 recorded here and skips #10
                        // without calling ApproveAsync. The skip counts as a failure, so #10 ends
                        // among the error packages with the skip message.
                        if (publishedNewest.TryGetValue(key, out var newerPackId) && newerPackId > item.id)
                        {
                            failed.Add(item);
                            lastErrors[item.id] = $"Paket #{item.id} ({PackTypeLabel(item.type)}) atlandı: aynı içeriğin daha yeni paketi (#{newerPackId}) yayınlandı.";
                            continue;
                        }

                        // Packages are approved one at a time and awaited in sequence, so
                        // approvals follow the sorted order. type is always 1 here.
                        var approveResult = await ApproveAsync(new ApproveInput
                        {
                            id = item.id,
                            type = 1
                        });
                        // The error text is picked before success is checked: the result data's
                        // error, then the response message, then a fixed fallback. It is stored
                        // only on failure.
                        var approveError = approveResult.data?.error ?? approveResult.message ?? "sebep bilinmiyor";

                        if (approveResult.success)
                        {
                            successPackages.Add(item);
                            lastErrors.Remove(item.id);
                            // Only the highest id per key is kept, so a later success by an older
                            // package never lowers the recorded newest id.
                            if (!publishedNewest.TryGetValue(key, out var newestPublished) || item.id > newestPublished)
                                publishedNewest[key] = item.id;
                        }
                        else
                        {
                            failed.Add(item);
                            lastErrors[item.id] = approveError;
                        }
                    }

                    // Bu turda hiç ilerleme sağlanamadı; kalanlar için denenecek başka bir şey yok.
                    bool progressed = failed.Count < pending.Count;
                    pending = failed;
                    if (!progressed)
                        break;
                }

                // Whatever is still pending after the loop is reported as failed. Each of these
                // has a lastErrors entry, because every failure path writes one before keeping the
                // package.
                var errorPackages = pending;
                var topErrors = errorPackages
                    .Select(p => lastErrors[p.id])
                    .ToList();

                foreach (var p in errorPackages)
                {
                    _logger.LogWarning(
                        "ApproveAll: paket onaylanamadı. PackageId: {PackageId}, Mesaj: {Message}",
                        p.id, lastErrors[p.id]);
                }

                response.success = !errorPackages.Any();
                if (errorPackages.Any())
                {
                    // Example: 10 packages, 2 approved and 8 left. The message states 2/10 and 8
                    // failed, joins the first 5 errors with a separator and notes the other 3. The
                    // full list stays in topErrors and in the log.
                    response.message =
                        $"{successPackages.Count}/{packages.Count} paket onaylandı, {errorPackages.Count} paket onaylanamadı. " +
                        string.Join(" | ", topErrors.Take(5)) +
                        (topErrors.Count > 5 ? $" | ... ve {topErrors.Count - 5} hata daha (detay logda)" : "");
                }

                response.data = new
                {
                    successPackages,
                    errorPackages,
                    topErrors
                };
            }
            catch (Exception ex)
            {
                // Any unexpected exception, including one thrown inside an approval, is logged and
                // replaced by a generic message with success left false. Packages approved before
                // it are not listed in data.
                _logger.LogError(ex, "Error in Publish/ApproveAll");
                response.message = "Bir hata oluştu";
            }

            return response;
        }
    }
}
