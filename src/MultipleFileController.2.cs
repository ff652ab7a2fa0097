using System;
using System.Linq;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.DTO;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using static Dashboard.Backend.DAL.Enums.Enums;
using File = Dashboard.Backend.DAL.Entity.File;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// 'Çoklu Dosya' (multiple_file) bileşen tipi için yönetim endpoint'leri.
    ///
    ///  - Her öğe, parent PCOM'un altında (PCOM_ParentID = parent PCOM_ID) bir
    ///    multiple_file_item PCOM'idir: PCOM_Value = dosya linki / URL,
    ///    PCOM_Name = görünen ad, PCOM_ValueTag = displayName, PCOM_ValueDate = tarih.
    ///  - Dosyalar parent'ın properties'indeki folderId klasörüne, yoksa sayfaya bağlı
    ///    dinamik FLT klasörüne yüklenir.
    ///  - PCOM_Order, kardeşler arasında açıkça verilir.
    /// </summary>
    [Route("[controller]/")]
    [ApiController]
    [Authorize]
    public class MultipleFileController : ControllerBase
    {
        private const string MultipleFileTypeSlug = "multiple_file";
        private const string MultipleFileItemSlug = "multiple_file_item";

        private readonly IPageComponentService _pageComponentService;
        private readonly IComponentService _componentService;
        private readonly IComponentTypeService _componentTypeService;
        private readonly IFileTypeService _fileTypeService;
        private readonly IFileService _fileService;
        private readonly IPageService _pageService;
        private readonly IAuthManager _authManager;
        private readonly IMemoryCache _memoryCache;
        private readonly ILogService _logService;
        private readonly IConfiguration _configuration;
        private readonly ILogger<MultipleFileController> _logger;
        private readonly IPublishService _publishService;
        private readonly IHttpClientFactory _clientFactory;

        public MultipleFileController(
            IPageComponentService pageComponentService,
            IComponentService componentService,
            IComponentTypeService componentTypeService,
            IFileTypeService fileTypeService,
            IFileService fileService,
            IPageService pageService,
            IAuthManager authManager,
            IMemoryCache memoryCache,
            ILogService logService,
            IConfiguration configuration,
            ILogger<MultipleFileController> logger,
            IPublishService publishService,
            IHttpClientFactory clientFactory)
        {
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

        // =====================================================================
        //  UPLOAD — mevcut kardeşlere dosya ekle (multipart)
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpPost("upload")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<MultipleFileUploadResponse>> Upload(
            [FromForm] int pcomId,
            [FromForm] List<IFormFile> postedFiles,
            [FromForm] string displayNamesJson,
            [FromForm] string datesJson,
            [FromForm] bool saveName,
            [FromForm] bool numberName)
        {
            var response = new GenericResponse<MultipleFileUploadResponse>();

            var tokenResp = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenResp == null || !tokenResp.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            var ipAddress = GenericHelper.GetIPAddress(Request);
            var userId = tokenResp.data.ToString();

            try
            {
                var parentPcom = _pageComponentService.GetById(pcomId).Data;
                if (parentPcom == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }

                var component = _componentService.GetById(parentPcom.PCOM_ComponentID).Data;
                var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
                if (componentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                if (postedFiles == null || postedFiles.Count == 0)
                {
                    response.success = false;
                    response.message = "Dosya seçilmedi";
                    return response;
                }

                var itemGlobalCompId = _componentService.GetByPredicate(x => x.COM_Slug == MultipleFileItemSlug && x.COM_ParentID == null).Data?.COM_ID;
                if (itemGlobalCompId == null)
                {
                    response.success = false;
                    response.message = "'multiple_file_item' global bileşeni bulunamadı";
                    return response;
                }

                List<string> displayNames = null;
                if (!string.IsNullOrWhiteSpace(displayNamesJson))
                {
                    try { displayNames = JsonConvert.DeserializeObject<List<string>>(displayNamesJson); }
                    catch { displayNames = null; }
                }
                List<string> dates = null;
                if (!string.IsNullOrWhiteSpace(datesJson))
                {
                    try { dates = JsonConvert.DeserializeObject<List<string>>(datesJson); }
                    catch { dates = null; }
                }

                var siblings = GetFileSiblings(pcomId);
                int nextOrder = (siblings.Count == 0 ? 0 : siblings.Max(x => x.PCOM_Order ?? 0)) + 1;

                var dataFolder = ResolveDataFolder(parentPcom);

                var result = new MultipleFileUploadResponse();

                for (int i = 0; i < postedFiles.Count; i++)
                {
                    var file = postedFiles[i];
                    var dispName = (displayNames != null && i < displayNames.Count) ? displayNames[i] : null;
                    var itemResult = new MultipleFileUploadItemResult();
                    itemResult.fileName = file.FileName;

                    try
                    {
                        var uploadResp = await UploadToDataFolder(file, saveName, numberName, dataFolder);
                        if (!uploadResp.success || !(uploadResp.data is string returnUrl) || string.IsNullOrEmpty(returnUrl))
                        {
                            itemResult.success = false;
                            itemResult.message = uploadResp.message ?? "Dosya yüklenemedi";
                            result.items.Add(itemResult);
                            continue;
                        }

                        var dateValue = ParseItemDate(dates != null && i < dates.Count ? dates[i] : null);

                        var item = new PageComponent();
                        item.PCOM_PageID = parentPcom.PCOM_PageID;
                        item.PCOM_ContainerID = parentPcom.PCOM_ContainerID;
                        item.PCOM_ComponentID = itemGlobalCompId.Value;
                        item.PCOM_ParentID = pcomId;
                        item.PCOM_Name = string.IsNullOrWhiteSpace(dispName) ? file.FileName : dispName;
                        item.PCOM_Value = returnUrl;
                        item.PCOM_ValueTag = dispName;
                        item.PCOM_ValueDate = dateValue;
                        item.PCOM_Order = nextOrder++;
                        item.PCOM_Status = 1;
                        item.PCOM_CreateDate = DateTime.Now;

                        var addResult = _pageComponentService.Add(item);
                        if (!addResult.Success)
                        {
                            itemResult.success = false;
                            itemResult.message = "Dosya kaydı oluşturulamadı";
                            result.items.Add(itemResult);
                            continue;
                        }

                        if (dateValue.HasValue && item.PCOM_ID > 0)
                        {
                            using var dbContext = new DashboardContext();
                            dbContext.Database.ExecuteSqlInterpolated($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = {dateValue.Value} WHERE [PCOM_ID] = {item.PCOM_ID}");
                        }

                        _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "MULTIPLE_FILE_UPLOAD", item.PCOM_ID, true, LogType.FILE_MANAGER, ipAddress, null, item, parentPcom.PCOM_PageID);

                        itemResult.success = true;
                        itemResult.id = item.PCOM_ID;
                        itemResult.value = item.PCOM_Value;
                        itemResult.valueAltTag = item.PCOM_ValueTag;
                        result.items.Add(itemResult);
                    }
                    catch (Exception fileEx)
                    {
                        itemResult.success = false;
                        itemResult.message = "Bir hata oluştu";
                        result.items.Add(itemResult);
                        _logger.LogError(fileEx, "Error uploading file {FileName} in MultipleFile/Upload", file.FileName);
                    }
                }

                _memoryCache.Remove($"containerlist_{parentPcom.PCOM_PageID}");

                response.data = result;
                response.success = result.items.Any(x => x.success);
                response.message = result.items.Count(x => !x.success) == 0 ? "Tüm dosyalar yüklendi" : $"{result.items.Count(x => x.success)}/{result.items.Count} dosya yüklendi";
            }
            catch (Exception e)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true")
                    throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in MultipleFile/Upload");
            }

            return response;
        }

        // =====================================================================
        //  ADDURL — URL ile yeni dosya/bağlantı öğesi ekle
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpPost("addurl")]
        public async Task<GenericResponse<MultipleFileUploadItemResult>> AddUrl([FromBody] AddUrlRequest req)
        {
            var response = new GenericResponse<MultipleFileUploadItemResult>();

            var tokenResp = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenResp == null || !tokenResp.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            var ipAddress = GenericHelper.GetIPAddress(Request);
            var userId = tokenResp.data.ToString();

            try
            {
                if (req == null || string.IsNullOrWhiteSpace(req.url))
                {
                    response.success = false;
                    response.message = "URL boş olamaz";
                    return response;
                }

                var parentPcom = _pageComponentService.GetById(req.pcomId).Data;
                if (parentPcom == null)
                {
                    response.success = false;
                    response.message = "Bileşen bulunamadı";
                    return response;
                }

                var component = _componentService.GetById(parentPcom.PCOM_ComponentID).Data;
                var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
                if (componentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                var itemGlobalCompId = _componentService.GetByPredicate(x => x.COM_Slug == MultipleFileItemSlug && x.COM_ParentID == null).Data?.COM_ID;
                if (itemGlobalCompId == null)
                {
                    response.success = false;
                    response.message = "'multiple_file_item' global bileşeni bulunamadı";
                    return response;
                }

                var url = req.url.Trim();
                int nextOrder = GetFileSiblings(req.pcomId).Select(x => x.PCOM_Order ?? 0).DefaultIfEmpty(0).Max() + 1;
                var dateValue = ParseItemDate(req.date);

                var item = new PageComponent();
                item.PCOM_PageID = parentPcom.PCOM_PageID;
                item.PCOM_ContainerID = parentPcom.PCOM_ContainerID;
                item.PCOM_ComponentID = itemGlobalCompId.Value;
                item.PCOM_ParentID = req.pcomId;
                item.PCOM_Name = string.IsNullOrWhiteSpace(req.displayName) ? url.Split('/').LastOrDefault() : req.displayName;
                item.PCOM_Value = url;
                item.PCOM_ValueTag = req.displayName;
                item.PCOM_ValueDate = dateValue;
                item.PCOM_Order = nextOrder;
                item.PCOM_Status = 1;
                item.PCOM_CreateDate = DateTime.Now;

                var addResult = _pageComponentService.Add(item);
                if (!addResult.Success)
                {
                    response.success = false;
                    response.message = "Kayıt oluşturulamadı";
                    return response;
                }

                if (dateValue.HasValue && item.PCOM_ID > 0)
                {
                    using var dbContext = new DashboardContext();
                    dbContext.Database.ExecuteSqlInterpolated($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = {dateValue.Value} WHERE [PCOM_ID] = {item.PCOM_ID}");
                }

                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "MULTIPLE_FILE_ADD_URL", item.PCOM_ID, true, LogType.FILE_MANAGER, ipAddress, null, item, parentPcom.PCOM_PageID);
                _memoryCache.Remove($"containerlist_{parentPcom.PCOM_PageID}");

                response.data = new MultipleFileUploadItemResult
                {
                    success = true,
                    id = item.PCOM_ID,
                    fileName = item.PCOM_Name,
                    value = item.PCOM_Value,
                    valueAltTag = item.PCOM_ValueTag
                };
                response.success = true;
                response.message = "URL eklendi";
            }
            catch (Exception e)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true")
                    throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in MultipleFile/AddUrl");
            }

            return response;
        }

        // =====================================================================
        //  UPDATE ITEM — öğeyi güncelle: dosya/URL + displayName + tarih
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpPost("updateitem")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<MultipleFileUploadItemResult>> UpdateItem(
            [FromForm] int itemId,
            [FromForm] IFormFile postedFile,
            [FromForm] string url,
            [FromForm] string displayName,
            [FromForm] string date,
            [FromForm] bool saveName,
            [FromForm] bool numberName)
        {
            var response = new GenericResponse<MultipleFileUploadItemResult>();

            var tokenResp = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenResp == null || !tokenResp.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            var ipAddress = GenericHelper.GetIPAddress(Request);
            var userId = tokenResp.data.ToString();

            try
            {
                var selected = _pageComponentService.GetById(itemId).Data;
                if (selected == null || selected.PCOM_ParentID == null)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }
                var parentPcom = _pageComponentService.GetById(selected.PCOM_ParentID.Value).Data;
                if (parentPcom == null)
                {
                    response.success = false;
                    response.message = "Üst bileşen bulunamadı";
                    return response;
                }

                var parentComponent = _componentService.GetById(parentPcom.PCOM_ComponentID).Data;
                var parentType = parentComponent != null ? _componentTypeService.GetComponentType(parentComponent.COM_TypeID) : null;
                if (parentType?.CMT_Slug != MultipleFileTypeSlug)
                {
                    response.success = false;
                    response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                    return response;
                }

                var oldItem = new PageComponent
                {
                    PCOM_ID = selected.PCOM_ID,
                    PCOM_Value = selected.PCOM_Value,
                    PCOM_ValueTag = selected.PCOM_ValueTag,
                    PCOM_ValueDate = selected.PCOM_ValueDate,
                    PCOM_Name = selected.PCOM_Name
                };

                // Dosya ile güncelle — parent'ın hedef klasörüne yüklenir
                if (postedFile != null && postedFile.Length > 0)
                {
                    var dataFolder = ResolveDataFolder(parentPcom);
                    var uploadResp = await UploadToDataFolder(postedFile, saveName, numberName, dataFolder);
                    if (!uploadResp.success || !(uploadResp.data is string returnUrl) || string.IsNullOrEmpty(returnUrl))
                    {
                        response.success = false;
                        response.message = uploadResp.message ?? "Dosya yüklenemedi";
                        return response;
                    }
                    selected.PCOM_Value = returnUrl;
                    selected.PCOM_Name = string.IsNullOrWhiteSpace(displayName) ? postedFile.FileName : displayName;
                }
                else if (!string.IsNullOrWhiteSpace(url))
                {
                    // URL ile güncelle
                    selected.PCOM_Value = url.Trim();
                    if (string.IsNullOrWhiteSpace(displayName))
                        selected.PCOM_Name = selected.PCOM_Value.Split('/').LastOrDefault();
                }

                if (!string.IsNullOrWhiteSpace(displayName))
                {
                    selected.PCOM_ValueTag = displayName;
                    selected.PCOM_Name = displayName;
                }
                else
                {
                    selected.PCOM_ValueTag = null;
                }

                var dateValue = ParseItemDate(date);
                selected.PCOM_ValueDate = dateValue;

                var updateResult = _pageComponentService.Update(selected);
                if (!updateResult.Success)
                {
                    response.success = false;
                    response.message = "Kayıt güncellenemedi";
                    return response;
                }

                // Boşaltılan tarih NULL'a çekilir
                using (var dbContext = new DashboardContext())
                {
                    if (dateValue.HasValue)
                    {
                        dbContext.Database.ExecuteSqlInterpolated($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = {dateValue.Value} WHERE [PCOM_ID] = {selected.PCOM_ID}");
                    }
                    else
                    {
                        dbContext.Database.ExecuteSqlInterpolated($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_ValueDate] = NULL WHERE [PCOM_ID] = {selected.PCOM_ID}");
                    }
                }

                _logService.AddLog(userId, "PCOM_PAGE_COMPONENT", "MULTIPLE_FILE_UPDATE", selected.PCOM_ID, true, LogType.FILE_MANAGER, ipAddress, oldItem, selected, parentPcom.PCOM_PageID);
                _memoryCache.Remove($"containerlist_{parentPcom.PCOM_PageID}");

                response.data = new MultipleFileUploadItemResult
                {
                    success = true,
                    id = selected.PCOM_ID,
                    fileName = selected.PCOM_Name,
                    value = selected.PCOM_Value,
                    valueAltTag = selected.PCOM_ValueTag
                };
                response.success = true;
                response.message = "Kayıt güncellendi";
            }
            catch (Exception e)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true")
                    throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in MultipleFile/UpdateItem itemId={ItemId}", itemId);
            }

            return response;
        }

        // =====================================================================
        //  REORDER — up/down takas
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpPost("reorder")]
        public async Task<GenericResponse<object>> Reorder([FromBody] ReorderRequest req)
        {
            var response = new GenericResponse<object>();
            var isValid = await _authManager.GetUserIdFromTokenAsync(Request);
            if (isValid == null || !isValid.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }
            try
            {
                if (req == null || (req.direction != "up" && req.direction != "down"))
                {
                    response.success = false;
                    response.message = "Geçersiz yön";
                    return response;
                }

                var target = _pageComponentService.GetById(req.itemId).Data;
                if (target == null || target.PCOM_ParentID == null)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                var ordered = GetFileSiblings(target.PCOM_ParentID.Value);
                var idx = ordered.FindIndex(x => x.PCOM_ID == req.itemId);
                if (idx < 0)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                int swapIdx = req.direction == "up" ? idx - 1 : idx + 1;
                if (swapIdx < 0 || swapIdx >= ordered.Count)
                {
                    response.success = true;
                    response.message = "Sıra değişmedi";
                    return response;
                }

                (ordered[idx], ordered[swapIdx]) = (ordered[swapIdx], ordered[idx]);
                PersistSiblingOrder(ordered);
                _memoryCache.Remove($"containerlist_{target.PCOM_PageID}");

                response.success = true;
                response.message = "Sıra güncellendi";
            }
            catch (Exception e)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true")
                    throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in MultipleFile/Reorder itemId={ItemId}", req?.itemId);
            }
            return response;
        }

        // =====================================================================
        //  SETORDER — hedef konuma taşı (1-tabanlı)
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpPost("setorder")]
        public async Task<GenericResponse<object>> SetOrder([FromBody] SetOrderRequest req)
        {
            var response = new GenericResponse<object>();
            var isValid = await _authManager.GetUserIdFromTokenAsync(Request);
            if (isValid == null || !isValid.success)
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

                var target = _pageComponentService.GetById(req.itemId).Data;
                if (target == null || target.PCOM_ParentID == null)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                var ordered = GetFileSiblings(target.PCOM_ParentID.Value);
                var idx = ordered.FindIndex(x => x.PCOM_ID == req.itemId);
                if (idx < 0)
                {
                    response.success = false;
                    response.message = "Kayıt bulunamadı";
                    return response;
                }

                int targetIdx = Math.Clamp(req.order - 1, 0, ordered.Count - 1);
                if (targetIdx == idx)
                {
                    response.success = true;
                    response.message = "Sıra değişmedi";
                    return response;
                }

                var moved = ordered[idx];
                ordered.RemoveAt(idx);
                ordered.Insert(targetIdx, moved);
                PersistSiblingOrder(ordered);
                _memoryCache.Remove($"containerlist_{target.PCOM_PageID}");

                response.success = true;
                response.message = "Sıra güncellendi";
            }
            catch (Exception e)
            {
                if (_configuration.GetSection("showerror").Get<string>() == "true")
                    throw;
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in MultipleFile/SetOrder itemId={ItemId}", req?.itemId);
            }
            return response;
        }

        // =====================================================================
        //  GETFOLDER — bileşenin hedef klasörü
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpGet("folder")]
        public GenericResponse<FolderInfo> GetFolder(int pcomId)
        {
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
            response.data = new FolderInfo
            {
                id = folder.FLT_ID,
                name = folder.FLT_Name,
                path = BuildFolderPath(folder)
            };
            return response;
        }

        // =====================================================================
        //  PUBLISHALL — test → prod öğe eşlemesi (receivePublishAll ile birlikte)
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpGet("publishall")]
        public async Task<GenericResponse<PublishAllResult>> PublishAll(int pcomId)
        {
            var response = new GenericResponse<PublishAllResult>();

            var tokenResp = await _authManager.GetUserIdFromTokenAsync(Request);
            if (tokenResp == null || !tokenResp.success)
            {
                response.success = false;
                response.message = "Unauthorized";
                return response;
            }

            var parentPcom = _pageComponentService.GetById(pcomId).Data;
            if (parentPcom == null)
            {
                response.success = false;
                response.message = "Bileşen bulunamadı";
                return response;
            }

            var component = _componentService.GetById(parentPcom.PCOM_ComponentID).Data;
            var componentType = component != null ? _componentTypeService.GetComponentType(component.COM_TypeID) : null;
            if (componentType?.CMT_Slug != MultipleFileTypeSlug)
            {
                response.success = false;
                response.message = "Bileşen 'Çoklu Dosya' tipinde değil";
                return response;
            }

            // Sadece aktif (status=1) öğeler
            var items = GetFileSiblings(pcomId).Where(x => x.PCOM_Status == 1).ToList();
            var payload = new PublishAllRequest
            {
                ParentPcomId = pcomId,
                Items = items.Select(x => new PublishAllItem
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
                }).ToList()
            };

            var nextServer = _configuration["BaseConfig:NextServer"];
            if (string.IsNullOrEmpty(nextServer))
            {
                response.success = false;
                response.message = "NextServer yapılandırılmamış";
                return response;
            }

            var authHeader = Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var url = nextServer.TrimEnd('/') + "/MultipleFile/receivePublishAll";
            var respRaw = PostToNextServer(url, payload, authHeader);
            if (string.IsNullOrEmpty(respRaw))
            {
                response.success = false;
                response.message = "Prod sunucusuna bağlanılamadı";
                return response;
            }

            try { response = JsonConvert.DeserializeObject<GenericResponse<PublishAllResult>>(respRaw); }
            catch { response.success = false; response.message = "Sonuç ayrıştırılamadı"; }
            return response;
        }

        [Authorize]
        [HttpPost("receivePublishAll")]
        public async Task<GenericResponse<PublishAllResult>> ReceivePublishAll([FromBody] PublishAllRequest req)
        {
            var response = new GenericResponse<PublishAllResult>();
            var result = new PublishAllResult();

            try
            {
                var prodItems = GetFileSiblings(req.ParentPcomId);
                var prodByUrl = prodItems.Where(x => !string.IsNullOrEmpty(x.PCOM_Value))
                    .GroupBy(x => x.PCOM_Value).ToDictionary(g => g.Key, g => g.First());
                var stagingUrls = new HashSet<string>(
                    req.Items.Where(x => !string.IsNullOrEmpty(x.Value)).Select(x => x.Value),
                    StringComparer.OrdinalIgnoreCase);

                var toAdd = req.Items.Where(x => !string.IsNullOrEmpty(x.Value) && !prodByUrl.ContainsKey(x.Value)).ToList();
                var toRemove = prodItems.Where(x => !string.IsNullOrEmpty(x.PCOM_Value) && !stagingUrls.Contains(x.PCOM_Value)).ToList();
                var toUpdate = req.Items
                    .Where(x => !string.IsNullOrEmpty(x.Value) && prodByUrl.ContainsKey(x.Value))
                    .Where(x =>
                    {
                        var prod = prodByUrl[x.Value];
                        DateTime? stagingDate = null;
                        if (!string.IsNullOrEmpty(x.ValueDate))
                        {
                            stagingDate = DateTime.TryParseExact(x.ValueDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : (DateTime?)null;
                        }
                        DateTime? prodDate = prod.PCOM_ValueDate.HasValue ? prod.PCOM_ValueDate.Value.Date : (DateTime?)null;
                        return (prod.PCOM_Name ?? "") != (x.Name ?? "") || (prod.PCOM_ValueTag ?? "") != (x.ValueTag ?? "") || stagingDate != prodDate;
                    })
                    .ToList();

                var baseConfig = _configuration.GetSection("BaseConfig").Get<BaseConfig>();
                var proxyConfig = _configuration.GetSection("Proxy").Get<ProxyConfig>();

                if (toAdd.Any())
                {
                    var insertSql = new System.Text.StringBuilder();
                    foreach (var item in toAdd)
                    {
                        if (!string.IsNullOrEmpty(item.Value) && item.Value.Contains("uploads"))
                        {
                            try { await FileDownloader.FileDownloadForPublishAsync(item.Value, baseConfig, proxyConfig); }
                            catch (Exception fde) { _logger.LogError(fde, "publishAll FileDownload failed for {Value}", item.Value); }
                        }
                        var val = (item.Value ?? "").Replace("'", "''");
                        var nm = (item.Name ?? "").Replace("'", "''");
                        var vtag = (item.ValueTag ?? "").Replace("'", "''");
                        var vdate = item.ValueDate?.Replace("'", "''");
                        var cdate = item.CreateDate?.Replace("'", "''");
                        insertSql.AppendLine($"INSERT INTO [dbo].[PCOM_PAGE_COMPONENT] " +
                            $"([PCOM_PageID],[PCOM_ComponentID],[PCOM_CreateDate],[PCOM_Order],[PCOM_Name],[PCOM_Status],[PCOM_ParentID],[PCOM_Value],[PCOM_ValueTag],[PCOM_ValueDate],[PCOM_ContainerID]) " +
                            $"VALUES ({item.PageId},{item.ComponentId},CAST(N'{cdate}' AS DateTime),{item.Order}," +
                            $"{(!string.IsNullOrEmpty(nm) ? "N'" + nm + "'" : "NULL")},1,{req.ParentPcomId}," +
                            $"{(!string.IsNullOrEmpty(val) ? "N'" + val + "'" : "NULL")}," +
                            $"{(!string.IsNullOrEmpty(vtag) ? "N'" + vtag + "'" : "NULL")}," +
                            $"{(!string.IsNullOrEmpty(vdate) ? "CAST(N'" + vdate + "' AS Date)" : "NULL")}," +
                            $"{item.ContainerId});");
                    }
                    await _publishService.CommandAsync(insertSql.ToString());
                }

                if (toRemove.Any())
                {
                    var deleteSql = string.Join("", toRemove.Select(x => $"DELETE FROM [dbo].[PCOM_PAGE_COMPONENT] WHERE [PCOM_ID] = {x.PCOM_ID};"));
                    await _publishService.CommandAsync(deleteSql);
                }

                if (toUpdate.Any())
                {
                    var updateSql = new System.Text.StringBuilder();
                    foreach (var item in toUpdate)
                    {
                        var prod = prodByUrl[item.Value];
                        var nm = (item.Name ?? "").Replace("'", "''");
                        var vtag = (item.ValueTag ?? "").Replace("'", "''");
                        var vdate = item.ValueDate?.Replace("'", "''");
                        updateSql.AppendLine($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET " +
                            $"PCOM_Name = {(!string.IsNullOrEmpty(nm) ? "N'" + nm + "'" : "NULL")}, " +
                            $"PCOM_ValueTag = {(!string.IsNullOrEmpty(vtag) ? "N'" + vtag + "'" : "NULL")}, " +
                            $"PCOM_ValueDate = {(!string.IsNullOrEmpty(vdate) ? "CAST(N'" + vdate + "' AS Date)" : "NULL")} " +
                            $"WHERE [PCOM_ID] = {prod.PCOM_ID};");
                    }
                    await _publishService.CommandAsync(updateSql.ToString());
                }

                result.added = toAdd.Count;
                result.removed = toRemove.Count;
                result.updated = toUpdate.Count;
                result.noChange = req.Items.Count - toAdd.Count - toUpdate.Count;

                response.success = true;
                response.data = result;
                response.message = (result.added == 0 && result.removed == 0 && result.updated == 0)
                    ? "Değişiklik yok"
                    : $"{result.added} eklendi, {result.removed} silindi, {result.updated} güncellendi";
            }
            catch (Exception e)
            {
                response.success = false;
                response.message = "Bir hata oluştu";
                _logger.LogError(e, "Error in MultipleFile/ReceivePublishAll");
            }
            return response;
        }

        [NonAction]
        private string PostToNextServer(string url, object payload, string currentToken)
        {
            var baseConfig = _configuration.GetSection("BaseConfig").Get<BaseConfig>();
            var loginData = JsonConvert.SerializeObject(new
            {
                username = baseConfig.UploadPathUsername,
                password = baseConfig.UploadPathPassword,
                rememberMe = ""
            });

            var nextServerToken = currentToken;
            using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                var loginContent = new StringContent(loginData, System.Text.Encoding.UTF8, "application/json");
                var loginResp = client.PostAsync(baseConfig.NextServer.TrimEnd('/') + "/auth/login", loginContent).Result.Content.ReadAsStringAsync().Result;
                var loginObj = JsonConvert.DeserializeObject<PublishLoginResponse>(loginResp);
                if (loginObj?.Data?.Token != null)
                    nextServerToken = loginObj.Data.Token;
            }

            using (var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted"))
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", nextServerToken);
                var content = new StringContent(JsonConvert.SerializeObject(payload), System.Text.Encoding.UTF8, "application/json");
                var resp = client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
                return resp;
            }
        }

        // =====================================================================
        //  SETFOLDER — henüz öğe yokken parent'ın hedef klasörünü (folderId) ayarlar
        // =====================================================================
        [Authorize("Permissions:502")]
        [HttpPost("setfolder")]
        public GenericResponse<FolderInfo> SetFolder([FromBody] SetFolderRequest req)
        {
            var response = new GenericResponse<FolderInfo>();
            var pcom = _pageComponentService.GetById(req.pcomId).Data;
            if (pcom == null)
            {
                response.success = false;
                response.message = "Bileşen bulunamadı";
                return response;
            }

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

            var props = new PcomPropertiesModel(pcom.PCOM_Properties) { folderId = folder.FLT_ID };
            pcom.PCOM_Properties = JsonConvert.SerializeObject(props);
            _pageComponentService.Update(pcom);

            response.success = true;
            response.data = new FolderInfo { id = folder.FLT_ID, name = folder.FLT_Name, path = BuildFolderPath(folder) };
            return response;
        }

        /// <summary>Parent bileşenin altındaki tüm multiple_file_item öğeleri, PCOM_Order'a göre sıralı.</summary>
        [NonAction]
        private List<PageComponent> GetFileSiblings(int parentId)
        {
            var siblings = _pageComponentService.GetList(x => x.PCOM_ParentID == parentId).Data ?? new List<PageComponent>();
            var childComponentIds = siblings.Select(x => x.PCOM_ComponentID).Distinct().ToList();
            var fileItemComponentIds = (_componentService.GetList(x => childComponentIds.Contains(x.COM_ID) && x.COM_Slug == MultipleFileItemSlug).Data ?? new List<Component>())
                .Select(x => x.COM_ID).ToHashSet();
            return siblings
                .Where(x => fileItemComponentIds.Contains(x.PCOM_ComponentID))
                .OrderBy(x => x.PCOM_Order ?? int.MaxValue)
                .ThenBy(x => x.PCOM_ID)
                .ToList();
        }

        /// <summary>Explicit PCOM_Order ata ve yalnız değişenleri yaz.</summary>
        [NonAction]
        private void PersistSiblingOrder(List<PageComponent> ordered)
        {
            using var dbContext = new DashboardContext();
            for (int i = 0; i < ordered.Count; i++)
            {
                var desired = i + 1;
                if (ordered[i].PCOM_Order != desired)
                {
                    dbContext.Database.ExecuteSqlInterpolated($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_Order] = {desired} WHERE [PCOM_ID] = {ordered[i].PCOM_ID}");
                }
            }
        }

        [NonAction]
        private static DateTime? ParseItemDate(string dateStr)
        {
            const string format = "yyyy-MM-dd";
            if (!string.IsNullOrWhiteSpace(dateStr)
                && DateTime.TryParseExact(dateStr, format, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d))
            {
                return d;
            }
            return null;
        }

        /// <summary>Dosyayı verilen klasöre yükle + dosya kaydı oluştur.</summary>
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

            var targetSlug = ResolvePageFileName(postedFile, saveName, numberName);
            if (saveName)
            {
                var existing = _fileService.GetListByTypeId(dataFolder.FLT_ID).Data ?? new List<File>();
                if (existing.Any(f => f.FL_Slug == targetSlug))
                {
                    res.success = false;
                    res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                    return res;
                }
            }

            var slugPath = FolderPathHelper.BuildSlugPath(_fileTypeService, dataFolder);
            var uploadPaths = _configuration["BaseConfig:UploadPath"];
            string returnUrl = "";
            foreach (var uploadPath in uploadPaths.Split(','))
            {
                bool isUnc = uploadPath.StartsWith(@"\\");
                string fullPath = System.IO.Path.Combine(uploadPath, FolderPathHelper.ToPhysical(slugPath, isUnc) + (isUnc ? "\\" : "/"));
                if (!System.IO.Directory.Exists(fullPath))
                    System.IO.Directory.CreateDirectory(fullPath);

                var result = await _fileService.UploadFile(postedFile, fullPath, targetSlug);
                if (result.Success)
                    returnUrl = result.Data;
            }

            if (string.IsNullOrEmpty(returnUrl))
            {
                res.success = false;
                res.message = "Dosya yüklenemedi";
                return res;
            }

            var file = new File
            {
                FL_Date = DateTime.Now,
                FL_Link = "uploads/" + slugPath + "/" + returnUrl,
                FL_Name = targetSlug,
                FL_Slug = returnUrl,
                FL_Status = 1,
                FL_TypeID = dataFolder.FLT_ID
            };
            var addResult = _fileService.Add(file);
            if (!addResult.Success)
            {
                res.success = false;
                res.message = "Dosya veritabanına eklenemedi";
                return res;
            }

            res.success = true;
            res.data = file.FL_Link;
            return res;
        }

        /// <summary>Dosyayı sayfa klasörüne yükle — yol <c>uploads/1/{sayfaFolderId}/</c>.</summary>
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
            var uploadPaths = _configuration["BaseConfig:UploadPath"];

            // Ana klasör (1: Sayfa Dosyaları)
            var mainfolder = _fileTypeService.GetById(1);
            if (mainfolder?.Data == null)
            {
                var mainFolderObj = new FileType()
                {
                    FLT_ID = 1,
                    FLT_Name = "Sayfa Dosyaları"
                };
                _fileTypeService.Add(mainFolderObj);
                mainfolder = _fileTypeService.GetById(1);
            }
            var pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, pageId);
            if (pagefolder?.Data == null)
            {
                var page = _pageService.GetPageById(pageId);
                if (page != null)
                {
                    var pageFolderObj = new FileType()
                    {
                        FLT_Name = page.PAG_Title,
                        FLT_DataID = pageId,
                        FLT_ParentID = mainfolder.Data.FLT_ID
                    };
                    _fileTypeService.Add(pageFolderObj);
                    pagefolder = _fileTypeService.GetByDataId(mainfolder.Data.FLT_ID, pageId);
                }
                else
                {
                    res.success = false;
                    res.message = "Sayfa bulunamadı";
                    return res;
                }
            }

            var targetSlug = ResolvePageFileName(postedFile, saveName, numberName);
            if (saveName)
            {
                var existing = _fileService.GetListByTypeId(pagefolder.Data.FLT_ID).Data ?? new List<File>();
                if (existing.Any(f => f.FL_Slug == targetSlug))
                {
                    res.success = false;
                    res.message = "Bu isimde bir dosya bu klasörde zaten mevcut.";
                    return res;
                }
            }

            foreach (var uploadPath in uploadPaths.Split(','))
            {
                string fullPath = uploadPath.StartsWith(@"\\")
                    ? System.IO.Path.Combine(uploadPath, $"{mainfolder.Data.FLT_ID}" + @"\" + pagefolder.Data.FLT_ID + @"\")
                    : System.IO.Path.Combine(uploadPath, $"{mainfolder.Data.FLT_ID}" + "/" + pagefolder.Data.FLT_ID + "/");

                var result = await _fileService.UploadFile(postedFile, fullPath, targetSlug);
                if (result.Success)
                    returnUrl = result.Data;
            }

            if (string.IsNullOrEmpty(returnUrl))
            {
                res.success = false;
                res.message = "Dosya yüklenemedi";
                return res;
            }

            var file = new File
            {
                FL_Date = DateTime.Now,
                FL_Link = "uploads/" + mainfolder.Data.FLT_ID + "/" + pagefolder.Data.FLT_ID + "/" + returnUrl,
                FL_Name = targetSlug,
                FL_Slug = returnUrl,
                FL_Status = 1,
                FL_TypeID = pagefolder.Data.FLT_ID
            };
            var addResult = _fileService.Add(file);
            if (!addResult.Success)
            {
                res.success = false;
                res.message = "Dosya veritabanına eklenemedi";
                return res;
            }
            res.success = true;
            res.data = file.FL_Link;
            _memoryCache.Remove($"containerlist_{pageId}");
            return res;
        }

        /// <summary>Hedef dosya adı: orijinal ad, sıradaki numara ya da GUID (uzantı korunur).</summary>
        [NonAction]
        private string ResolvePageFileName(IFormFile postedFile, bool saveName, bool numberName)
        {
            var ext = System.IO.Path.GetExtension(postedFile?.FileName) ?? string.Empty;
            if (saveName)
                return System.IO.Path.GetFileName(postedFile.FileName);
            if (numberName)
                return _fileService.ReserveNextNumberName() + ext;
            return Guid.NewGuid().ToString("N") + ext;
        }

        /// <summary>Parent bileşen için hedef klasörü çözümle: properties'teki folderId (setfolder endpoint'i)
        /// geçerliyse o klasör, değilse sayfanın DataID'siyle eşlenen dinamik FLT klasörü (yoksa oluşturulur).</summary>
        [NonAction]
        private FileType ResolveDataFolder(PageComponent parentPcom)
        {
            var props = new PcomPropertiesModel(parentPcom.PCOM_Properties);
            if (props.folderId.HasValue)
            {
                var hedef = _fileTypeService.GetById(props.folderId.Value).Data;
                if (hedef != null) return hedef;
            }

            var mainFolder = EnsureMainFolder();
            var parentPage = _pageService.GetPageById(parentPcom.PCOM_PageID);
            var folderName = parentPage?.PAG_Title ?? $"Sayfa #{parentPcom.PCOM_PageID}";
            return EnsureDataFolder(mainFolder.FLT_ID, parentPcom.PCOM_PageID, folderName);
        }

        /// <summary>FLT klasörünün tam yolu.</summary>
        [NonAction]
        private string BuildFolderPath(FileType folder)
        {
            var parts = new List<string>();
            var cur = folder;
            int guard = 0;
            while (cur != null && guard++ < 20)
            {
                parts.Add(cur.FLT_Name);
                cur = cur.FLT_ParentID.HasValue ? _fileTypeService.GetById(cur.FLT_ParentID.Value).Data : null;
            }
            parts.Reverse();
            return "/uploads/" + string.Join("/", parts) + "/";
        }

        /// <summary>Ana klasör FLT_ID=1; yoksa oluştur.</summary>
        [NonAction]
        private FileType EnsureMainFolder()
        {
            const int mainFolderId = 1;
            var mainfolder = _fileTypeService.GetById(mainFolderId).Data;
            if (mainfolder == null)
            {
                var mainFolderObj = new FileType { FLT_ID = mainFolderId, FLT_Name = "Sayfa Dosyaları" };
                _fileTypeService.Add(mainFolderObj);
                mainfolder = _fileTypeService.GetById(mainFolderId).Data;
            }
            return mainfolder;
        }

        /// <summary>Verilen DataID ile eşlenen dinamik FLT klasörü; yoksa oluştur.</summary>
        [NonAction]
        private FileType EnsureDataFolder(int mainFolderId, int parentPcomId, string folderName)
        {
            var existingFolder = _fileTypeService.GetByDataId(mainFolderId, parentPcomId).Data;
            if (existingFolder == null)
            {
                var folder = new FileType
                {
                    FLT_Name = folderName,
                    FLT_DataID = parentPcomId,
                    FLT_ParentID = mainFolderId
                };
                _fileTypeService.Add(folder);
                existingFolder = _fileTypeService.GetByDataId(mainFolderId, parentPcomId).Data;
            }
            return existingFolder;
        }
    }
}
