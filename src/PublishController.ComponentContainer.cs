/*
 * Publishes page components and containers between servers. The GET endpoints work on the sending
 * side: they forward a container model or a page request to the next server over HTTP with the
 * caller's bearer token. The POST endpoints work on the receiving side: they rewrite the local
 * component and container tables from the model they receive. SyncPcom removes the stored page
 * component subtree and, when the component is active, queues inserts for missing containers,
 * missing components and the page component tree, then runs everything as one command. GET callers
 * whose user lacks publish permission get an admin notification instead of a publish, and
 * SyncAllPage merges the results of several publish steps into one result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos.PPcom;
using Dashboard.Backend.DAL.Enums;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    public partial class PublishController : ControllerBase
    {
        /// <summary>
        /// Receiving endpoint for a page component package. The result starts as failed, so each
        /// early return below reports failure with only its error text set.
        /// </summary>
        [Authorize]
        [HttpPost("syncpcom")]
        public async Task<SyncResult<object>> SyncPcom(PcomModel pcom)
        {
            var result = new SyncResult<object> { status=false};
            if (pcom == null)
            {
                result.error = "Bileşen verisi boş geldi, paket içeriği okunamadı.";
                return result;
            }

            // The target page must already exist here; otherwise nothing is deleted or written and
            // the "page not confirmed" message is returned.
            var page = await _publishService.GetPageByIdAsync(pcom.pageId);
            if (!page.Success)
            {
                result.error = Messages.PublishNotConfirmedPage;
                return result;
            }

            try
            {
                // Yeni paketteki container zincirini mevcutlarla birleştir: indirilmiş paket
                // yalnızca ilgili çocuğun zincirini (kök container dahil) taşıyabiliyor; başka bir
                // dalın container kaydı yayında yoksa aşağıdaki doğrulama bu bileşeni yüzünden yayını
                // kilitliyor. Zaten yayında olan, paket ile çakışmayan kayıtlar korunur.
                // gerekli olan container kayıtları yayında var mı kontrol et
                // yayında yok ama bu requestte gelmiş olabilir, o zaman öncesinde tamamını görmek lazım
                var insertNewContainer = new SqlScript();
                // Containers are checked only for an active component (status above zero); an
                // inactive one is just deleted further down.
                if (pcom.status > 0)
                {
                    var missingContainerIds = new System.Collections.Generic.List<int>();

                    // Drops null entries and non-positive ids, and keeps the first model for each
                    // id, so ids [5, 5, 0, 7] become [5, 7] before any insert is queued.
                    var containers = (pcom.containerModels ?? new System.Collections.Generic.List<PContainerModel>())
                        .Where(c => c != null && c.Id > 0)
                        .GroupBy(c => c.Id)
                        .Select(g => g.First())
                        .ToList();

                    foreach (var container in containers)
                    {
                        // ContainerAdd queues an insert only for containers not stored locally;
                        // the list passed here is a throwaway because this method does not track
                        // added container ids.
                        ContainerAdd(container, new System.Collections.Generic.List<int>(), insertNewContainer);
                    }

                    // bu request ile yayına alınacak olan container ids 
                    var activeContainerIds = new System.Collections.Generic.List<int>();
                    // Gathers the container id of the component and of every nested subcomponent,
                    // without duplicates.
                    CollectPcomContainerIds(pcom, activeContainerIds);

                    foreach (var containerId in activeContainerIds)
                    {
                        // A container is available if it is stored locally or travels in this
                        // package; for example, active ids [3, 9] with only 3 stored and no
                        // package models give missing [9] and the message "#9".
                        if (_containerService.GetById(containerId)?.Data == null
                            && !containers.Any(c => c.Id == containerId))
                        {
                            missingContainerIds.Add(containerId);
                        }
                    }

                    if (missingContainerIds.Any())
                    {
                        result.error = "Bileşenin bağlı olduğu container yayında bulunamadı (" +
                            string.Join(", ", missingContainerIds.Select(id => "#" + id)) +
                            "). Önce ilgili container paketini onaylayınız.";
                        _logger.LogWarning(
                            "SyncPcom: container yayında yok. PcomId: {PcomId}, ContainerIds: {ContainerIds}",
                            pcom.id, string.Join(",", missingContainerIds));
                        return result;
                    }
                }

                PcomModel.InsertScriptFromPcomModel(null, null, null, null, true, null);

                var deletedScript = new SqlScript(); // mevcut page component ve içerdiği tüm alt componentlerin silinmesi için
                var inserts = new SqlScript(); // indirilen page component, gerekli yükleme scriptlerini içerecek
                var insertNewComp = new SqlScript(); // yeni component, varsa kaydedilecek
                var AddedNewComIds = new System.Collections.Generic.List<int>();
                var downloadErrors = new System.Collections.Generic.List<string>();

                // Queues deletes for the stored component and all its descendants, children before
                // parents, whatever the new status is.
                DeletePcom(pcom.id, deletedScript); // mevcut page component ve içindeki tüm alt componentlerin silinmesi

                // The batch order is deletes first, then container, component and page component
                // inserts, so new page component rows come after the containers and components
                // they were checked against.
                var script = new SqlScript().Add(deletedScript);

                if (pcom.status > 0)
                {
                    script.AddWithIdentityInsert("[dbo].[CON_CONTAINER]", insertNewContainer);
                    // PcomAdd runs between the container and component lines so that insertNewComp
                    // and inserts are filled before they are added to the batch.
                    PcomAdd(pcom, inserts, AddedNewComIds, insertNewComp, downloadErrors);
                    script.AddWithIdentityInsert("[dbo].[COM_COMPONENT]", insertNewComp);
                    script.AddWithIdentityInsert("[dbo].[PCOM_PAGE_COMPONENT]", inserts);
                }

                // An empty batch means nothing was stored and nothing is to be inserted, for
                // example an inactive component never published, and it counts as success.
                if (!script.IsEmpty)
                {
                    // Deletes and inserts go out as a single command; on failure the status
                    // becomes false and the command's message is appended to the error text.
                    var op = await _publishService.CommandAsync(script);
                    result.status = op.Success;
                    result.error = op.Success ? "" : "Bileşen yazılamadı, değişiklik geri alındı: " + op.Message;

                    if (!op.Success)
                    {
                        _logger.LogError("SyncPcom: bileşen kaydı yazılamadı, işlem geri alındı. PcomId: {PcomId}, Hata: {Error}", pcom.id, op.Message);
                    }
                }
                else
                {
                    result.status = true;
                }

                // Yedek script yerine değerlerle yazılmış scriptler oluşturuluyor
                PcomModel.InsertScriptFromPcomModel(pcom, _baseConfig, _proxyConfig, Servers, true, null);

                // Files that could not be downloaded do not fail the publish; they are logged, and
                // when the write succeeded the error field carries them as a warning while the
                // status stays true.
                if (downloadErrors.Any())
                {
                    // İndirilemeyen dosyalar loglanıyor ve admin'e bildiriliyor.
                    _logger.LogWarning(
                        "SyncPcom: bileşen yazıldı ancak {Count} dosya indirilemedi. PcomId: {PcomId}, Dosyalar: {Files}",
                        downloadErrors.Count, pcom.id, string.Join(" | ", downloadErrors));

                    if (result.status)
                    {
                        result.error = $"Bileşen yayınlandı ancak {downloadErrors.Count} dosya kaynak sunucudan indirilemedi: " +
                                       string.Join(" | ", downloadErrors);
                    }
                }

                if (result.status)
                {
                    // The page's modify date is touched only when rows were actually deleted or
                    // inserted; a failure here is logged and does not change the status.
                    if (!deletedScript.IsEmpty || !inserts.IsEmpty)
                    {
                        var pageUpdated = await _publishService.CommandAsync(SqlScript.From($"UPDATE [dbo].[PAG_PAGE] SET [PAG_ModifyDate] = GETDATE() WHERE [PAG_ID] = {pcom.pageId};"));
                        if (!pageUpdated.Success)
                        {
                            _logger.LogWarning("SyncPcom: sayfanın değiştirilme tarihi güncellenemedi. PageId: {PageId}, Hata: {Error}", pcom.pageId, pageUpdated.Message);
                        }
                    }
                }

                // eşleşen kardeş container/sayfa otomatik olarak eşlenmesi denemesi
                var previousUiMessage = result.error;

                // The publish-package flag and a callback that clears it are passed in with the
                // route, model and label so that the sibling sync step can act on this component.
                ApplySiblingSync(result, pcom.isPublishPackage, () => pcom.isPublishPackage = false,
                    "/publish/syncpcom", pcom, "Bileşen", pcom.id);

                // After a successful sibling sync, the earlier message (such as the download
                // warning) is put back, so it is not lost if that step replaced the error text.
                if (result.status && !string.IsNullOrEmpty(previousUiMessage))
                {
                    result.error = previousUiMessage;
                }

                return result;
            }
            catch (Exception ex)
            {
                // Any exception turns into a failed result with the innermost exception's message;
                // the scripts built so far are not run from here.
                _logger.LogError(ex, "SyncPcom: beklenmeyen hata. PcomId: {PcomId}", pcom.id);
                result.error = "Bileşen yayınlanırken beklenmeyen bir hata oluştu, canlıdaki bileşen değiştirilmedi: " + ex.GetBaseException().Message;
                result.status = false;

                // Yedek script yerine değerlerle yazılmış scriptler oluşturuluyor
                PcomModel.InsertScriptFromPcomModel(pcom, _baseConfig, _proxyConfig, Servers, true, null);

                return result;
            }
        }

        /// <summary>
        /// Verilen pcom ağacındaki (komponentler ve alt komponentleri) tüm container id'lerini toplar.
        /// </summary>
        [NonAction]
        private static void CollectPcomContainerIds(PcomModel pcom, System.Collections.Generic.List<int> ids)
        {
            // Walks depth first. Only positive container ids are taken, each once: a component in
            // container 4 with children in 4 and 6 yields [4, 6]. List.Contains keeps the order of
            // first appearance.
            if (pcom == null) return;

            if (pcom.containerId > 0 && !ids.Contains(pcom.containerId))
            {
                ids.Add(pcom.containerId);
            }

            if (pcom.subPcomModels != null)
            {
                foreach (var sub in pcom.subPcomModels)
                {
                    CollectPcomContainerIds(sub, ids);
                }
            }
        }

        /// <summary>
        /// Builds the component's containerModels from locally stored containers, with each
        /// container's ancestors placed before it. The property is set to null rather than to an
        /// empty list when no container is found.
        /// </summary>
        [NonAction]
        private void AttachContainerChain(PcomModel pcom)
        {
            if (pcom == null) return;

            var ids = new System.Collections.Generic.List<int>();
            CollectPcomContainerIds(pcom, ids);

            var chain = new System.Collections.Generic.List<PContainerModel>();
            var visited = new System.Collections.Generic.HashSet<int>();

            foreach (var id in ids)
            {
                AddContainerWithAncestors(id, chain, visited);
            }

            pcom.containerModels = chain.Count > 0 ? chain : null;
        }

        /// <summary>
        /// Container'ı ve üst container'larını (en üstten başlayarak) hedef zincire ekler.
        /// Bu sayede kök container yayında yoksa önce o eklenir, sonra çocuklar gider.
        /// </summary>
        [NonAction]
        private void AddContainerWithAncestors(int containerId, System.Collections.Generic.List<PContainerModel> chain, System.Collections.Generic.HashSet<int> visited)
        {
            // HashSet.Add returns false for an id already seen, so each container is loaded once
            // and a parent loop ends the recursion.
            if (containerId <= 0 || !visited.Add(containerId))
            {
                return;
            }

            // When a container cannot be loaded it is skipped along with its ancestors, because
            // the walk upward starts from the loaded record.
            var container = _publishService.GetPageContainerByID(containerId)?.Data;

            if (container == null)
            {
                return;
            }

            // The parent is added first, recursively, so for 12 → parent 8 → parent 3 the chain
            // becomes 3, 8, 12.
            if (container.CON_ParentID.HasValue && container.CON_ParentID.Value > 0)
            {
                AddContainerWithAncestors(container.CON_ParentID.Value, chain, visited);
            }

            chain.Add(new PContainerModel(container));
        }

        /// <summary>
        /// Queues inserts for one component node and then its subtree, parents before children. The
        /// shared AddedNewComIds list makes a missing component definition queued once even if
        /// several nodes use it. Download failures collect into downloadErrors.
        /// </summary>
        [NonAction]
        private void PcomAdd(PcomModel pcom, SqlScript _inserts, System.Collections.Generic.List<int> AddedNewComIds, SqlScript insertNewComp, System.Collections.Generic.List<string> downloadErrors)
        {
            // Component ekleme
            if (!_componentService.IsExist(pcom.componentId).Success && !AddedNewComIds.Contains(pcom.componentId))
            {
                AddedNewComIds.Add(pcom.componentId);
                insertNewComp.Add((Entities.Dtos.PPcom.ComponentModel.AddComponentQuery(pcom.componentModel)));
            }


            // Page component ekleme
            _inserts.Add(PcomModel.InsertScriptFromPcomModel(pcom, _baseConfig, _proxyConfig, Servers, false, downloadErrors));

            // Recursion uses the same script and lists, so the whole tree ends up in one batch.
            if (pcom.subPcomModels != null && pcom.subPcomModels.Count > 0)
            {
                foreach (var item in pcom.subPcomModels)
                {
                    PcomAdd(item, _inserts, AddedNewComIds, insertNewComp, downloadErrors);
                }
            }
        }

        /// <summary>
        /// Post-order delete: children are queued before their parent, so parent 10 with child 11
        /// and grandchild 12 yields deletes for 12, 11, 10. An id that is not stored adds nothing.
        /// </summary>
        [NonAction]
        private void DeletePcom(int id, SqlScript _deletes)
        {
            var pcom = _pageComponentService.GetById(id);
            if (pcom != null && pcom.Data != null)
            {
                var parentList = _pageComponentService.GetList(t => t.PCOM_ParentID == pcom.Data.PCOM_ID);
                if (parentList != null && parentList.Success)
                {
                    foreach (var item in parentList.Data)
                    {
                        DeletePcom(item.PCOM_ID,_deletes);
                    }
                }

                _deletes.Add(PcomModel.DeleteQueryPCOM_PAGE_COMPONENT(pcom.Data.PCOM_ID));
            }
        }

        /// <summary>
        /// Sending side of a container publish. It optionally checks permission, builds the model
        /// from the local container and posts it to the next server.
        /// </summary>
        [Authorize]
        [HttpGet("synccontainer")]
        public async Task<SyncResult<object>> SyncContainer(int id = 0, bool userCheck = true, string note = "")
        {
            // The status stays false with no error text when no next-server URL is set or the
            // remote call returns nothing.
            var result = new SyncResult<object> { status = false };

            // Gelen token'ı JWT formatına çevirip üzerindeki mail bilgisini alalım
            string token = Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization].ToString().Replace("Bearer ", "");

            // With userCheck false the permission lookup is skipped entirely.
            if (userCheck)
            {
                // Bütün route'lar güvenlik olduğu için dışarıdan bu comut'ı giden istekleri göndericem.
                // Bu yüzden eğer kendi canlı sitemden gelmiyorsa yetki kontrol ediyorum
                var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                var jsonToken = handler.ReadJwtToken(token);
                // First throws when the token carries no email claim, and nothing here catches
                // that.
                var mail = jsonToken.Claims.First(claim => claim.Type == "email").Value;
                var user = _userService.GetByMail(mail);

                // A user without publish permission gets a failed-attempt log entry, and the
                // request becomes an admin notification whose result is returned in place of a
                // publish.
                if (user.USR_UsePublish == false)
                {
                    var ipAddress = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                    _logService.AddLog(
                            user.USR_ID.ToString(),
                            "CON_CONTAINER",
                            "PUBLISH",
                            id,
                            false,
                            Enums.LogType.Publish,
                            ipAddress,
                            new { alert = "Yayın izni yok" },
                            null,
                            null);

                    result = await SendAdminNotificationForPublish(id, user, PublishType.PageComponent, note);
                    return result;
                }
            }

            // Gönderilen container
            var con = _publishService.GetPageContainerByID(id).Data;
            if (con != null)
            {
                var model = new PContainerModel(con);
                var url = this.Servers.NextCmsUrl;

                if (!string.IsNullOrEmpty(url))
                {
                    var urlPath = "";
                    // Joins the base URL and route with exactly one slash: "base/" and "base" both
                    // become "base/publish/synccontainer".
                    if (url.EndsWith("/"))
                    {
                        urlPath = url + "publish/synccontainer";
                    }
                    else
                    {
                        urlPath = url + "/publish/synccontainer";
                    }

                    // The caller's bearer token is forwarded, so the receiving server's
                    // [Authorize] check sees the same identity.
                    var response = HttpPostClient(urlPath, model, token, "", "", "");

                    // Gönderilen yayın talebinin cevabı alındıysa
                    if (!string.IsNullOrEmpty(response))
                    {
                        // The remote reply is parsed into this endpoint's result against the
                        // next-server URL.
                        result = ParseSyncResult(response, this.Servers.NextCmsUrl);
                    }
                }
            }
            else
            {
                // An unknown container id gives the not-found message without any remote call.
                result.error = Messages.ContentNotFound;
            }

            return result;
        }

        /// <summary>
        /// Receiving side of a container publish. It deletes the stored container subtree and
        /// re-inserts the container when it is active.
        /// </summary>
        [Authorize]
        [HttpPost("synccontainer")]
        public async Task<SyncResult<object>> SyncContainer(PContainerModel containerModel)
        {
            var result = new SyncResult<object> { status = false };

            if (containerModel == null)
            {
                result.error = "Container verisi boş geldi, paket içeriği okunamadı.";
                return result;
            }

            // As in SyncPcom, the container's page must already exist here before anything is
            // changed.
            var page = await _publishService.GetPageByIdAsync(containerModel.PageId);
            if (!page.Success)
            {
                result.error = Messages.PublishNotConfirmedPage;
                return result;
            }

            try
            {
                var lastScript = new SqlScript();
                var deletes = new SqlScript();
                var insertNewContainer = new SqlScript();
                var AddedNewComIds = new System.Collections.Generic.List<int>();

                // The delete runs as its own command before the insert, so when the later insert
                // fails the delete has already been applied.
                DeleteContainer(containerModel.Id, deletes);
                if (!deletes.IsEmpty)
                {
                    var deleted = await _publishService.CommandAsync(deletes);
                    if (!deleted.Success)
                    {
                        result.error = "Container silinemedi: " + deleted.Message;
                        return result;
                    }
                }

                // Pasif (status 0 veya altı) container için silme yayından kaldırmadır.
                result.status = true;

                // Status was set to true just above, so an inactive container succeeds once its
                // subtree is removed, and only the insert path can turn it back to false.
                if (containerModel.Status > 0)
                {
                    // Only this container is inserted; its child containers deleted above are not
                    // re-created by this call.
                    ContainerAdd(containerModel, AddedNewComIds, insertNewContainer);
                    lastScript.AddWithIdentityInsert("[dbo].[CON_CONTAINER]", insertNewContainer);

                    if (!lastScript.IsEmpty)
                    {
                        var op = await _publishService.CommandAsync(lastScript);
                        result.status = op.Success;
                        result.error = op.Success ? "" : "Container veritabanına yazılamadı: " + op.Message;

                        if (!op.Success)
                        {
                            _logger.LogError("SyncContainer: container kaydı yazılamadı. ContainerId: {ContainerId}, Hata: {Error}", containerModel.Id, op.Message);
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncContainer: beklenmeyen hata. ContainerId: {ContainerId}", containerModel.Id);
                result.error = "Container yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
                result.status = false;
                return result;
            }
        }

        /// <summary>
        /// Queues an insert only when the container id is not stored locally, and records that id
        /// in the caller's list.
        /// </summary>
        [NonAction]
        private void ContainerAdd(PContainerModel container, System.Collections.Generic.List<int> AddedNewContIds, SqlScript insertNewCont)
        {
            var con = _containerService.GetById(container.Id);

            if (con == null || con.Data == null)
            {
                AddedNewContIds.Add(container.Id);
                insertNewCont.Add(PContainerModel.InsertScriptFromContainerModel(container, _baseConfig));
            }
        }

        /// <summary>
        /// Same post-order walk as DeletePcom, over the container parent field: child containers
        /// are queued before their parent.
        /// </summary>
        [NonAction]
        private void DeleteContainer(int id, SqlScript _deletes)
        {
            var con = this._containerService.GetById(id);
            if (con != null && con.Data != null)
            {
                var container = con.Data;
                var parentList = this._containerService.GetList(t => t.CON_ParentID == container.CON_ID);
                if (parentList != null && parentList != null)
                {
                    foreach (var item in parentList)
                    {
                        DeleteContainer(item.CON_ID, _deletes);
                    }
                }

                _deletes.Add(PContainerModel.DeleteQueryCON_CONTAINER(container.CON_ID));
            }
        }

        /// <summary>
        /// Publishes a page and then its content. The steps run in order: the page itself, then its
        /// passive components, then each top-level component. Every step's result is kept under a
        /// label.
        /// </summary>
        [Authorize]
        [HttpGet("syncallpage")]
        public async Task<SyncResult<object>> SyncAllPage(int id = 0, bool userCheck = true, string note = "")
        {
            var result = new SyncResult<object> { status = false };

            System.Collections.Generic.Dictionary<string, SyncResult<object>> publishResults = new System.Collections.Generic.Dictionary<string, SyncResult<object>>();

            if (userCheck)
            {
                // Bütün route'lar güvenlik olduğu için dışarıdan bu comut'ı giden istekleri göndericem.
                // Bu yüzden eğer kendi canlı sitemden gelmiyorsa yetki kontrol ediyorum
                string token = Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization].ToString().Replace("Bearer ", "");

                // Yetkisi yoksa bir talep gönderiliyor adminlere
                var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
                var jsonToken = handler.ReadJwtToken(token);
                var mail = jsonToken.Claims.First(claim => claim.Type == "email").Value;
                var user = _userService.GetByMail(mail);

                if (user.USR_UsePublish == false)
                {
                    // Without permission, a page-level admin notification is returned and nothing
                    // is published.
                    result = await SendAdminNotificationForPublish(id, user, PublishType.Page, note);
                    return result;
                }
            }

            // Page publish ediliyor
            var pageResult = await SyncPage(id, false, note);
            // Keys look like "PageID:5", "PassivePcoms:5" and "17: Header"; Dictionary.Add throws
            // if a key repeats.
            publishResults.Add("PageID:" + id, pageResult);

            // publish işlemi başarılı ise altındaki component'ler ve container'lar yayınlanıyor
            if (pageResult.status == true)
            {
                // Sayfadaki pasif componentlerin kaydı yayına gönderiliyor
                var passivePcomResult = await SyncPageForPassivePcom(id, 0, false);
                publishResults.Add("PassivePcoms:" + id, passivePcomResult);

                var pcoms = this._pageComponentService.GetPageParentPcoms(id).Data;
                foreach (var pcom in pcoms)
                {
                    // Each top-level component is published with the permission check off, because
                    // it was done once above.
                    var sonuc = await SyncPcom(pcom.PCOM_ID, false, note);
                    publishResults.Add(pcom.PCOM_ID + ": " + pcom.PCOM_Name, sonuc);
                }
            }

            // Sonuçlardan herhangi biri başarısız ise bu istek fail olmuş sayılır
            result.status = !publishResults.Any(t => t.Value.status == false);
            // Errors of all steps are joined, including empty strings from successful ones, so ""
            // and "x" give ",x".
            result.error = !result.status ? string.Join(",", publishResults?.Select(t => t.Value.error)) : "";
            result.data = publishResults;

            return result;
        }

        /// <summary>
        /// Sending side of a full page publish. It always checks permission, then asks the next
        /// server's syncallpage endpoint to publish the page with its own check turned off.
        /// </summary>
        [Authorize]
        [HttpGet("syncpagebackup")]
        public async Task<SyncResult<object>> SyncPageBackup(int id = 0, string note = "")
        {

            var result = new SyncResult<object> { status = false };


            // Bütün route'lar güvenlik olduğu için dışarıdan bu comut'ı giden istekleri göndericem.
            // Bu yüzden eğer kendi canlı sitemden gelmiyorsa yetki kontrol ediyorum
            string token = Request.Headers[Microsoft.Net.Http.Headers.HeaderNames.Authorization].ToString().Replace("Bearer ", "");

            // Yetkisi yoksa bir talep gönderiliyor adminlere
            var handler = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler();
            var jsonToken = handler.ReadJwtToken(token);
            var mail = jsonToken.Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(mail);

            if (user.USR_UsePublish == false)
            {
                result = await SendAdminNotificationForPublish(id, user, PublishType.PageBackup, note);
                return result;
            }


            var url = this.Servers.NextCmsUrl;
            if (!string.IsNullOrEmpty(url))
            {
                var urlPath = "";
                if (url.EndsWith("/"))
                {
                    urlPath = $"{url}publish/syncallpage?id={id}&userCheck=false&note=";
                }
                else
                {
                    urlPath = $"{url}/publish/syncallpage?id={id}&userCheck=false&note=";
                }
                // The note is URL-escaped and appended last, and a null note becomes empty.
                urlPath += Uri.EscapeDataString(note ?? "");

                // An empty response or a missing next-server URL leaves the result as failed with
                // no error text.
                var response =HttpGetClient(urlPath, token, "", "");

                if (!string.IsNullOrEmpty(response))
                {
                    try
                    {
                        // The reply is read as a result whose data maps step labels to step
                        // results; the whole parsed object goes into data and its status and error
                        // are copied up.
                        SyncResult<System.Collections.Generic.Dictionary<string, SyncResult<object>>> newtonsoftRes = Newtonsoft.Json.JsonConvert.DeserializeObject<SyncResult<System.Collections.Generic.Dictionary<string, SyncResult<object>>>>(response);

                        result.data = newtonsoftRes;
                        result.status = newtonsoftRes.status;
                        result.error = newtonsoftRes.error;
                    }
                    catch (Exception e)
                    {
                        // A reply that cannot be parsed gives a failed result carrying the
                        // parser's exception message.
                        result.status = false;
                        result.error = e.Message;
                    }
                }
            }

            return result;
        }

    }
}
