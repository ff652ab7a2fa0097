/*
 * Moves publishable content between a source CMS and a target CMS: file records, file bodies,
 * pages, page ordering and page components. The GET handlers check the caller's USR_UsePublish
 * flag and send an admin notification instead of publishing when it is off. Otherwise they load
 * the item, wrap it in a transfer model and post it with the caller's bearer token to the same
 * route under Servers.NextCmsUrl, then read the reply with ParseSyncResult. The POST handlers
 * validate the incoming model, require parent pages to exist locally, and write through a
 * SqlScript run by _publishService. In most handlers status starts false and turns true only when
 * the write or remote call succeeds, while MissingFiles always reports true. The file, page and
 * order receivers end by passing their outcome, and a callback that sets isPublishPackage to
 * false, to ApplySiblingSync.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using AutoMapper;
using Dashboard.Backend.BLL.DTO;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Utilities;
using Dashboard.Backend.DAL.DTO.Log;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using Entities.Dtos.PFile;
using Entities.Dtos.PPage;
using Entities.Dtos.PPageOrder;
using Entities.Dtos.PPcom;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System;

namespace Dashboard.Backend.Controllers;

public partial class PublishController : ControllerBase
{
    [Authorize]
    [HttpPost("syncfile")]
    public async Task<SyncResult<object>> SyncFile(FileModel file)
    {
        // The default error text remains only when no command runs and no exception occurs. A
        // successful command replaces it with an empty string.
        var result = new SyncResult<object>
        {
            status = false,
            error = "Hata oluştu"
        };
        try
        {
            var userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
            // Both SIBLINGS log entries are written only for direct calls. Requests that arrive as
            // part of a publish package skip them.
            if (!file.isPublishPackage)
            {
                _logService.AddLog("30", "SIBLINGS", "SIBLINGS", null, true, Enums.LogType.Insert, userIp, null, file);
            }
            // A positive id means a record may already exist for this file. That row is deleted in
            // its own command before the insert script is built, so the insert below can write the
            // record again. A failed delete is only logged, and the insert still runs.
            if (file != null && file.id > 0)
            {
                var deleteResult = await _publishService.CommandAsync(FileModel.DeleteScriptFromFL_FILE(file.id));
                if (!deleteResult.Success)
                {
                    _logger.LogError("SyncFile: eski dosya kaydı silinemedi. FileId: {FileId}, Hata: {Error}", file.id, deleteResult.Message);
                }
            }


            if (file != null)
            {
                if (!file.isPublishPackage)
                {
                    _logService.AddLog("30", "SIBLINGS1", "SIBLINGS1", null, true, Enums.LogType.Insert, userIp, null, file);
                }
                var scriptFile = new SqlScript();

                // Paket typeChain'deki dosya tiplerini hedef veritabanında yoksa aynı ID ile oluştur.
                if (file.typeChain != null && file.typeChain.Any())
                {
                    // Types are looked up by id on this database. A missing type is added under
                    // identity insert, while an existing type gets only its FLT_UseSlugPath flag
                    // updated, and only when the flag differs. All these statements are placed
                    // before the file row in the same script, so the types are written first.
                    foreach (var chainType in file.typeChain)
                    {
                        var existingType = _fileTypeService.GetById(chainType.id).Data;
                        if (existingType == null)
                        {
                            scriptFile.AddWithIdentityInsert("[dbo].[FLT_FILETYPE]", SqlScript.From(
                                $"INSERT INTO [dbo].[FLT_FILETYPE] ([FLT_ID], [FLT_Name], [FLT_ParentID], [FLT_UseSlugPath]) VALUES ({chainType.id}, {chainType.name ?? ""}, {chainType.parentid}, {chainType.useSlugPath});"));
                        }
                        else if (existingType.FLT_UseSlugPath != chainType.useSlugPath)
                        {
                            // Hedefte tip zaten varsa slug ayarı ayrıca güncelleniyor.
                            scriptFile.Add($"UPDATE [dbo].[FLT_FILETYPE] SET [FLT_UseSlugPath] = {chainType.useSlugPath} WHERE [FLT_ID] = {chainType.id};");
                        }
                    }
                }
                // Tarih çözülemezse InsertScriptFromFileModel şu anki tarihe düşer; sessiz yutma yerine izini bırak.
                if (FileModel.ParsePackageDate(file.date) == null)
                {
                    _logger.LogWarning("SyncFile: paket tarihi çözülemedi, şu anki tarih yazılacak. FileId: {FileId}, Gelen tarih: '{Date}'", file.id, file.date);
                }
                // The file row is built from the model plus the base, proxy and server settings,
                // and is also added under identity insert after the type statements.
                var q = FileModel.InsertScriptFromFileModel(file, _baseConfig, _proxyConfig, Servers);
                scriptFile.AddWithIdentityInsert("[dbo].[FL_FILE]", q);

                // All type and file statements run in one CommandAsync call, and that call's
                // success and message decide status and error.
                if (!scriptFile.IsEmpty)
                {
                    var commandResult = await _publishService.CommandAsync(scriptFile);
                    result.status = commandResult.Success;
                    result.error = commandResult.Success ? "" : $"Dosya ({file.name}) veritabanına yazılamadı: {commandResult.Message}";
                    if (!commandResult.Success)
                    {
                        _logger.LogError("SyncFile: dosya kaydı yazılamadı. FileId: {FileId}, Ad: {Name}, Hata: {Error}", file.id, file.name, commandResult.Message);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // file may be null at this point, so every field is read with ?. and the base
            // exception message is returned to the caller.
            _logger.LogError(ex, "SyncFile: beklenmeyen hata. FileId: {FileId}, Ad: {Name}, Tarih: '{Date}'", file?.id, file?.name, file?.date);
            result.error = $"Dosya ({file?.name}) yayınlanamadı: {ex.GetBaseException().Message}";
            result.status = false;
        }
        // This runs after the catch, so ApplySiblingSync receives failed results as well as
        // successful ones.
        if (file != null)
        {
            ApplySiblingSync(result, file.isPublishPackage, () => file.isPublishPackage = false, "/publish/syncfile", file, "Dosya", file.id);
        }

        return result;
    }

    /// <summary>
    /// Dosya gövdesinin hedefe kaydedilmesi.
    /// Multipart: <paramref name="file"/> parçası + <paramref name="path"/> alanı.
    /// Cevap <see cref="SyncResult{T}.data"/> olarak hedefte kaydedilen yolu döner.
    /// </summary>
    [Authorize]
    [HttpPost("syncfilecontent")]
    [DisableRequestSizeLimit]
    [RequestFormLimits(MultipartBodyLengthLimit = long.MaxValue, ValueLengthLimit = int.MaxValue)]
    public async Task<SyncResult<object>> SyncFileContent([FromForm] IFormFile? file, [FromForm] string path)
    {
        // No default error is set here. On success, error stays null and data carries the saved
        // link.
        var result = new SyncResult<object> { status = false };
        var userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
        // A failed token lookup does not stop the upload. The operation log then records the user
        // id "0".
        var tokenResult = await _authManager.GetUserIdFromTokenAsync(Request);
        string userId = tokenResult.success ? tokenResult.data.ToString() : "0";

        // Missing or empty uploads and blank paths return before the save and before the operation
        // log. Only these warning logs record them.
        if (file == null || file.Length == 0)
        {
            result.error = "Dosya bulunamadı.";
            _logger.LogWarning("SyncFileContent: boş dosya geldi. Path: {Path}, IP: {Ip}", path, userIp);
            return result;
        }

        if (string.IsNullOrWhiteSpace(path))
        {
            result.error = "Dosya yolu belirtilmedi.";
            _logger.LogWarning("SyncFileContent: dosya yolu belirtilmedi. Dosya: {FileName}, IP: {Ip}", file.FileName, userIp);
            return result;
        }

        // The stopwatch is read inside the success log, so the reported time covers opening the
        // stream and saving it.
        var sw = Stopwatch.StartNew();
        try
        {
            // await using disposes the upload stream when the try block ends, after
            // SaveIncomingAsync has read it.
            await using var stream = file.OpenReadStream();
            var savedLink = await PublishFileTransfer.SaveIncomingAsync(stream, path, _baseConfig);
            result.status = true;
            result.data = savedLink;

            _logger.LogInformation(
                "SyncFileContent: dosya alındı ve kaydedildi. Path: {Path}, Kaydedilen: {SavedLink}, Boyut: {Size} byte, Süre: {ElapsedMs} ms, IP: {Ip}",
                path, savedLink, file.Length, sw.ElapsedMilliseconds, userIp);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SyncFileContent: dosya kaydedilemedi. Path: {Path}, Boyut: {Size} byte, IP: {Ip}", path, file.Length, userIp);
            // Only the outer exception message is returned here, while the database handlers
            // return GetBaseException's message.
            result.error = ex.Message;
        }

        // The operation log has its own try, so a logging failure becomes only a warning and never
        // changes the returned result. It records both successful and failed saves, with savedLink
        // null when the save failed.
        try
        {
            _logService.AddLog(userId, "FL_FILE", "PUBLISH_FILE_UPLOAD",
                null, result.status, Enums.LogType.Insert, userIp,
                null,
                new { path, savedLink = result.data, size = file.Length, error = result.error });
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "SyncFileContent: işlem logu yazılamadı. Path: {Path}", path);
        }

        return result;
    }

    /// <summary>
    /// Gönderilen link listesinden hedef tarafında olmayanları döner.
    /// </summary>
    [Authorize]
    [HttpPost("missingfiles")]
    public SyncResult<object> MissingFiles([FromBody] List<string> links)
    {
        // Deciding which links are missing is left to GetMissingLinks with the base configuration.
        // The log uses links?.Count ?? 0, so a null list is logged as zero requested.
        var missing = PublishFileTransfer.GetMissingLinks(links, _baseConfig);
        _logger.LogInformation(
            "MissingFiles: {Requested} dosya soruldu, {Missing} tanesi eksik. Eksikler: {Links}",
            links?.Count ?? 0, missing.Count, missing);
        // status is always true here. An empty list in data means nothing is missing.
        return new SyncResult<object> { status = true, data = missing };
    }
#pragma warning disable CA1416
    /// <summary>
    /// This GET requires the named permission policy, while the POST receiver below needs only an
    /// authenticated caller.
    /// </summary>
    [Authorize(policy: "Permissions:504")]
    [HttpGet("syncpage")]
    public async Task<SyncResult<object>> SyncPage(int id = 0, bool userCheck = true, string note = "")
    {
        User? user = null;
        var result = new SyncResult<object> { status = false };
        // The "Bearer " prefix is stripped so the raw token can be decoded for its email claim and
        // forwarded unchanged. ReadJwtToken throws on a malformed token, and First throws when
        // there is no email claim.
        var token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
        var handler = new JwtSecurityTokenHandler();
        var jwtSecurityToken = handler.ReadJwtToken(token);
        var email = jwtSecurityToken.Claims.First(claim => claim.Type == "email").Value;

        user = _userService.GetByMail(email);
        // With userCheck false the USR_UsePublish flag is ignored. When it is checked and off, a
        // TryPublish entry is logged and the admin notification result is returned instead of
        // publishing.
        if (userCheck && !user.USR_UsePublish)
        {
            var userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
            _logService.AddLog(user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, false, Enums.LogType.TryPublish, userIp, null, new { Message = "Yayın izni yok" });

            result = await SendAdminNotificationForPublish(id, user, PublishType.Page, note);
            return result;
        }

        // A failed lookup returns the service's message. A successful lookup with null data falls
        // through to ContentNotFound.
        var page = _pageService.GetById(id, false, false, false);
        if (!page.Success)
        {
            result.error = page.Message;
            return result;
        }
        var data = page.Data;
        if (data != null)
        {
            var pageModel = new PageModel(data);
            var nextCmsUrl = Servers.NextCmsUrl;
            // When NextCmsUrl is empty, or the remote call returns an empty string, the result
            // stays status false with no error text.
            if (!string.IsNullOrEmpty(nextCmsUrl))
            {
                var url = "";
                // Exactly one slash joins base and route. A base ending in "/" gets
                // "publish/syncpage", and any other base gets "/publish/syncpage".
                if (nextCmsUrl.EndsWith("/"))
                {
                    url = nextCmsUrl + "publish/syncpage";
                }
                else
                {
                    url = nextCmsUrl + "/publish/syncpage";
                }
                // The caller's own token is sent with the request, matching the POST syncpage
                // route below.
                string apiResult = HttpPostClient(url, pageModel, token, "", "", "");
                if (!string.IsNullOrEmpty(apiResult))
                {
                    var ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                    // The Publish log entry is written whenever a non-empty reply arrives, before
                    // ParseSyncResult decides whether the remote write succeeded.
                    _logService.AddLog(user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, true, Enums.LogType.Publish, ip, null, pageModel);
                    result = ParseSyncResult(apiResult, Servers.NextCmsUrl);
                }
            }
        }
        else
        {
            result.error = BLL.Constant.Messages.ContentNotFound;
        }
        return result;

    }

    [Authorize]
    [HttpPost("syncpage")]
    public SyncResult<object> SyncPage(PageModel model)
    {
        var result = new SyncResult<object>
        {
            status = false
        };
        try
        {
            // An id of 0 is treated the same as a missing model, and nothing is passed to
            // ApplySiblingSync for a null model.
            if (model == null || model.id.Equals(0))
            {
                result.error = "Sayfa verisi boş geldi, paket içeriği okunamadı.";
                return result;
            }

            if (model.languages != null && model.languages.Any())
            {
                foreach (var item in model.languages)
                {
                    // Language URLs are rebased only when the url, PrevUI and UiDomain are all
                    // non-blank. Example: with PrevUI "A" and UiDomain "B", the url "A/tr/about"
                    // loses "A" to give "/tr/about", its leading slash is dropped to give
                    // "tr/about", and it ends as "B/tr/about". When the url starts with "//",
                    // Replace removes every "//" in it, not only the leading one.
                    if (!string.IsNullOrWhiteSpace(item.url) && !string.IsNullOrWhiteSpace(_baseConfig.PrevUI) && !string.IsNullOrWhiteSpace(_baseConfig.UiDomain))
                    {
                        item.url = item.url.Replace(_baseConfig.PrevUI, "");
                        if (item.url.StartsWith("//"))
                        {
                            item.url = item.url.Replace("//", "");
                        }
                        if (item.url.StartsWith("/"))
                        {
                            item.url = item.url.Substring(1);
                        }
                        // A slash is added between domain and path only when UiDomain lacks a
                        // trailing one.
                        if (_baseConfig.UiDomain.EndsWith("/"))
                        {
                            item.url = _baseConfig.UiDomain + item.url;
                        }
                        else
                        {
                            item.url = _baseConfig.UiDomain + "/" + item.url;
                        }
                    }
                }
            }

            // A page whose parent is not yet on this database is rejected before anything is
            // written, so parent pages must be published first.
            if (model.parentId.HasValue && _publishService.GetPageByID(model.parentId.Value).Success == false)
            {
                result.error = BLL.Constant.Messages.PublishNotConfirmedParent;
                return result;
            }

            // Whether the page already exists here decides below between an UPDATE and an identity
            // insert.
            var data = _publishService.GetPageByID(model.id);
            var scriptPage = new SqlScript();

            // Sayfa tipi hedefte yoksa paketteki alanlarıyla oluştur.
            if (!_publishService.GetPageType(model.typeId).Success)
            {
                scriptPage.AddWithIdentityInsert("[dbo].[PGT_PAGE_TYPE]", PageTypeModel.AddPageTypeQuery(model.typeModel));
            }

            if (data.Success)
            {
                scriptPage.Add(PageModel.UpdatePageQuery(model));
            }
            else
            {
                scriptPage.AddWithIdentityInsert("[dbo].[PAG_PAGE]", PageModel.AddPageQuery(model));
            }

            if (!scriptPage.IsEmpty)
            {
                // The modify-date update is appended last, so after an insert the row already
                // exists when it runs. The page type, page and date statements run together in one
                // synchronous Command call.
                scriptPage.Add($"UPDATE [dbo].[PAG_PAGE] SET [PAG_ModifyDate] = GETDATE() WHERE [PAG_ID] = {model.id};");
                var commandResult = _publishService.Command(scriptPage);
                result.status = commandResult.Success;
                result.error = commandResult.Success ? "" : $"Sayfa veritabanına yazılamadı: {commandResult.Message}";
                if (!commandResult.Success)
                {
                    _logger.LogError("SyncPage: sayfa kaydı yazılamadı. PageId: {PageId}, Hata: {Error}", model.id, commandResult.Message);
                }
            }

        }
        catch (Exception ex)
        {
            // model may be null when the exception is logged, hence model?.id.
            _logger.LogError(ex, "SyncPage: beklenmeyen hata. PageId: {PageId}", model?.id);
            result.status = false;
            result.error = $"Sayfa yayınlanırken beklenmeyen bir hata oluştu: {ex.GetBaseException().Message}";
        }

        if (model != null)
        {
            // The outcome, including failures, goes to ApplySiblingSync together with the page id.
            ApplySiblingSync(result, model.isPublishPackage, () => model.isPublishPackage = false, "/publish/syncpage", model, "Sayfa", model.id);
        }
        return result;
    }

    /// <summary>
    /// Bir üst sayfa altındaki sayfaların sıralama yayını.
    /// Üst sayfa hedefte yoksa reddedilir.
    /// </summary>
    [Authorize]
    [HttpPost("syncpageorder")]
    public SyncResult<object> SyncPageOrder(PageOrderModel model)
    {
        var result = new SyncResult<object>
        {
            status = false
        };
        try
        {
            // A null model or an empty items list is rejected before any parent lookup, and a null
            // model also skips ApplySiblingSync.
            if (model?.items == null || !model.items.Any())
            {
                result.error = "Sıralama verisi boş geldi, paket içeriği okunamadı.";
                return result;
            }

            // The same parent rule applies as in page sync: a given parent must already exist on
            // this database.
            if (model.parentId.HasValue && _publishService.GetPageByID(model.parentId.Value).Success == false)
            {
                result.error = BLL.Constant.Messages.PublishNotConfirmedParent;
                return result;
            }

            // The whole ordering is written by the single script returned from UpdateOrderQuery.
            var commandResult = _publishService.Command(model.UpdateOrderQuery());
            result.status = commandResult.Success;
            result.error = commandResult.Success ? "" : $"Sıralama veritabanına yazılamadı: {commandResult.Message}";
            if (!commandResult.Success)
            {
                _logger.LogError("SyncPageOrder: sıralama yazılamadı. ParentId: {ParentId}, Hata: {Error}", model.parentId, commandResult.Message);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SyncPageOrder: beklenmeyen hata. ParentId: {ParentId}", model?.parentId);
            result.status = false;
            result.error = $"Sıralama yayınlanırken beklenmeyen bir hata oluştu: {ex.GetBaseException().Message}";
        }

        if (model != null)
        {
            // Here the parent id, which may be null, is passed as the identifier for
            // ApplySiblingSync.
            ApplySiblingSync(result, model.isPublishPackage, () => model.isPublishPackage = false, "/publish/syncpageorder", model, "Sıralama", model.parentId);
        }
        return result;
    }

    [HttpGet("SyncPageForPassivePcom")]
    [Authorize]
    public async Task<SyncResult<object>> SyncPageForPassivePcom(int id = 0, int userid = 0, bool userCheck = true)
    {

        var result = new SyncResult<object> { status = false };
        var token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
        // With userCheck false the token is not decoded and no permission check runs.
        if (userCheck)
        {
            var handler = new JwtSecurityTokenHandler();
            var jwtSecurityToken = handler.ReadJwtToken(token);
            var email = jwtSecurityToken.Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(email);
            if (!user.USR_UsePublish)
            {
                var userIp = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(user.USR_ID.ToString(), "PAG_PAGE", "PUBLISH", id, false, Enums.LogType.TryPublish, userIp, null, new { Message = "Yayın izni yok" });

                result = await SendAdminNotificationForPublish(id, user, PublishType.Page, "");
                return result;
            }

        }

        // The request stops with a plain false result only when both id and userid are 0. An id of
        // 0 with a non-zero userid continues to the page lookup.
        if (id.Equals(0) && userid.Equals(0)) return result;
        // Existence is checked through _publishService, but the forwarded model is built from
        // _pageService with the same id.
        var data = _publishService.GetPageByID(id).Data;
        if (data != null)
        {
            var model = new PageModel(_pageService.GetById(id, false, false, false).Data);
            var nextCmsUrl = Servers.NextCmsUrl;
            if (!string.IsNullOrEmpty(nextCmsUrl))
            {
                // Unlike SyncPage, the route is always joined with a leading "/" and no Publish
                // log entry is written.
                string apiResult = HttpPostClient(nextCmsUrl + "/publish/SyncPageForPassivePcom", model, token, "", "", "");
                if (!string.IsNullOrEmpty(apiResult))
                {
                    result = ParseSyncResult(apiResult, Servers.NextCmsUrl);
                }
            }
        }
        return result;
    }


    [HttpPost("SyncPageForPassivePcom")]
    [Authorize]
    public async Task<SyncResult<object>> SyncPageForPassivePcom(PageModel model)
    {

        var result = new SyncResult<object> { status = false };
        // A null model or an id of 0 returns immediately, before any lookup.
        if (model == null || model.id.Equals(0))
        {
            result.error = "Page is null";
            return result;
        }

        if (model.parentId != null)
        {
            // The parent page must already be present on this database, as in SyncPage.
            if ((await _publishService.GetPageByIdAsync(model.parentId.Value)).Data == null)
            {
                result.error = BLL.Constant.Messages.PublishNotConfirmedParent;
                return result;
            }
        }

        try
        {
            // The page itself is not copied; only its components are set to PCOM_Status 0. If the
            // page is not found here, data.Data is null, building the statement throws, and the
            // catch returns the error text.
            var data = await _publishService.GetPageByIdAsync(model.id);
            // Sayfalar birleştirildiği için her iki tarafta aynı
            // page id olacağı için yeni sayfa oluşturmaya gerek yok.
            var scriptPage = SqlScript.From($"UPDATE [dbo].[PCOM_PAGE_COMPONENT] SET [PCOM_Status] = 0 WHERE [PCOM_PageID] = {data.Data.PAG_ID};");

            // The single UPDATE's success alone decides status, and a failure message is appended
            // to the returned error.
            var op = await _publishService.CommandAsync(scriptPage);
            result.status = op.Success;
            result.error = op.Success ? "" : "Sayfanın bileşenleri pasife alınamadı: " + op.Message;

        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "SyncPageForPassivePcom: beklenmeyen hata. PageId: {PageId}", model.id);
            result.status = false;
            result.error = $"Sayfanın bileşenleri pasife alınamadı: {ex.GetBaseException().Message}";
        }
        return result;

    }


    [Authorize]
    [HttpGet("syncpcom")]
    public async Task<SyncResult<object>> SyncPcom(int id = 0, bool userCheck = true, string note = "")
    {
        var result = new SyncResult<object> { status = false };
        var token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
        // When the permission flag is off, the admin notification result is returned. Unlike the
        // page handlers, no TryPublish log entry is written here.
        if (userCheck)
        {
            var handler = new JwtSecurityTokenHandler();
            var jwtSecurityToken = handler.ReadJwtToken(token);
            var email = jwtSecurityToken.Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(email);
            if (!user.USR_UsePublish)
            {
                result = await SendAdminNotificationForPublish(id, user, PublishType.PageComponent, note);
                return result;
            }
        }

        // Components are read through _publishService, and null Data gives ContentNotFound.
        var data = await _publishService.GetPageComponentByIdAsync(id);
        if (data.Data != null)
        {
            var pcomModel = new PcomModel(data.Data);
            // Container bağımlılıkları hedefte de kurulsun diye paket zinciri modele bağlanıyor.
            AttachContainerChain(pcomModel);
            var nextCmsUrl = Servers.NextCmsUrl;
            if (!string.IsNullOrEmpty(nextCmsUrl))
            {
                var url = "";
                if (nextCmsUrl.EndsWith("/"))
                {
                    url = nextCmsUrl + "publish/syncpcom";
                }
                else
                {
                    url = nextCmsUrl + "/publish/syncpcom";
                }
                // URL joining and token forwarding follow SyncPage, but no Publish log entry is
                // written after the reply.
                string apiResult = HttpPostClient(url, pcomModel, token, "", "", "");
                if (!string.IsNullOrEmpty(apiResult))
                {
                    result = ParseSyncResult(apiResult, Servers.NextCmsUrl);
                }
            }
        }
        else
        {
            result.error = BLL.Constant.Messages.ContentNotFound;
        }
        return result;

    }
#pragma warning restore CA1416
}
