/*
 * Rejects, approves and withdraws content packages whose serialized payload is pushed to the next
 * CMS server, and lists and shows packages for review. Every action first resolves the caller from
 * the request token and checks publish rights, then loads the package through the publish service.
 * ApproveAsync handles all three decisions, chosen by input.type, and RejectAll calls it with type
 * 0 for every status-0 package. Approval and withdrawal deserialize PACK_Object into the model for
 * the package type and post it to a type-specific sync endpoint; PACK_Status is persisted only
 * after the remote call reports success. GetPrevPackageList logs into the previous CMS server to
 * read its package list, and GetPackageDetail returns one package only while it is still
 * unapproved.
 */
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos.PFile;
using Entities.Dtos.PMenu;
using Entities.Dtos.PPage;
using Entities.Dtos.PPageOrder;
using Entities.Dtos.PPcom;
using Entities.Dtos.PSetting;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    public partial class PublishController : ControllerBase
    {
        /// <summary>
        /// Rejects every status-0 package in one request. Each package goes through ApproveAsync
        /// with type 0, so the user lookup and approval check run again for each one, and a failure
        /// on one package does not stop the rest. With three pending packages where the second
        /// fails, data becomes { count = 2, pids = [id2] } and success is false. With no pending
        /// packages the loop does nothing and success is true with count 0.
        /// </summary>
        [HttpPost("rejectallpackages")]
        [Authorize("Permissions:552")]
        public async Task<GenericResponse<object>> RejectAll()
        {
            var response = new GenericResponse<object>();
            try
            {
                var userResult = await _authManager.GetUserIdFromTokenAsync(Request);
                // CheckPublishApproval yields null when the user may approve and an error text
                // otherwise. A failed token lookup is folded into the same error path, so both
                // cases return before any package is read.
                var approvalError = userResult.success ? CheckPublishApproval(userResult.data) : "Kullanıcı bulunamadı";
                if (approvalError != null)
                {
                    response.message = approvalError;
                    return response;
                }

                // Status 0 is the unapproved state. ApproveAsync writes -1 on rejection and 1 on
                // approval, and puts a withdrawn package back to 0.
                var packageResult = await _publishService.GetPackageListByStatusAsync(0);
                if (!packageResult.Success)
                {
                    response.message = packageResult.Message;
                    return response;
                }

                var rejectedIds = new List<int>();
                var errorIds = new List<int>();
                foreach (var pack in packageResult.Data)
                {
                    // Type 0 reuses the full rejection path of the approve endpoint, including the
                    // rights check and the status write, rather than updating the package
                    // directly.
                    var result = await ApproveAsync(new ApproveInput { id = pack.PACK_ID, type = 0 });
                    if (result.success)
                    {
                        rejectedIds.Add(pack.PACK_ID);
                    }
                    else
                    {
                        errorIds.Add(pack.PACK_ID);
                        // Only the last failure's message survives, because each failing package
                        // overwrites it; the IDs of all failures are kept in errorIds.
                        response.message = result.message;
                    }
                }

                // Success means every package was rejected; one failure makes the whole call
                // report failure even though the others were already persisted.
                response.success = !errorIds.Any();
                // count gives the number of successful rejections, while pids lists the package
                // IDs that could not be rejected rather than the rejected ones.
                response.data = new { count = rejectedIds.Count, pids = errorIds };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/RejectAll");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        /// <summary>
        /// One endpoint serves reject (type 0), withdraw (type -1) and approve (type 1). The logic
        /// sits in ApproveAsync so RejectAll can call it without going through routing.
        /// </summary>
        [HttpPost("approve")]
        [Authorize("Permissions:552")]
        public async Task<GenericResponse<SyncResult<object>>> Approve(ApproveInput input)
        {
            return await ApproveAsync(input);
        }

        /// <summary>
        /// Loads the package, repairs its page link if needed, then branches on input.type. Reject
        /// changes only the local status. Withdraw re-publishes the last approved payload for the
        /// same target, or the current payload with status 0 when none exists. Approve publishes
        /// the current payload. The local status is written only after the remote sync succeeds, so
        /// a failed sync leaves the package as it was. data starts with status false, so any branch
        /// that never assigns it reports failure.
        /// </summary>
        private async Task<GenericResponse<SyncResult<object>>> ApproveAsync(ApproveInput input)
        {
            var response = new GenericResponse<SyncResult<object>>();
            SyncResult<object> data = new() { status = false };
            try
            {
                var loggedInUser = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!loggedInUser.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }

                // The full user record is needed later for USR_ID, both to stamp the approver and
                // to attribute the version snapshot.
                var getCurrentUser = _userService.GetById(loggedInUser.data);
                var approvalError = CheckPublishApproval(loggedInUser.data);
                if (approvalError != null)
                {
                    response.message = approvalError;
                    response.data = new SyncResult<object> { status = false, error = approvalError };
                    return response;
                }

                var packageResult = await _publishService.GetPackageByIdAsync(input.id);
                // A failed service call and a missing package give the same message, so the caller
                // cannot tell them apart.
                if (!packageResult.Success || packageResult.Data == null)
                {
                    response.message = "Paket bulunamadı!";
                    return response;
                }

                var pack = packageResult.Data;

                // Eski sayfa-yayın paketlerinde PACK_PageID null olabiliyordu; ≤0 için yerinde doldurup
                // geri yaz ki hem aşağıdaki zincir kontrolü hem de listede doğru sayfa görünsün.
                if (IsPageBoundPackage(pack.PACK_Type) && !(pack.PACK_PageID > 0))
                {
                    // ResolvePackagePageId may return no value; the package is then left unchanged
                    // and later page-based steps see no page. The result of this write is not
                    // checked, and the in-memory page ID is used for the rest of the call either
                    // way.
                    var resolvedPageId = ResolvePackagePageId(pack);
                    if (resolvedPageId.HasValue)
                    {
                        pack.PACK_PageID = resolvedPageId;
                        await _publishService.UpdatePackageAsync(pack);
                    }
                }

                // The target CMS address and sync credentials are read once here and shared by
                // every reject, withdraw and approve branch below.
                var publishusername = Servers.NextCmsUsername;
                var publishpassword = Servers.NextCmsPassword;
                string nextServer = Servers.NextCmsUrl;

                // type 0 = Red, type -1 = Geri Çek, type 1 = Onayla
                if (input.type == 0)
                {
                    // Rejection never contacts the target server. It only marks the package -1,
                    // which takes it out of the status-0 set used by RejectAll and
                    // GetPackageDetail.
                    pack.PACK_Status = -1;
                    var updateResult = await _publishService.UpdatePackageAsync(pack);
                    if (!updateResult.Success)
                    {
                        // Includes the package ID, e.g. "Paket #42 reddedilemedi: <service
                        // message>", so a bulk rejection can show which package failed.
                        var failMessage = $"Paket #{pack.PACK_ID} reddedilemedi: {updateResult.Message}";
                        response.message = failMessage;
                        response.data = new SyncResult<object> { status = false, error = failMessage };
                        return response;
                    }

                    data.status = true;
                    data.data = "Paket red edildi.";
                    response.success = true;
                    response.data = data;
                    return response;
                }
                else if (input.type == -1)
                {
                    // GERİ ÇEK: Yayınlanmış bileşeni / paketi çek
                    if (pack.PACK_Type == 1)
                    {
                        // Sayfa paketi geri çekildiyse:
                        // 1. Son onaylı versiyon var mı bak (Veritabanından)
                        // 2. Varsa JSON verisini at, yoksa versiyon yoktur, sayfayı çekmek için status = 0 olan bir JSON oluştur.
                        
                        var prevPackData = (await _publishService.GetLastApprovedPackageByPageIdAsync(pack.PACK_PageID.GetValueOrDefault(), pack.PACK_ID)).Data;
                        PageModel updatedPack;

                        // The search for an earlier approved package excludes the current package
                        // ID, and a null PACK_PageID is searched as page 0. If none is found, the
                        // current payload is re-sent with status 0, which the existing note
                        // describes as pulling the page. Otherwise the last approved payload is
                        // re-sent to restore that version on the target.
                        if (prevPackData == null)
                        {
                            updatedPack = JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object);
                            updatedPack.status = 0;
                            prevPackData = new Package(pack);
                            prevPackData.PACK_Object = JsonConvert.SerializeObject(updatedPack);
                        }
                        else
                        {
                            updatedPack = JsonConvert.DeserializeObject<PageModel>(prevPackData.PACK_Object);
                        }

                        // The raw reply is turned into a SyncResult by ParseSyncResult; its status
                        // decides whether the package is reset to unapproved.
                        var updatedResult = HttpPostClient(nextServer + "/publish/syncpage", updatedPack, publishusername, publishpassword);
                        data = ParseSyncResult(updatedResult, nextServer);

                        if (data.status)
                        {
                            pack.PACK_ApproveUserID = null;
                            pack.PACK_ApproveDate = null;
                            pack.PACK_Status = 0;
                            data.data = "Paket geri çekildi ve onaysız hale getirildi.";
                            await _publishService.UpdatePackageAsync(pack);
                        }
                    }
                    else if (pack.PACK_Type == 2)
                    {
                        // Menu, file, setting and component withdrawals follow the same pattern as
                        // the page branch. Each is keyed by its own target ID, and a missing ID is
                        // searched as 0.
                        var prevPackData = (await _publishService.GetLastApprovedPackageByMenuIdAsync(pack.PACK_MenuID.GetValueOrDefault(), pack.PACK_ID)).Data;
                        MenuModel updatedPack;

                        if (prevPackData == null)
                        {
                            updatedPack = JsonConvert.DeserializeObject<MenuModel>(pack.PACK_Object);
                            updatedPack.status = 0;
                            prevPackData = new Package(pack);
                            prevPackData.PACK_Object = JsonConvert.SerializeObject(updatedPack);
                        }
                        else
                        {
                            updatedPack = JsonConvert.DeserializeObject<MenuModel>(prevPackData.PACK_Object);
                        }
                        var updateResult = HttpPostClient(nextServer + "/publish/syncMenu", updatedPack, publishusername, publishpassword);
                        data = ParseSyncResult(updateResult, nextServer);
                    }
                    else if (pack.PACK_Type == 3)
                    {
                        var prevPackData = (await _publishService.GetLastApprovedPackageByFileIdAsync(pack.PACK_FileID.GetValueOrDefault(), pack.PACK_ID)).Data;
                        FileModel updatedPack;

                        if (prevPackData == null)
                        {
                            updatedPack = JsonConvert.DeserializeObject<FileModel>(pack.PACK_Object);
                            updatedPack.status = 0;
                            prevPackData = new Package(pack);
                            prevPackData.PACK_Object = JsonConvert.SerializeObject(updatedPack);
                        }
                        else
                        {
                            updatedPack = JsonConvert.DeserializeObject<FileModel>(prevPackData.PACK_Object);
                        }

                        // File packages go through PostFilePackage, which returns a SyncResult
                        // directly instead of a raw reply to parse.
                        data = PostFilePackage(nextServer, updatedPack);
                    }
                    else if (pack.PACK_Type == 4)
                    {
                        var prevPackData = (await _publishService.GetLastApprovedPackageBySettingIdAsync(pack.PACK_SettingID.GetValueOrDefault(), pack.PACK_ID)).Data;
                        SettingModel updatedPack;

                        if (prevPackData == null)
                        {
                            updatedPack = JsonConvert.DeserializeObject<SettingModel>(pack.PACK_Object);
                            updatedPack.status = 0;
                            prevPackData = new Package(pack);
                            prevPackData.PACK_Object = JsonConvert.SerializeObject(updatedPack);
                        }
                        else
                        {
                            updatedPack = JsonConvert.DeserializeObject<SettingModel>(prevPackData.PACK_Object);
                        }

                        var updateResult = HttpPostClient(nextServer + "/publish/syncsetting", updatedPack, publishusername, publishpassword);
                        data = ParseSyncResult(updateResult, nextServer);
                    }
                    else if (pack.PACK_Type == 5)
                    {
                        var prevPackData = (await _publishService.GetLastApprovedPackageByPcomIdAsync(pack.PACK_PcomID.GetValueOrDefault(), pack.PACK_ID)).Data;
                        PcomModel updatedPack;

                        if (prevPackData == null)
                        {
                            updatedPack = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object);
                            updatedPack.status = 0;
                            prevPackData = new Package(pack);
                            prevPackData.PACK_Object = JsonConvert.SerializeObject(updatedPack);
                        }
                        else
                        {
                            updatedPack = JsonConvert.DeserializeObject<PcomModel>(prevPackData.PACK_Object);
                        }

                        // Both withdrawal and approval run AttachContainerChain on a component
                        // payload before posting it to the component sync endpoint.
                        AttachContainerChain(updatedPack);

                        var updateResult = HttpPostClient(nextServer + "/publish/syncpcom", updatedPack, publishusername, publishpassword);
                        data = ParseSyncResult(updateResult, nextServer);
                    }
                    else if (pack.PACK_Type == 7)
                    {
                        // Page-order and container packages cannot be withdrawn. Only an error
                        // text is set and data.status keeps its initial false, so nothing is reset
                        // and the response reports failure with this guidance.
                        data.error = "Sıralama paketi geri çekilemez. Sıralamayı CMS'te düzeltip yeni bir sıralama paketi gönderin.";
                    }
                    else if (pack.PACK_Type == 6)
                    {
                        data.error = "Container paketi geri çekilemez. Container'ı CMS'te düzeltip yeni bir container paketi gönderin.";
                    }

                    // Covers every withdrawal the target accepted. The approver and date are
                    // cleared and the status returns to 0, so the package shows again as
                    // unapproved and can be approved or rejected later. An unlisted PACK_Type
                    // leaves data.status false and returns with no error text.
                    if (data.status)
                    {
                        pack.PACK_ApproveUserID = null;
                        pack.PACK_ApproveDate = null;
                        pack.PACK_Status = 0;
                        data.data = "Paket geri çekildi ve onaysız hale getirildi.";
                        await _publishService.UpdatePackageAsync(pack);
                    }

                    response.success = data.status;
                    response.data = data;
                    return response;
                }
                else if (input.type == 1)
                {
                    // Component and container packages must pass the page-approval check before
                    // anything is sent. A non-null message aborts the approval with no remote call
                    // and no status change.
                    if (pack.PACK_Type == 5 || pack.PACK_Type == 6)
                    {
                        var pageApprovalError = await CheckPageApprovedForPackageAsync(pack);
                        if (pageApprovalError != null)
                        {
                            response.message = pageApprovalError;
                            response.data = new SyncResult<object> { status = false, error = pageApprovalError };
                            return response;
                        }
                    }

                    if (pack.PACK_Type == 1)
                    {
                        // isPublishPackage is set on page, menu, file, component and page-order
                        // payloads; setting and container payloads are sent exactly as stored.
                        var pageData = JsonConvert.DeserializeObject<PageModel>(pack.PACK_Object);
                        pageData.isPublishPackage = true;
                        var result = HttpPostClient(nextServer + "/publish/syncpage", pageData, publishusername, publishpassword);
                        data = ParseSyncResult(result, nextServer);
                    }
                    else if (pack.PACK_Type == 2)
                    {
                        var menuData = JsonConvert.DeserializeObject<MenuModel>(pack.PACK_Object);
                        menuData.isPublishPackage = true;
                        var result = HttpPostClient(nextServer + "/publish/syncMenu", menuData, publishusername, publishpassword);
                        data = ParseSyncResult(result, nextServer);
                    }
                    else if (pack.PACK_Type == 3)
                    {
                        var fileData = JsonConvert.DeserializeObject<FileModel>(pack.PACK_Object);
                        fileData.isPublishPackage = true;
                        data = PostFilePackage(nextServer, fileData);
                    }
                    else if (pack.PACK_Type == 4)
                    {
                        var settingData = JsonConvert.DeserializeObject<SettingModel>(pack.PACK_Object);
                        var result = HttpPostClient(nextServer + "/publish/syncsetting", settingData, publishusername, publishpassword);
                        data = ParseSyncResult(result, nextServer);
                    }
                    else if (pack.PACK_Type == 5) // PcomPackage
                    {
                        var pcomData = JsonConvert.DeserializeObject<PcomModel>(pack.PACK_Object);
                        pcomData.isPublishPackage = true;
                        AttachContainerChain(pcomData);
                        var result = HttpPostClient(nextServer + "/publish/syncpcom", pcomData, publishusername, publishpassword);
                        data = ParseSyncResult(result, nextServer);
                    }
                    else if (pack.PACK_Type == 6) // ContainerPackage
                    {
                        // Container payloads use their own model and sync endpoint and get no
                        // container-chain step, unlike component payloads.
                        var contData = JsonConvert.DeserializeObject<PContainerModel>(pack.PACK_Object);
                        var result = HttpPostClient(nextServer + "/publish/synccontainer", contData, publishusername, publishpassword);
                        data = ParseSyncResult(result, nextServer);
                    }
                    else if (pack.PACK_Type == 7) // PageOrder
                    {
                        var orderData = JsonConvert.DeserializeObject<PageOrderModel>(pack.PACK_Object);
                        orderData.isPublishPackage = true;
                        var result = HttpPostClient(nextServer + "/publish/syncpageorder", orderData, publishusername, publishpassword);
                        data = ParseSyncResult(result, nextServer);
                    }

                    // All local bookkeeping below runs only after a successful remote sync.
                    if (data.status)
                    {
                        if (pack.PACK_Type == 1 && pack.PACK_PageID.HasValue)
                        {
                            // For page packages the page record is also marked PAG_PublishStatus
                            // 1. If the page cannot be loaded, this step is skipped without error
                            // and the approval still goes ahead.
                            var pageResult = _pageService.GetById(pack.PACK_PageID.Value, false, false, false);
                            if (pageResult.Success)
                            {
                                var page = pageResult.Data;
                                page.PAG_PublishStatus = 1;
                                _pageService.Update(page);
                            }
                        }

                        // The approver is the caller resolved from the token. DateTime.Now stores
                        // server local time, not UTC.
                        pack.PACK_ApproveUserID = getCurrentUser.Data.USR_ID;
                        pack.PACK_ApproveDate = DateTime.Now;
                        pack.PACK_Status = 1;
                        data.data = "Paket başarıyla onaylandı.";

                        // KRİTİK: Yayın başarılı oldu ama paket durumu güncellenemiyorsa kullanıcıya bildir.
                        var updateResult = await _publishService.UpdatePackageAsync(pack);
                        if (!updateResult.Success)
                        {
                            _logger.LogError(
                                "Paket yayınlandı ancak durum güncellenemedi. PackageId: {PackageId}, Hata: {Error}",
                                pack.PACK_ID, updateResult.Message);
                            // For example "Paket #42 yayına yazıldı ancak paket durumu
                            // güncellenemedi: <message>". The database keeps the old status while
                            // the content is already on the target.
                            var statusError = $"Paket #{pack.PACK_ID} yayına yazıldı ancak paket durumu güncellenemedi: {updateResult.Message}";
                            response.message = statusError;
                            response.data = new SyncResult<object> { status = false, error = statusError };
                            return response;
                        }

                        // Yayın tarihçesi: sayfa yayından onaylandığında sayfanın o anki halini
                        // version tablosuna snapshot olarak al.
                        // Hata olsa bile publish akışı kırılmaz; sadece log atılır.
                        try
                        {
                            // Only page, component and container approvals produce a page
                            // snapshot. Menu, file, setting and page-order approvals skip it
                            // because snapshotPageId stays null.
                            int? snapshotPageId = null;
                            if (pack.PACK_Type == 1 || pack.PACK_Type == 5 || pack.PACK_Type == 6)
                            {
                                snapshotPageId = pack.PACK_PageID;
                                // Yalnızca Container paketi (type 6) için fallback: eski container paketlerinde
                                // PACK_PageID populate edilmemiş olabiliyordu, container'ın kendi sayfasını bul.
                                if (snapshotPageId == null && pack.PACK_Type == 6 && pack.PACK_ContainerID != null)
                                {
                                    var containerResult = _containerService.GetById(pack.PACK_ContainerID.Value);
                                    if (containerResult.Success)
                                        snapshotPageId = containerResult.Data.CON_PageID;
                                }
                                // PCOM paketi (5): aynı defansif fallback, bileşenin kendi sayfasını bul.
                                if (snapshotPageId == null && pack.PACK_Type == 5 && pack.PACK_PcomID != null)
                                {
                                    var pcomResult = _pageComponentService.GetById(pack.PACK_PcomID.Value);
                                    if (pcomResult.Success)
                                        snapshotPageId = pcomResult.Data.PCOM_PageID;
                                }
                            }
                            if (snapshotPageId != null)
                            {
                                // The snapshot is recorded as a Deploy action on the page,
                                // credited to the approver, with the package note attached.
                                await _versionService.CreateVersionAsync(
                                    objectType: VersionObjectType.Page,
                                    objectId: snapshotPageId.Value,
                                    actionType: VersionAction.Deploy,
                                    createdById: getCurrentUser.Data.USR_ID,
                                    note: pack.PACK_Note);
                            }
                        }
                        catch (Exception snapEx)
                        {
                            _logger.LogError(snapEx,
                                "Yayın versiyon snapshot alınırken hata oluştu. PackageId: {PackageId}",
                                pack.PACK_ID);
                        }
                    }

                    // Reached when the remote sync failed, including when no type branch matched
                    // and data kept its initial status.
                    if (!data.status)
                    {
                        // Falls back to a fixed text when the target gave no reason, so the error
                        // never ends with an empty reason.
                        var missingError = string.IsNullOrWhiteSpace(data.error)
                            ? "hedef sunucu hata mesajı döndürmedi"
                            : data.error;
                        _logger.LogError(
                            "Paket onayı başarısız: hedef sunucu hata döndü. PackageId: {PackageId}, Tip: {PackType}, NextServer: {NextServer}, Hata: {Error}",
                            pack.PACK_ID, pack.PACK_Type, nextServer, missingError);
                        // The message carries the ID and type label, e.g. "Paket #42 (<label>)
                        // yayınlanamadı: <reason>". It is then passed through
                        // AppendMissingParentHint, whose returned text becomes the error.
                        data.error = AppendMissingParentHint(pack,
                            $"Paket #{pack.PACK_ID} ({PackTypeLabel(pack.PACK_Type)}) yayınlanamadı: {missingError}");
                    }

                    response.success = data.status;
                    response.data = data;
                    return response;
                }
                // Any input.type other than 0, -1 or 1 ends here with data.status false and no
                // message.
                response.data = data;
                return response;
            }
            catch (Exception ex)
            {
                // input?.id stops the handler from failing again when input itself is null.
                // GetBaseException gives the innermost exception, so a wrapped error shows its
                // root cause.
                _logger.LogError(ex, "Error in Publish/Approve. PackageId: {PackageId}", input?.id);
                response.message = $"Paket #{input?.id} onaylanırken beklenmeyen bir hata oluştu: {ex.GetBaseException().Message}";
                response.data = new SyncResult<object> { status = false, error = response.message };
                return response;
            }
        }

        /// <summary>
        /// Reads the package list held by the previous CMS server. The method logs in there with
        /// the sync credentials, takes the token from the login reply and uses it to fetch
        /// /publish/list. The server's own response envelope is unwrapped and its data returned.
        /// </summary>
        [HttpGet("getprevpacklist")]
        [Authorize]
        public async Task<GenericResponse<PublishList>> GetPrevPackageList([FromQuery] int status = 0)
        {
            var response = new GenericResponse<PublishList>();
            PublishList packageItems = new PublishList();
            try
            {
                var userResult = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userResult.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                var user = _userService.GetById(userResult.data);
                // Only users with USR_UsePublish may see the list; others get the access-denied
                // message.
                if (user == null || !user.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }
                string site = _baseConfig.PrevCMSUrl;

                var responseString = "";
                LoginResponse loginResponse = new LoginResponse();
                StringContent stringContent = null;
                stringContent = new StringContent(JsonConvert.SerializeObject(new
                {
                    username = Servers.NextCmsUsername,
                    password = Servers.NextCmsPassword,
                    altkey = ""
                }), Encoding.UTF8, "application/json");
                // The factory client is used only for the login. The list request goes through
                // HttpGetClient with the token obtained here.
                using (var client = _clientFactory.CreateClient())
                {
                    var responseMessage = await client.PostAsync($"{site}/auth/sync-login", stringContent);
                    var jsonString = await responseMessage.Content.ReadAsStringAsync();
                    loginResponse = JsonConvert.DeserializeObject<LoginResponse>(jsonString);
                    // A login reply without Data throws at this point and is reported through the
                    // catch as the generic error.
                    responseString = loginResponse.Data.Token;
                }

                var prevPackList = HttpGetClient(site + "/publish/list", responseString);
                // An empty list reply still counts as success, returning an empty PublishList
                // whose status is left unset.
                if (!string.IsNullOrEmpty(prevPackList))
                {
                    packageItems = JsonConvert.DeserializeObject<GenericResponse<PublishList>>(prevPackList)?.data;
                    packageItems.status = true;
                }
                response.success = true;
                response.data = packageItems;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/GetPrevPackageList");
                response.message = "Bir hata oluştu";
            }
            return response;
        }

        /// <summary>
        /// Returns one package for review, but only while its status is 0. Approved, rejected and
        /// missing packages all get the same not-found message.
        /// </summary>
        [HttpGet("getpackdetail")]
        [Authorize]
        public async Task<GenericResponse<PackageDetail>> GetPackageDetail([FromQuery] int packID)
        {
            var response = new GenericResponse<PackageDetail>();
            PackageDetail packageDetail = new PackageDetail();
            try
            {
                var userResult = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!userResult.success)
                {
                    response.message = "Kullanıcı bulunamadı";
                    return response;
                }
                var user = _userService.GetById(userResult.data);
                // Access is refused only when the user is limited to a page list (USR_Pages
                // non-empty), is not USR_Type 2 and lacks USR_UsePublish. Any one of those
                // exemptions lets the request through.
                if (!string.IsNullOrEmpty(user?.Data.USR_Pages) && user.Data.USR_Type != 2 && !user.Data.USR_UsePublish)
                {
                    response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz";
                    return response;
                }

                var packageResult = await _publishService.GetPackageByIdAsync(packID);
                // The status filter means withdrawn packages become viewable again, because
                // withdrawal resets them to 0.
                if (!packageResult.Success || packageResult.Data == null || packageResult.Data.PACK_Status != 0)
                {
                    response.message = "Paket bulunamadı!";
                    return response;
                }

                packageDetail.status = true;
                packageDetail.package = packageResult.Data;
                response.success = true;
                response.data = packageDetail;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Publish/GetPackageDetail");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
    }
}
