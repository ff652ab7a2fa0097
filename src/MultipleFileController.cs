/*
 * Manages "multiple file" groups: a group is one page-component row, and its items are child rows
 * that point at the global `multiple_file_item` component and hold a file link or URL, a display
 * name and an optional date. Upload, AddUrl and UpdateItem create or edit those children and
 * resolve a target folder from the group's properties or a per-page folder. For uploads they write
 * the physical file and a File row, then rewrite the item date with raw SQL after the service
 * save. Reorder and SetOrder renumber the siblings 1..n, and these item endpoints evict the page's
 * `containerlist_` cache entry. PublishAll pushes the active items and their uploaded files to
 * another server, where ReceivePublishAll merges them by link; GetFolder and SetFolder read and
 * pin the folder.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using System.Globalization;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Text;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// Routes resolve under the controller name, which is why PublishAll posts to
    /// `MultipleFile/receivePublishAll` on the remote host. The class-level Authorize covers every
    /// action, and most actions add the permission policy on top.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    [Authorize]
    public class MultipleFileController : ControllerBase
    {
        /// <summary>
        /// Component-type slug a group must carry. Upload, AddUrl, PublishAll, ReceivePublishAll
        /// and, via the parent row, UpdateItem compare the group's type slug with it and refuse
        /// anything else.
        /// </summary>
        private const string MultipleFileTypeSlug = "multiple_file";
        /// <summary>
        /// Slug of the component that item rows point at. The endpoints look up the row with this
        /// slug and no parent as the component id for new items. GetFileSiblings uses the slug to
        /// pick item rows out of all children of a group.
        /// </summary>
        private const string MultipleFileItemSlug = "multiple_file_item";

        private readonly ILogger<MultipleFileController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IPageComponentService _pageComponentService;
        private readonly IComponentService _componentService;
        private readonly IComponentTypeService _componentTypeService;
        private readonly IFileTypeService _fileTypeService;
        private readonly IFileService _fileService;
        private readonly IPageService _pageService;
        private readonly IAuthManager _authManager;
        /// <summary>
        /// Used only to remove `containerlist_{pageId}` entries after item changes, so the next
        /// read of that key has to rebuild it.
        /// </summary>
        private readonly IMemoryCache _memoryCache;
        private readonly ILogService _logService;
        /// <summary>
        /// Runs the SQL scripts that ReceivePublishAll builds for inserts, deletes and updates.
        /// </summary>
        private readonly IPublishService _publishService;
        /// <summary>
        /// Supplies the named HTTP client that PostToNextServer uses for both the login and the
        /// payload post.
        /// </summary>
        private readonly IHttpClientFactory _clientFactory;
        /// <summary>
        /// Pushes uploaded files to the remote server before PublishAll posts the item list.
        /// </summary>
        private readonly IPublishSyncClient _publishSyncClient;
        /// <summary>
        /// Provides the remote server URL and the login credentials used by PublishAll and
        /// PostToNextServer, and the server list passed to the file download in ReceivePublishAll.
        /// </summary>
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;

        /// <summary>
        /// Only stores the injected services; each action reads from these fields.
        /// </summary>
        public MultipleFileController(IPageComponentService pageComponentService, IComponentService componentService, IComponentTypeService componentTypeService,
            IFileTypeService fileTypeService, IFileService fileService, IPageService pageService,
            IAuthManager authManager, IMemoryCache memoryCache, ILogService logService,
            IConfiguration configuration, ILogger<MultipleFileController> logger,
            IPublishService publishService, IHttpClientFactory clientFactory, IPublishSyncClient publishSyncClient,
            IRemoteServerSettingsProvider remoteServerSettingsProvider)
        {
            _publishSyncClient = publishSyncClient;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
            _pageComponentService = pageComponentService;
            _componentService = componentService;
            _componentTypeService = componentTypeService;
            _fileTypeService = fileTypeService;
            _fileService = fileService;
            _pageService = pageService;
            _authManager = authManager;
            _memoryCache = memoryCache;
            _logService = logService;
            _configuration = configuration;
            _logger = logger;
            _publishService = publishService;
            _clientFactory = clientFactory;
        }

        /// <summary>
        /// Bir gruba yeni dosyalar yükler; her dosyayı <c>multiple_file_item</c> bileşeninin örneği olarak oluşturur (aynı permission).
        /// Aynı istekte gelen tüm dosyalar <c>datafolder</c> veya bileşene atanmış bir klasörde toplanır.
        /// </summary>
        [HttpPost("upload")]
        [Authorize("Permissions:502")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<MultipleFileUploadResponse>> Upload(
            [FromForm] int pcomId,
            [FromForm] List<IFormFile> postedFiles,
            [FromForm] string? displayNamesJson = null,
            [FromForm] string? datesJson = null,
            [FromForm] bool saveName = false,
            [FromForm] bool numberName = false)
        {
            // Failures are reported through `success` and `message` in this body rather than
            // through HTTP status codes, except when the `showerror` switch rethrows.
            var response = new GenericResponse<MultipleFileUploadResponse>();
            // The token check runs before any lookup. Its user id, as a string, and the client IP
            // are written into each log row below.
            var userTokenInfo = await _authManager.GetUserIdFromTokenAsync(Request);

            if (userTokenInfo == null || !userTokenInfo.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            var ip = GenericHelper.GetIPAddress(Request);
            var userid = userTokenInfo.data.ToString();

            try
            {
                // The id must name the group row itself, not one of its items.
                var pcom = _pageComponentService.GetById(pcomId).Data;
                if (pcom == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }

                var component = _componentService.GetById(pcom.PCOM_ComponentID).Data;
                // A null component yields a null type, so a dangling component id fails the slug
                // test below with the same message as a wrong type.
                var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
                if (componentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                // The file list is checked only after the group is validated, so a wrong group id
                // reports the group error even when no files were sent.
                if (postedFiles == null || postedFiles.Count == 0)
                {
                    response.success = false;
                    response.message = "Dosya seçilmedi";
                    return response;
                }

                // Only the root `multiple_file_item` component (no parent) is accepted as the
                // component of new items. If it does not exist, nothing is uploaded.
                int? itemComponentId = _componentService.GetByPredicate(x => x.COM_Slug == MultipleFileItemSlug && x.COM_ParentID == null).Data?.COM_ID;
                if (itemComponentId == null)
                {
                    response.success = false;
                    response.message = "'multiple_file_item' global bileşeni bulunamadı";
                    return response;
                }

                // Ad / Tarih dizileri dosya sırasına göre
                List<string?>? displayNames = null;
                // Malformed JSON is swallowed and treated as if no names were sent, so every file
                // falls back to its own file name instead of failing the request.
                if (!string.IsNullOrWhiteSpace(displayNamesJson))
                {
                    try { displayNames = JsonConvert.DeserializeObject<List<string?>>(displayNamesJson); } catch { displayNames = null; }
                }
                List<string?>? dates = null;
                // As with names, bad JSON means no dates, and every item is saved without a date.
                if (!string.IsNullOrWhiteSpace(datesJson))
                {
                    try { dates = JsonConvert.DeserializeObject<List<string?>>(datesJson); } catch { dates = null; }
                }

                // New items go after the current last one. For sibling orders 1, 2 and 5 the first
                // new file gets 6; with no siblings, DefaultIfEmpty(0) gives 1. Null orders count
                // as 0 here.
                int nextOrder = GetFileSiblings(pcomId).Select(x => x.PCOM_Order ?? 0).DefaultIfEmpty(0).Max() + 1;

                // The folder is resolved once, so all files of this request land in the same
                // folder, either the group's pinned folder or the per-page folder.
                var dataFolder = ResolveDataFolder(pcom);

                var result = new MultipleFileUploadResponse();
                // Each file is handled on its own: a failure adds a failed entry to the result and
                // the loop moves on, so one bad file does not stop the rest.
                for (int index = 0; index < postedFiles.Count; index++)
                {
                    var postedFile = postedFiles[index];
                    // Names pair with files by index; a shorter array leaves the trailing files
                    // unnamed. With three files and names ["A"], files two and three use their
                    // uploaded file names.
                    var displayName = displayNames != null && index < displayNames.Count ? displayNames[index] : null;
                    var item = new MultipleFileUploadItemResult { fileName = postedFile.FileName };

                    try
                    {
                        // Writes the file to every configured upload path and adds a File row. On
                        // success `data` holds the `uploads/...` link that becomes the item value.
                        var upload = await UploadToDataFolder(postedFile, saveName, numberName, dataFolder);
                        // The pattern match both type-checks `data` as a string and binds it to
                        // returnUrl for the record below.
                        if (!upload.success || upload.data is not string returnUrl || string.IsNullOrEmpty(returnUrl))
                        {
                            item.success = false;
                            item.message = upload.message ?? "Dosya yüklenemedi";
                            result.items.Add(item);
                            continue;
                        }

                        // Dates pair with files by index like names. A value not in exact
                        // `yyyy-MM-dd` form becomes null, so the item is stored without a date.
                        var itemDate = ParseItemDate(dates != null && index < dates.Count ? dates[index] : null);
                        // PCOM_Name falls back to the file name while PCOM_ValueTag keeps only the
                        // typed name, so a null tag marks items named by file. nextOrder is
                        // consumed only by files that reach this point; with files 1 and 3
                        // succeeding after a failed file 2, they get consecutive orders.
                        var newItem = new PageComponent
                        {
                            PCOM_PageID = pcom.PCOM_PageID,
                            PCOM_ContainerID = pcom.PCOM_ContainerID,
                            PCOM_ComponentID = itemComponentId.Value,
                            PCOM_ParentID = pcomId,
                            PCOM_Name = string.IsNullOrWhiteSpace(displayName) ? postedFile.FileName : displayName,
                            PCOM_Value = returnUrl,
                            PCOM_ValueTag = displayName,
                            PCOM_ValueDate = itemDate,
                            PCOM_Order = nextOrder++,
                            PCOM_Status = 1,
                            PCOM_CreateDate = DateTime.Now
                        };

                        // Later steps read newItem.PCOM_ID. The > 0 guard below skips the date
                        // rewrite when the id was not filled in.
                        var addResult = _pageComponentService.Add(newItem);
                        if (!addResult.Success)
                        {
                            item.success = false;
                            item.message = "Dosya kaydı oluşturulamadı";
                            result.items.Add(item);
                            continue;
                        }

                        // Entity Framework DateTime'ı UTC olarak kaydediyor;
                        // kullanıcı girişi yerel tarihi temsil ettiğinden direkt SQL ile kaydediyoruz.
                        if (itemDate.HasValue && newItem.PCOM_ID > 0)
                        {
                            // A separate context is opened and disposed for this one statement.
                            // ExecuteSqlInterpolated sends the interpolated values as SQL
                            // parameters, not as literal text.
                            using var dbContext = new DashboardContext();
                            dbContext.Database.ExecuteSqlInterpolated(
                                $"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = {itemDate.Value} WHERE [PCOM_ID] = {newItem.PCOM_ID}");
                        }

                        // The before-value is null because this is a creation; the page id lets
                        // the log be tied to the page.
                        _logService.AddLog(userid, "PCOM_PAGE_COMPONENT", "MULTIPLE_FILE_UPLOAD", newItem.PCOM_ID, true, Enums.LogType.HtmlApp, ip, null, newItem, pcom.PCOM_PageID);

                        item.success = true;
                        item.id = newItem.PCOM_ID;
                        item.value = newItem.PCOM_Value;
                        item.valueAltTag = newItem.PCOM_ValueTag;
                        result.items.Add(item);
                    }
                    catch (Exception ex)
                    {
                        item.success = false;
                        item.message = "Bir hata oluştu";
                        result.items.Add(item);
                        _logger.LogError(ex, "Error uploading file {FileName} in MultipleFile/Upload", postedFile.FileName);
                    }
                }

                // Evicted once after the loop, even if every file failed.
                _memoryCache.Remove($"containerlist_{pcom.PCOM_PageID}");
                response.data = result;
                // The call counts as a success if at least one file went through. With 3 files and
                // 2 stored the message is "2/3 dosya yüklendi" and success is true; with 0 of 3 it
                // is "0/3" and success is false.
                response.success = result.items.Any(x => x.success);
                response.message = result.items.Count(x => !x.success) == 0
                    ? "Tüm dosyalar yüklendi"
                    : $"{result.items.Count(x => x.success)}/{result.items.Count} dosya yüklendi";
            }
            catch (Exception ex)
            {
                // When the `showerror` setting is exactly "true", the exception reaches the
                // ASP.NET pipeline. Otherwise only a generic message is returned and the error is
                // logged.
                if (_configuration.GetSection("showerror").Get<string>() == "true") throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/Upload");
            }

            return response;
        }

        /// <summary>Bir gruba URL ile yeni dosya kaydı oluşturur; kayıt <c>multiple_file_item</c> bileşeni olarak oluşturulur.</summary>
        [HttpPost("addurl")]
        [Authorize("Permissions:502")]
        public async Task<GenericResponse<MultipleFileUploadItemResult>> AddUrl([FromBody] AddUrlRequest req)
        {
            // Same flow as Upload, but for a single item whose value is an external or existing
            // link, with no file written.
            var response = new GenericResponse<MultipleFileUploadItemResult>();
            var userTokenInfo = await _authManager.GetUserIdFromTokenAsync(Request);

            if (userTokenInfo == null || !userTokenInfo.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            var ip = GenericHelper.GetIPAddress(Request);
            var userid = userTokenInfo.data.ToString();

            try
            {
                // A null body or blank URL is rejected before any database lookup.
                if (req == null || string.IsNullOrWhiteSpace(req.url))
                {
                    response.success = false;
                    response.message = "URL boş olamaz";
                    return response;
                }

                var pcom = _pageComponentService.GetById(req.pcomId).Data;
                if (pcom == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }

                var component = _componentService.GetById(pcom.PCOM_ComponentID).Data;
                var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
                if (componentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                // As in Upload, items may only be created against the root `multiple_file_item`
                // component.
                int? itemComponentId = _componentService.GetByPredicate(x => x.COM_Slug == MultipleFileItemSlug && x.COM_ParentID == null).Data?.COM_ID;
                if (itemComponentId == null)
                {
                    response.success = false;
                    response.message = "'multiple_file_item' global bileşeni bulunamadı";
                    return response;
                }

                // The trimmed URL is stored as the value and is also the key ReceivePublishAll
                // matches items by.
                var url = req.url.Trim();
                // Appends after the current last sibling, using the same max+1 rule as Upload.
                int nextOrder = GetFileSiblings(req.pcomId).Select(x => x.PCOM_Order ?? 0).DefaultIfEmpty(0).Max() + 1;
                var itemDate = ParseItemDate(req.date);
                // Without a typed name, the text after the last '/' becomes the name. For
                // ".../docs/guide.pdf" that is "guide.pdf"; a URL ending in '/' yields an empty
                // name.
                var displayName = string.IsNullOrWhiteSpace(req.displayName)
                    ? url.Split('/').LastOrDefault()
                    : req.displayName;

                // PCOM_ValueTag receives req.displayName unchanged, so it is null when no name was
                // typed, even though PCOM_Name then holds the URL segment.
                var newItem = new PageComponent
                {
                    PCOM_PageID = pcom.PCOM_PageID,
                    PCOM_ContainerID = pcom.PCOM_ContainerID,
                    PCOM_ComponentID = itemComponentId.Value,
                    PCOM_ParentID = req.pcomId,
                    PCOM_Name = displayName,
                    PCOM_Value = url,
                    PCOM_ValueTag = req.displayName,
                    PCOM_ValueDate = itemDate,
                    PCOM_Order = nextOrder,
                    PCOM_Status = 1,
                    PCOM_CreateDate = DateTime.Now
                };

                var addResult = _pageComponentService.Add(newItem);
                if (!addResult.Success)
                {
                    response.success = false;
                    response.message = "Kayıt oluşturulamadı";
                    return response;
                }

                // Entity Framework DateTime'ı UTC olarak kaydediyor;
                // kullanıcı girişi yerel tarihi temsil ettiğinden direkt SQL ile kaydediyoruz.
                if (itemDate.HasValue && newItem.PCOM_ID > 0)
                {
                    // Rewrites the date through its own short-lived context. This runs only when a
                    // date was parsed and the new id is known.
                    using var dbContext = new DashboardContext();
                    dbContext.Database.ExecuteSqlInterpolated(
                        $"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = {itemDate.Value} WHERE [PCOM_ID] = {newItem.PCOM_ID}");
                }

                _logService.AddLog(userid, "PCOM_PAGE_COMPONENT", "MULTIPLE_FILE_ADD_URL", newItem.PCOM_ID, true, Enums.LogType.HtmlApp, ip, null, newItem, pcom.PCOM_PageID);
                // Evicts the page's container list so the added item shows up on the next read.
                _memoryCache.Remove($"containerlist_{pcom.PCOM_PageID}");

                response.success = true;
                // fileName reports the stored PCOM_Name, which may be the URL segment rather than
                // a typed name.
                response.data = new MultipleFileUploadItemResult
                {
                    success = true,
                    id = newItem.PCOM_ID,
                    fileName = newItem.PCOM_Name,
                    value = newItem.PCOM_Value,
                    valueAltTag = newItem.PCOM_ValueTag
                };
                response.message = "URL eklendi";
            }
            catch (Exception ex)
            {
                // Same `showerror` switch as in Upload.
                if (_configuration.GetSection("showerror").Get<string>() == "true") throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/AddUrl");
            }

            return response;
        }

        /// <summary>Bir grup öğesini düzenler (ad, tarih, url, veya dosya değiştirme).</summary>
        [HttpPost("updateitem")]
        [Authorize("Permissions:502")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<MultipleFileUploadItemResult>> UpdateItem(
            [FromForm] int itemId,
            [FromForm] IFormFile? postedFile = null,
            [FromForm] string? url = null,
            [FromForm] string? displayName = null,
            [FromForm] string? date = null,
            [FromForm] bool saveName = false,
            [FromForm] bool numberName = false)
        {
            // Edits one item in place. A new file replaces the value, otherwise a URL does;
            // display name and date are always rewritten from this request.
            var response = new GenericResponse<MultipleFileUploadItemResult>();
            var userTokenInfo = await _authManager.GetUserIdFromTokenAsync(Request);

            if (userTokenInfo == null || !userTokenInfo.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            var ip = GenericHelper.GetIPAddress(Request);
            var userid = userTokenInfo.data.ToString();

            try
            {
                // Only child rows qualify; a row without a parent, such as a group itself, is
                // reported as not found.
                var pcom = _pageComponentService.GetById(itemId).Data;
                if (pcom == null || pcom.PCOM_ParentID == null)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                // The parent is loaded because the type check, folder choice, log page id and
                // cache key all come from the group, not the item.
                var parentPcom = _pageComponentService.GetById(pcom.PCOM_ParentID.Value).Data;
                if (parentPcom == null)
                {
                    response.success = false;
                    response.message = "Üst bileşen bulunamadı";
                    return response;
                }

                var parentComponent = _componentService.GetById(parentPcom.PCOM_ComponentID).Data;
                var parentComponentType = parentComponent != null ? _componentTypeService.GetComponentType(parentComponent.COM_TypeID) : null;
                // The parent must be a multiple-file group, so items of other component kinds
                // cannot be edited through here.
                if (parentComponentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                // Snapshot of the editable fields, taken before pcom is mutated, so the log can
                // record old and new values side by side.
                var before = new PageComponent
                {
                    PCOM_ID = pcom.PCOM_ID,
                    PCOM_Value = pcom.PCOM_Value,
                    PCOM_ValueTag = pcom.PCOM_ValueTag,
                    PCOM_ValueDate = pcom.PCOM_ValueDate,
                    PCOM_Name = pcom.PCOM_Name
                };

                // Dosya değiştirildiyse yeni dosyayı yükle
                if (postedFile != null && postedFile.Length > 0)
                {
                    // The replacement file goes into the group's folder, the same folder Upload
                    // would choose.
                    var dataFolder = ResolveDataFolder(parentPcom);

                    // On upload failure the method returns before any field is changed or saved.
                    var upload = await UploadToDataFolder(postedFile, saveName, numberName, dataFolder);
                    if (!upload.success || upload.data is not string returnUrl || string.IsNullOrEmpty(returnUrl))
                    {
                        response.success = false;
                        response.message = upload.message ?? "Dosya yüklenemedi";
                        return response;
                    }

                    // Only the record's link changes; nothing here deletes the earlier file or its
                    // File row.
                    pcom.PCOM_Value = returnUrl;
                    // The file name stands in as the display name unless one is typed; the
                    // displayName block below then applies the same rule again.
                    pcom.PCOM_Name = string.IsNullOrWhiteSpace(displayName) ? postedFile.FileName : displayName;
                }
                else if (!string.IsNullOrWhiteSpace(url))
                {
                    // URL ile güncelleme
                    pcom.PCOM_Value = url.Trim();
                    if (string.IsNullOrWhiteSpace(displayName))
                    {
                        // Same last-segment naming as AddUrl, applied only when no display name is
                        // typed.
                        pcom.PCOM_Name = pcom.PCOM_Value.Split('/').LastOrDefault();
                    }
                }

                // Görünen ad güncellemesi
                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    // A typed name wins over any file or URL derived name.
                    pcom.PCOM_ValueTag = displayName;
                    pcom.PCOM_Name = displayName;
                }
                else
                {
                    // Omitting the name clears the tag. PCOM_Name keeps its previous text unless a
                    // new file or URL set it above, so an update without a name can leave a typed
                    // name in PCOM_Name but not in PCOM_ValueTag.
                    pcom.PCOM_ValueTag = null;
                }

                // Tarih güncellemesi
                var itemDate = ParseItemDate(date);
                // The date is always overwritten: an empty or malformed date clears any existing
                // date instead of keeping it.
                pcom.PCOM_ValueDate = itemDate;

                // The date was already set on pcom and is rewritten right after by raw SQL.
                var updateResult = _pageComponentService.Update(pcom);
                if (!updateResult.Success)
                {
                    response.success = false;
                    response.message = "Kayıt güncellenemedi";
                    return response;
                }

                // Entity Framework DateTime'ı UTC olarak kaydediyor;
                // kullanıcı girişi yerel tarihi temsil ettiğinden direkt SQL ile kaydediyoruz.
                using (var dbContext = new DashboardContext())
                {
                    // Both branches run, so a cleared date is written as NULL explicitly and does
                    // not depend on what the update above stored.
                    if (itemDate.HasValue)
                        dbContext.Database.ExecuteSqlInterpolated(
                            $"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = {itemDate.Value} WHERE [PCOM_ID] = {pcom.PCOM_ID}");
                    else
                        dbContext.Database.ExecuteSqlInterpolated(
                            $"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = NULL WHERE [PCOM_ID] = {pcom.PCOM_ID}");
                }

                // `before` carries only the five copied fields, so the log diff covers exactly
                // those.
                _logService.AddLog(userid, "PCOM_PAGE_COMPONENT", "MULTIPLE_FILE_UPDATE", pcom.PCOM_ID, true, Enums.LogType.HtmlApp, ip, before, pcom, parentPcom.PCOM_PageID);
                // Keyed by the parent's page id, matching the key the other endpoints evict.
                _memoryCache.Remove($"containerlist_{parentPcom.PCOM_PageID}");

                response.success = true;
                response.data = new MultipleFileUploadItemResult
                {
                    success = true,
                    id = pcom.PCOM_ID,
                    fileName = pcom.PCOM_Name,
                    value = pcom.PCOM_Value,
                    valueAltTag = pcom.PCOM_ValueTag
                };
                response.message = "Kayıt güncellendi";
            }
            catch (Exception ex)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true") throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/UpdateItem itemId={ItemId}", itemId);
            }

            return response;
        }

        /// <summary>Grup öğesini bir sıra yukarı veya aşağı taşır.</summary>
        [Authorize("Permissions:502")]
        [HttpPost("reorder")]
        public async Task<GenericResponse<object>> Reorder([FromBody] ReorderRequest req)
        {
            // Swaps an item with its neighbour in the sorted sibling list, then renumbers the
            // whole list.
            var response = new GenericResponse<object>();
            var userTokenInfo = await _authManager.GetUserIdFromTokenAsync(Request);

            if (userTokenInfo == null || !userTokenInfo.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            try
            {
                // Direction must be exactly "up" or "down"; the comparison is case-sensitive.
                if (req == null || (req.direction != "up" && req.direction != "down"))
                {
                    response.success = false;
                    response.message = "Geçersiz yön";
                    return response;
                }

                var pcom = _pageComponentService.GetById(req.itemId).Data;
                if (pcom == null || pcom.PCOM_ParentID == null)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                // Siblings are sorted by order with nulls last and then by id, so positions are
                // defined even when stored orders repeat or are missing.
                var siblings = GetFileSiblings(pcom.PCOM_ParentID.Value);
                // An item that is a child of the group but not a file item is not in this list and
                // is reported as not found.
                var idx = siblings.FindIndex(x => x.PCOM_ID == req.itemId);
                if (idx < 0)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                // Moving the first item up gives -1 and moving the last one down gives Count. Both
                // return success with "Sıra değişmedi" and write nothing.
                var targetIdx = req.direction == "up" ? idx - 1 : idx + 1;
                if (targetIdx < 0 || targetIdx >= siblings.Count)
                {
                    response.success = true;
                    response.message = "Sıra değişmedi";
                    return response;
                }

                (siblings[idx], siblings[targetIdx]) = (siblings[targetIdx], siblings[idx]);
                // The whole list is renumbered 1..n, so gaps and duplicate orders are normalized
                // too. For stored orders [1,3,3] and a swap of the first two, the rows end up with
                // 1, 2 and 3.
                PersistSiblingOrder(siblings);

                // Uses the item's own page id for the cache key.
                _memoryCache.Remove($"containerlist_{pcom.PCOM_PageID}");
                response.success = true;
                response.message = "Sıra güncellendi";
            }
            catch (Exception ex)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true") throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/Reorder itemId={ItemId}", req?.itemId);
            }

            return response;
        }

        /// <summary>Grup öğesini doğrudan belirtilen sıraya (1-tabanlı) taşır (numeric input / drag-drop için).</summary>
        [Authorize("Permissions:502")]
        [HttpPost("setorder")]
        public async Task<GenericResponse<object>> SetOrder([FromBody] SetOrderRequest req)
        {
            // Moves an item to a 1-based position and shifts the items in between by one.
            var response = new GenericResponse<object>();
            var userTokenInfo = await _authManager.GetUserIdFromTokenAsync(Request);

            if (userTokenInfo == null || !userTokenInfo.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            try
            {
                if (req == null)
                {
                    response.success = false;
                    response.message = "Geçersiz istek";
                    return response;
                }

                // Same child-row rule as Reorder: rows without a parent are not found.
                var pcom = _pageComponentService.GetById(req.itemId).Data;
                if (pcom == null || pcom.PCOM_ParentID == null)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                var siblings = GetFileSiblings(pcom.PCOM_ParentID.Value);
                var idx = siblings.FindIndex(x => x.PCOM_ID == req.itemId);
                if (idx < 0)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                // Positions are clamped rather than rejected. With 5 siblings, order 0 goes to the
                // first slot and order 9 to the last. The list holds at least the item itself
                // here, so the upper bound never drops below 0.
                var targetIdx = Math.Clamp(req.order - 1, 0, siblings.Count - 1);
                if (targetIdx == idx)
                {
                    response.success = true;
                    response.message = "Sıra değişmedi";
                    return response;
                }

                // Remove-then-insert shifts the others. Moving D to order 2 in [A,B,C,D] gives
                // [A,D,B,C], then persisted as 1..4.
                var item = siblings[idx];
                siblings.RemoveAt(idx);
                siblings.Insert(targetIdx, item);
                PersistSiblingOrder(siblings);

                _memoryCache.Remove($"containerlist_{pcom.PCOM_PageID}");
                response.success = true;
                response.message = "Sıra güncellendi";
            }
            catch (Exception ex)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true") throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/SetOrder itemId={ItemId}", req?.itemId);
            }

            return response;
        }

        /// <summary>
        /// Returns the file-item children of a parent in display order. The component filter
        /// matches on slug only, so children of any component with that slug count, not just the
        /// root one.
        /// </summary>
        [NonAction]
        private List<PageComponent> GetFileSiblings(int parentId)
        {
            // All children are loaded first, whatever their component; a null Data becomes an
            // empty list.
            var children = _pageComponentService.GetList(x => x.PCOM_ParentID == parentId).Data ?? new List<PageComponent>();
            var childComponentIds = children.Select(x => x.PCOM_ComponentID).Distinct().ToList();
            // A second query keeps the ids among those children's components whose slug is
            // `multiple_file_item`; the set makes the filter below a lookup.
            var fileItemComponentIds = (_componentService
                .GetList(x => childComponentIds.Contains(x.COM_ID) && x.COM_Slug == MultipleFileItemSlug)
                .Data ?? new List<Component>())
                .Select(x => x.COM_ID).ToHashSet();

            // Null orders sort last (int.MaxValue) and ties break by id. Rows ordered (2,null,1)
            // with ids (10,11,12) come out as 12, 10, 11.
            return children
                .Where(x => fileItemComponentIds.Contains(x.PCOM_ComponentID))
                .OrderBy(x => x.PCOM_Order ?? int.MaxValue)
                .ThenBy(x => x.PCOM_ID)
                .ToList();
        }

        /// <summary>
        /// Writes position+1 as the order of each row in the given list, skipping rows that already
        /// hold it. Each UPDATE runs as its own statement through a fresh context, and the
        /// in-memory rows are not changed.
        /// </summary>
        [NonAction]
        private void PersistSiblingOrder(List<PageComponent> ordered)
        {
            using var dbContext = new DashboardContext();
            for (int i = 0; i < ordered.Count; i++)
            {
                // For stored orders [1,3,null] this sends updates only for the second row (to 2)
                // and the third row (to 3).
                var newOrder = i + 1;
                if (ordered[i].PCOM_Order != newOrder)
                    dbContext.Database.ExecuteSqlInterpolated(
                        $"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_Order] = {newOrder} WHERE [PCOM_ID] = {ordered[i].PCOM_ID}");
            }
        }

        /// <summary>
        /// Only the exact `yyyy-MM-dd` form with the invariant culture parses. Single-digit months
        /// or days, a time part, or another separator all give null, as do null and blank input.
        /// Parsed values have an unspecified Kind.
        /// </summary>
        [NonAction]
        private static DateTime? ParseItemDate(string? dateStr)
        {
            if (!string.IsNullOrWhiteSpace(dateStr)
                && DateTime.TryParseExact(dateStr, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var parsed))
                return parsed;
            return null;
        }

        /// <summary>
        /// Stores a posted file in a given folder on every configured upload path, adds its File
        /// row, and returns the `uploads/...` link in `data`.
        /// </summary>
        [NonAction]
        private async Task<GenericResponse<object>> UploadToDataFolder(IFormFile postedFile, bool saveName, bool numberName, FileType dataFolder)
        {
            var res = new GenericResponse<object>();
            if (postedFile == null)
            {
                res.success = false;
                res.message = "Dosya seçilmedi";
                return res;
            }

            // The stored name depends on the flags: the original name, a reserved number, or a
            // GUID, each keeping the extension.
            string targetSlug = ResolvePageFileName(postedFile, saveName, numberName);

            // Duplicates are checked only when the original name is kept, by comparing it with the
            // stored names of files already in this folder. Generated names are not checked.
            if (saveName)
            {
                var existingFiles = _fileService.GetListByTypeId(dataFolder.FLT_ID).Data;
                if (existingFiles != null && existingFiles.Any(f => f.FL_Slug == targetSlug))
                {
                    res.success = false;
                    res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                    return res;
                }
            }

            // Path of folder slugs for the folder, reused for both the physical directory and the
            // link.
            var slugPath = FolderPathHelper.BuildSlugPath(_fileTypeService, dataFolder);
            // The setting may hold several base paths separated by commas. A missing setting makes
            // the Split below throw, which the calling endpoint catches.
            var uploadPathSetting = _configuration["BaseConfig:UploadPath"]!;
            string returnUrl = "";
            foreach (var basePath in uploadPathSetting.Split(','))
            {
                // The combined path is created on demand, so a folder new to a given base path
                // still receives the file.
                var physical = SafePathHelper.Combine(basePath, slugPath);
                if (!Directory.Exists(physical)) Directory.CreateDirectory(physical);
                var uploadResult = await _fileService.UploadFile(postedFile, physical, targetSlug);
                // Each successful copy overwrites returnUrl, so the result comes from the last
                // base path that succeeded. The file counts as uploaded if any path took it.
                if (uploadResult.Success) returnUrl = uploadResult.Data!;
            }

            if (string.IsNullOrEmpty(returnUrl))
            {
                res.success = false;
                res.message = "Dosya yüklenemedi";
                return res;
            }

            // FL_Slug holds the name the upload returned and FL_Name the requested one; the link
            // follows `uploads/{slugPath}/{stored name}`.
            var fileEntity = new Dashboard.Backend.DAL.Entity.File
            {
                FL_Date = DateTime.Now,
                FL_Link = "uploads/" + slugPath + "/" + returnUrl,
                FL_Name = targetSlug,
                FL_Slug = returnUrl,
                FL_Status = 1,
                FL_TypeID = dataFolder.FLT_ID
            };
            if (!_fileService.Add(fileEntity).Success)
            {
                res.success = false;
                res.message = "Dosya veritabanına eklenemedi";
                return res;
            }

            res.success = true;
            // The link, not the File id, is returned; callers store it as the item value.
            res.data = fileEntity.FL_Link;
            return res;
        }

        /// <summary>
        /// Page-folder counterpart of UploadToDataFolder: files go to folder 1 and a child folder
        /// keyed by the page id, both created when absent.
        /// </summary>
        [NonAction]
        private async Task<GenericResponse<object>> UploadPageFile(IFormFile postedFile, bool saveName, bool numberName, int pageId)
        {
            var res = new GenericResponse<object>();
            if (postedFile == null)
            {
                res.success = false;
                res.message = "Dosya seçilmedi";
                return res;
            }

            string returnUrl = "";
            var uploadPathSetting = _configuration["BaseConfig:UploadPath"]!;
            // Folder id 1 acts as the root for page folders and is created with that explicit id
            // if it does not exist.
            var mainfolder = _fileTypeService.GetById(1);
            if (mainfolder == null || mainfolder.Data == null)
            {
                FileType newFolder = new FileType { FLT_ID = 1, FLT_Name = "Sayfa Dosyaları" };
                _fileTypeService.Add(newFolder);
                mainfolder = _fileTypeService.GetById(1);
            }

            // The page folder is found by root id plus page id. If it is absent it is created from
            // the page title, and an unknown page ends the call.
            var pagefolder = _fileTypeService.GetByDataId(mainfolder!.Data!.FLT_ID, pageId);
            if (pagefolder == null || pagefolder.Data == null)
            {
                var page = _pageService.GetPageById(pageId);
                if (page != null)
                {
                    FileType newFolder = new FileType
                    {
                        FLT_Name = page.PAG_Title,
                        FLT_DataID = pageId,
                        FLT_ParentID = mainfolder.Data.FLT_ID
                    };
                    _fileTypeService.Add(newFolder);
                    pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, pageId);
                }
                else
                {
                    res.success = false;
                    res.message = "Sayfa bulunamadı";
                    return res;
                }
            }

            string targetSlug = ResolvePageFileName(postedFile, saveName, numberName);

            if (saveName)
            {
                var existingFiles = _fileService.GetListByTypeId(pagefolder.Data.FLT_ID).Data;
                if (existingFiles != null && existingFiles.Any(f => f.FL_Slug == targetSlug))
                {
                    res.success = false;
                    res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                    return res;
                }
            }

            var paths = uploadPathSetting.Split(',');

            foreach (var item in paths)
            {
                string pagePath;
                // Base paths starting with `\\` are joined with backslashes and others with
                // forward slashes. The folder ids form two path levels, and no directory is
                // created here.
                if (!item.StartsWith(@"\\"))
                    pagePath = Path.Combine(item, mainfolder!.Data!.FLT_ID + @"/" + pagefolder!.Data!.FLT_ID + "/");
                else
                    pagePath = Path.Combine(item, mainfolder!.Data!.FLT_ID + @"\" + pagefolder!.Data!.FLT_ID + "\\");

                var uploadResult = await _fileService.UploadFile(postedFile, pagePath, targetSlug);
                if (uploadResult.Success) returnUrl = uploadResult.Data!;
            }

            if (string.IsNullOrEmpty(returnUrl))
            {
                res.success = false;
                res.message = "Dosya yüklenemedi";
                return res;
            }

            // The link mirrors the two folder-id levels used for the physical path.
            Dashboard.Backend.DAL.Entity.File fileEntity = new Dashboard.Backend.DAL.Entity.File
            {
                FL_Date = DateTime.Now,
                FL_Link = "uploads/" + mainfolder!.Data!.FLT_ID + "/" + pagefolder!.Data!.FLT_ID + "/" + returnUrl,
                FL_Name = targetSlug,
                FL_Slug = returnUrl,
                FL_Status = 1,
                FL_TypeID = pagefolder.Data.FLT_ID
            };
            if (!_fileService.Add(fileEntity).Success)
            {
                res.success = false;
                res.message = "Dosya veritabanına eklenemedi";
                return res;
            }

            res.success = true;
            res.data = fileEntity.FL_Link;
            // Evicts the page's container list, as the endpoints do after their own changes.
            _memoryCache.Remove($"containerlist_{pageId}");
            return res;
        }

        /// <summary>
        /// Chooses the stored file name. saveName wins over numberName; otherwise a 32-hex-digit
        /// GUID ("N" format) is used. "report.pdf" with no flags becomes "&lt;guid&gt;.pdf".
        /// </summary>
        [NonAction]
        private string ResolvePageFileName(IFormFile postedFile, bool saveName, bool numberName)
        {
            // A null file or a name without an extension yields an empty extension rather than
            // null.
            var ext = Path.GetExtension(postedFile?.FileName) ?? string.Empty;
            // Path.GetFileName strips any directory part a client put into the file name.
            if (saveName) return Path.GetFileName(postedFile!.FileName);
            if (numberName)
            {
                // Numbered names come from the file service, and the extension is appended here.
                var reserved = _fileService.ReserveNextNumberName();
                return reserved + ext;
            }
            return Guid.NewGuid().ToString("N") + ext;
        }

        /// <summary>
        /// Picks the upload folder for a group. A pinned folderId in the group's properties is used
        /// while that folder still exists; otherwise it falls back to a folder keyed by the page.
        /// </summary>
        [NonAction]
        private FileType ResolveDataFolder(PageComponent parentPcom)
        {
            var props = new PcomPropertiesModel(parentPcom.PCOM_Properties);
            if (props.folderId.HasValue)
            {
                var folder = _fileTypeService.GetById(props.folderId.Value).Data;
                // A pinned id whose folder was deleted falls through to the page folder instead of
                // failing.
                if (folder != null) return folder;
            }

            var mainFolder = EnsureMainFolder();
            // The fallback folder is keyed by the page id, so groups on the same page without a
            // pinned folder share one folder. It is labelled with the page title, or "Sayfa #id"
            // if the page is not found.
            var label = _pageService.GetPageById(parentPcom.PCOM_PageID)?.PAG_Title ?? $"Sayfa #{parentPcom.PCOM_PageID}";
            return EnsureDataFolder(mainFolder.FLT_ID, parentPcom.PCOM_PageID, label);
        }

        #region Folder Chooser

        /// <summary>Bileşenin hedef klasöründeki dosyalara aktarılacak toplu JSON.</summary>
        [HttpGet("publishall")]
        [Authorize("Permissions:502")]
        public async Task<GenericResponse<PublishAllResult>> PublishAll(int pcomId)
        {
            // Sends the group's active items to the remote server: files first, then the item
            // list. It returns the remote merge result as its own.
            var response = new GenericResponse<PublishAllResult>();
            var userTokenInfo = await _authManager.GetUserIdFromTokenAsync(Request);
            if (userTokenInfo == null || !userTokenInfo.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            try
            {
                var pcom = _pageComponentService.GetById(pcomId).Data;
                if (pcom == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }

                var component = _componentService.GetById(pcom.PCOM_ComponentID).Data;
                var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
                if (componentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                // Only items with status 1 are sent; the receiver deletes items whose links it
                // does not get.
                var siblings = GetFileSiblings(pcomId).Where(x => x.PCOM_Status == 1).ToList();

                var req = new PublishAllRequest
                {
                    ParentPcomId = pcomId,
                    Items = siblings.Select(x =>
                    {
                        var item = new PublishAllItem
                        {
                            PcomId = x.PCOM_ID,
                            ComponentId = x.PCOM_ComponentID,
                            Value = x.PCOM_Value ?? "",
                            Name = (x.PCOM_Name ?? "").Replace("'", "''"),
                            ValueTag = (x.PCOM_ValueTag ?? "").Replace("'", "''"),
                            ValueDate = x.PCOM_ValueDate?.ToString("yyyy-MM-dd"),
                            Order = x.PCOM_Order ?? 0,
                            ContainerId = x.PCOM_ContainerID ?? 0,
                            PageId = x.PCOM_PageID,
                            CreateDate = (x.PCOM_CreateDate ?? DateTime.Now).ToString("yyyy-MM-dd HH:mm:ss")
                        };
                        return item;
                    }).ToList()
                };

                // Without a configured target URL nothing is uploaded or posted.
                var nextCmsUrl = _remoteServerSettingsProvider.Get().NextCmsUrl;
                if (string.IsNullOrEmpty(nextCmsUrl))
                {
                    response.success = false;
                    response.message = "nextCmsUrl ayarı tanımlı değil";
                    return response;
                }

                // The caller's own token, without its "Bearer " prefix, serves only as a fallback
                // if the remote login returns no token.
                var authorizationToken = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");

                // Only links recognised as uploads links are transferred, with the target cleared
                // before upload. A failed transfer stops the publish before any item is posted.
                var uploadResult = _publishSyncClient.UploadFilesIfEnabled(
                    nextCmsUrl,
                    req.Items.Where(x => PublishFileTransfer.IsUploadsLink(x.Value)).Select(x => x.Value),
                    clearTargetBeforeUpload: true,
                    username: "");
                if (!uploadResult.Success)
                {
                    _logger.LogWarning("publishAll: dosyalar hedefe yüklenemedi. PcomId: {PcomId}, Hata: {Error}", pcomId, uploadResult.Error);
                    response.success = false;
                    response.message = uploadResult.Error;
                    return response;
                }

                // Trimming the trailing '/' keeps a single slash between host and route.
                var postUrl = nextCmsUrl.TrimEnd('/') + "/MultipleFile/receivePublishAll";
                // An empty body is treated as a connection failure.
                var result = PostToNextServer(postUrl, req, authorizationToken);

                if (string.IsNullOrEmpty(result))
                {
                    response.success = false;
                    response.message = "Prod sunucusuna bağlanılamadı";
                    return response;
                }

                // On success the whole response, message included, is the remote server's. A body
                // that does not parse yields a local failure instead.
                try { response = JsonConvert.DeserializeObject<GenericResponse<PublishAllResult>>(result)!; }
                catch { response.success = false; response.message = "Sonuç ayrıştırılamadı"; }
            }
            catch (Exception ex)
            {
                // Unlike the item endpoints, this catch never rethrows, whatever `showerror` says.
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/ReceivePublishAll");
            }

            return response;
        }

        /// <summary>Prod sunucusunda çağrılır: stagingden gelen kayıtları production ile merge eder (eklenenleri ekler, eksik olanları siler, değişenleri günceller).</summary>
        [Authorize("Permissions:502")]
        [HttpPost("receivePublishAll")]
        public async Task<GenericResponse<PublishAllResult>> ReceivePublishAll([FromBody] PublishAllRequest req)
        {
            // Merges the incoming item list into this server's children of the same group,
            // matching rows by their link value.
            var response = new GenericResponse<PublishAllResult>();
            var result = new PublishAllResult();

            try
            {
                // Grup bu sunucuda varsa 'Çoklu Dosya' tipinde olmalı; başka bir bileşenin alt kayıtları silinmesin.
                var parentPcom = _pageComponentService.GetById(req.ParentPcomId).Data;
                // If the group row is absent here, the merge still runs: the sibling list is empty
                // and every item is inserted under the given parent id.
                if (parentPcom != null)
                {
                    var component = _componentService.GetById(parentPcom.PCOM_ComponentID).Data;
                    var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
                    if (componentType?.CMT_Slug != MultipleFileTypeSlug)
                    {
                        response.success = false;
                        response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                        return response;
                    }
                }

                // Reverses the quote doubling done by PublishAll, so names compare and store in
                // their plain form.
                foreach (var item in req.Items)
                {
                    item.Name = SqlScript.Unescape(item.Name);
                    item.ValueTag = SqlScript.Unescape(item.ValueTag);
                }

                // Sibling lookup is by slug, so only file items of the group take part in the
                // merge.
                var prod = GetFileSiblings(req.ParentPcomId);
                // Local rows keyed by exact link; when two rows share a link, the first in display
                // order is used.
                var prodByUrl = prod.Where(x => !string.IsNullOrEmpty(x.PCOM_Value))
                    .GroupBy(x => x.PCOM_Value!).ToDictionary(g => g.Key, g => g.First());

                var stagingUrls = req.Items.Where(x => !string.IsNullOrEmpty(x.Value))
                    .Select(x => x.Value).ToHashSet(StringComparer.OrdinalIgnoreCase);

                // Items whose link has no local row are inserted; items with an empty link are
                // neither added nor updated.
                var toAdd = req.Items.Where(x => !string.IsNullOrEmpty(x.Value) && !prodByUrl.ContainsKey(x.Value)).ToList();
                // Local rows whose link is absent from the incoming list are deleted; rows with an
                // empty link are kept.
                var toRemove = prod.Where(x => !string.IsNullOrEmpty(x.PCOM_Value) && !stagingUrls.Contains(x.PCOM_Value!)).ToList();
                // An existing row is updated when its name, tag or date-only value differs, with
                // nulls compared as empty text. Order and container are not compared.
                var toUpdate = req.Items.Where(x =>
                {
                    if (string.IsNullOrEmpty(x.Value) || !prodByUrl.TryGetValue(x.Value, out var p)) return false;
                    var stagingDate = !string.IsNullOrEmpty(x.ValueDate) && DateTime.TryParseExact(x.ValueDate, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var pd) ? (DateTime?)pd : null;
                    var prodDateOnly = p.PCOM_ValueDate?.Date;
                    return (p.PCOM_Name ?? "") != (x.Name ?? "") || (p.PCOM_ValueTag ?? "") != (x.ValueTag ?? "") || stagingDate != prodDateOnly;
                }).ToList();

                // The configuration sections and server list are only needed for downloading files
                // of new items.
                var baseConfig = _configuration.GetSection("BaseConfig").Get<BaseConfig>()!;
                var servers = _remoteServerSettingsProvider.Get();
                var proxyConfig = _configuration.GetSection("Proxy").Get<ProxyConfig>()!;

                // New rows are collected into one script and executed in a single command.
                if (toAdd.Any())
                {
                    var insertSql = new SqlScript();
                    foreach (var item in toAdd)
                    {
                        // Bağlantı "uploads" içeriyorsa dosyayı indir
                        if (!string.IsNullOrEmpty(item.Value) && item.Value.Contains("uploads"))
                        {
                            // File links are downloaded to this server before the row is inserted.
                            // A failed download is only logged, and the row is still added.
                            try { await FileDownloader.FileDownloadForPublishAsync(item.Value, baseConfig, proxyConfig, servers); }
                            catch (Exception ex) { _logger.LogError(ex, "publishAll FileDownload failed for {Value}", item.Value); }
                        }

                        // Text values go through TextOrNull while numeric ids are interpolated
                        // directly; status is fixed at 1 and the parent is the request's group id.
                        insertSql.Add($$"""
                            INSERT INTO [dbo].[PCOM_PAGE_COMPONENT]
                            ([PCOM_PageID],[PCOM_ComponentID],[PCOM_CreateDate],[PCOM_Order],[PCOM_Name],[PCOM_Status],[PCOM_ParentID],[PCOM_Value],[PCOM_ValueTag],[PCOM_ValueDate],[PCOM_ContainerID])
                            VALUES ({{item.PageId}},{{item.ComponentId}},CAST({{SqlScript.TextOrNull(item.CreateDate)}} AS DateTime),{{item.Order}},
                            {{SqlScript.TextOrNull(item.Name)}},1,{{req.ParentPcomId}},{{SqlScript.TextOrNull(item.Value)}},
                            {{SqlScript.TextOrNull(item.ValueTag)}},CAST({{SqlScript.TextOrNull(item.ValueDate)}} AS Date),{{item.ContainerId}});
                            """);
                    }
                    await _publishService.CommandAsync(insertSql);
                }

                if (toRemove.Any())
                {
                    var removeSql = new SqlScript();
                    // Deletes by local id, collected into one script.
                    foreach (var p in toRemove)
                        removeSql.Add($"DELETE FROM [dbo].[PCOM_PAGE_COMPONENT] WHERE [PCOM_ID] = {p.PCOM_ID};");
                    await _publishService.CommandAsync(removeSql);
                }

                if (toUpdate.Any())
                {
                    var updateSql = new SqlScript();
                    foreach (var s in toUpdate)
                    {
                        // The update targets the local row matched by link, and only name, tag and
                        // date change.
                        var p = prodByUrl[s.Value];
                        updateSql.Add($$"""
                            UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET
                            PCOM_Name = {{SqlScript.TextOrNull(s.Name)}},
                            PCOM_ValueTag = {{SqlScript.TextOrNull(s.ValueTag)}},
                            PCOM_ValueDate = CAST({{SqlScript.TextOrNull(s.ValueDate)}} AS Date)
                            WHERE [PCOM_ID] = {{p.PCOM_ID}};
                            """);
                    }
                    await _publishService.CommandAsync(updateSql);
                }

                result.added = toAdd.Count;
                result.removed = toRemove.Count;
                result.updated = toUpdate.Count;
                // Items neither added nor updated count as unchanged, including those with an
                // empty link. With 10 items, 2 added and 3 updated, noChange is 5. Removed rows
                // are local, so they are not subtracted.
                result.noChange = req.Items.Count - toAdd.Count - toUpdate.Count;
                response.success = true;
                response.data = result;
                // "Değişiklik yok" only when all three counts are zero; otherwise the three counts
                // are listed.
                response.message = result.added == 0 && result.removed == 0 && result.updated == 0
                    ? "Değişiklik yok"
                    : $"{result.added} eklendi, {result.removed} silindi, {result.updated} güncellendi";
            }
            catch (Exception ex)
            {
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(ex, "Error in MultipleFile/ReceivePublishAll");
            }

            return response;
        }

        /// <summary>
        /// Logs in to the remote sync-login endpoint with the stored credentials, then posts the
        /// payload with the token obtained, or with currentToken if none came back. It returns the
        /// raw response body.
        /// </summary>
        [NonAction]
        private string PostToNextServer(string url, object payload, string currentToken)
        {
            var settings = _remoteServerSettingsProvider.Get();
            var loginData = JsonConvert.SerializeObject(new { username = settings.NextCmsUsername, password = settings.NextCmsPassword });
            using var loginClient = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
            var loginContent = new StringContent(loginData, Encoding.UTF8, "application/json");
            var loginResult = loginClient.PostAsync(settings.NextCmsUrl.TrimEnd('/') + "/auth/sync-login", loginContent).Result.Content.ReadAsStringAsync().Result;
            // A body that is not JSON makes this throw, and PublishAll's outer catch then reports
            // the generic error.
            var next = JsonConvert.DeserializeObject<PublishLoginResponse>(loginResult);
            var targetToken = next?.Data?.Token ?? currentToken;

            using var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
            // A fresh client carries the bearer header, so the login client's state is not reused.
            client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(targetToken);
            var content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
            return client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
        }

        /// <summary>Grubun hedef klasörünü döndürür.</summary>
        [Authorize("Permissions:502")]
        [HttpGet("folder")]
        public GenericResponse<FolderInfo> GetFolder(int pcomId)
        {
            // Resolving the folder can create the root and page folders as a side effect when they
            // do not exist yet.
            var response = new GenericResponse<FolderInfo>();
            var pcom = _pageComponentService.GetById(pcomId).Data;
            if (pcom == null)
            {
                response.success = false;
                response.message = "Bileşen bulunamadı";
                return response;
            }
            var folder = ResolveDataFolder(pcom);
            response.success = true;
            // Path is the folder's name chain from the root, as built by BuildFolderPath.
            response.data = new FolderInfo { id = folder.FLT_ID, name = folder.FLT_Name, path = BuildFolderPath(folder) };
            return response;
        }

        /// <summary>Grubun hedef klasörünü bileşen öğesinde kaydeder.</summary>
        [Authorize("Permissions:502")]
        [HttpPost("setfolder")]
        public GenericResponse<FolderInfo> SetFolder([FromBody] SetFolderRequest req)
        {
            // Pins a group's upload folder by writing its id into the group's properties.
            var response = new GenericResponse<FolderInfo>();
            var pcom = _pageComponentService.GetById(req.pcomId).Data;
            if (pcom == null)
            {
                response.success = false;
                response.message = "Bileşen bulunamadı";
                return response;
            }

            // The folder can only change while the group has no file items, so existing links and
            // later uploads do not end up in different folders.
            if (GetFileSiblings(req.pcomId).Any())
            {
                response.success = false;
                response.message = "Dosya yüklendikten sonra klasör değiştirilemez";
                return response;
            }

            var folder = _fileTypeService.GetById(req.folderId).Data;
            if (folder == null)
            {
                response.success = false;
                response.message = "Klasör bulunamadı";
                return response;
            }

            // Existing properties are loaded and only folderId is replaced before the model is
            // serialised back.
            var props = new PcomPropertiesModel(pcom.PCOM_Properties) { folderId = folder.FLT_ID };
            pcom.PCOM_Properties = JsonConvert.SerializeObject(props);
            _pageComponentService.Update(pcom);

            response.success = true;
            // Returns the same folder description that GetFolder would now give for this group.
            response.data = new FolderInfo { id = folder.FLT_ID, name = folder.FLT_Name, path = BuildFolderPath(folder) };
            return response;
        }

        /// <summary>
        /// Walks parent links upward and joins the folder names root-first. Folder C under B under
        /// A gives "/uploads/A/B/C/".
        /// </summary>
        [NonAction]
        private string BuildFolderPath(FileType folder)
        {
            var parts = new List<string>();
            FileType? cur = folder;
            // The walk stops after 20 levels, which also ends a loop if parent links form a cycle.
            int guard = 0;
            while (cur != null && guard++ < 20)
            {
                parts.Add(cur.FLT_Name);
                cur = cur.FLT_ParentID.HasValue ? _fileTypeService.GetById(cur.FLT_ParentID.Value).Data : null;
            }
            parts.Reverse();
            return "/uploads/" + string.Join("/", parts) + "/";
        }

        /// <summary>
        /// Returns folder 1, creating it with that explicit id and a fixed name on first use; it is
        /// re-read after Add so the stored row is returned.
        /// </summary>
        [NonAction]
        private FileType EnsureMainFolder()
        {
            const int mainId = 1;
            var main = _fileTypeService.GetById(mainId).Data;
            if (main == null)
            {
                var newFolder = new FileType { FLT_ID = mainId, FLT_Name = "Sayfa Dosyaları" };
                _fileTypeService.Add(newFolder);
                main = _fileTypeService.GetById(mainId).Data;
            }
            return main!;
        }

        /// <summary>
        /// Finds the folder with this parent and data id, or creates it under mainFolderId with the
        /// given name. ResolveDataFolder passes the page id as the data id.
        /// </summary>
        [NonAction]
        private FileType EnsureDataFolder(int mainFolderId, int parentPcomId, string folderName)
        {
            var df = _fileTypeService.GetByDataId(mainFolderId, parentPcomId).Data;
            if (df == null)
            {
                var newFolder = new FileType { FLT_Name = folderName, FLT_DataID = parentPcomId, FLT_ParentID = mainFolderId };
                _fileTypeService.Add(newFolder);
                // Re-read after Add so the returned folder carries its generated id.
                df = _fileTypeService.GetByDataId(mainFolderId, parentPcomId).Data;
            }
            return df!;
        }

        #endregion
    }
}
