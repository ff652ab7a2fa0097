/*
 * Publishes menus, settings, files and other content between this CMS and a remote CMS.
 * SyncPrevPackage signs in to the previous-generation CMS, fetches one package, deserializes its
 * PACK_Object by PACK_Type and passes it to the matching Sync handler, then asks the remote side
 * to mark the package approved. The GET sync endpoints read the caller's email from the bearer
 * token and check USR_UsePublish. Callers without that right trigger an admin notification; for
 * the others, the local record is serialized and POSTed to Servers.NextCmsUrl. The POST sync
 * endpoints receive such a model and build one SqlScript that deletes the existing rows and
 * inserts the incoming ones. That script runs through a single _publishService.CommandAsync call.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.DAL.Entity;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Net.Http.Headers;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Threading.Tasks;
using System.Transactions;
using ClosedXML.Excel;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.DTO.Request.Publish.PContainer;
using Dashboard.Backend.BLL.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using Entities.Dtos.PPage;
using Dashboard.Backend.BLL.Constant;
using Dashboard.Backend.BLL.Caching;
using LogType = Dashboard.Backend.DAL.Enums.Enums.LogType;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// İçerik yayınlama iç sistem için yapıldı
    /// </summary>
    public partial class PublishController : ControllerBase
    {
        /// <summary>
        /// Önceki nesil cms'den paket yayınlar.
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        [HttpPost("syncprevpackage")]
        [Authorize]
        public async Task<GenericResponse<SyncResult<object>>> SyncPrevPackage(SyncRequest req)
        {
            // Each early return sends back this object with only message set, so callers must
            // check success rather than data.
            GenericResponse<SyncResult<object>> response = new GenericResponse<SyncResult<object>>();
            SyncResult<object> result = new SyncResult<object>();
            try
            {
                // The caller is identified from the request's token by the auth manager; if that
                // fails, the request ends here without touching the remote CMS.
                GenericResponse<int> _userId = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!_userId.success) { response.message = "Kullanıcı bulunamadı"; return response; }
                var user = _userService.GetById(_userId.data);

                // Only users whose record has USR_UsePublish may pull packages; a missing user is
                // rejected the same way.
                if (user == null || !user.Data.USR_UsePublish) { response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz"; return response; }

                // Every remote call below is built from this base URL, and all of them reuse the
                // token obtained at sign-in.
                string site = _baseConfig.PrevCMSUrl;
                string userToken = "";
                #region Yönetici Girişi
                    // The sign-in body carries the configured username and password with an empty
                    // token field, sent as UTF-8 JSON.
                    var requestContent = new StringContent(JsonConvert.SerializeObject(new
                    {
                        username = Servers.NextCmsUsername,
                        password = Servers.NextCmsPassword,
                        token = ""
                    }), System.Text.Encoding.UTF8, "application/json");
                    using (var client = _clientFactory.CreateClient())
                    {
                        // The post is awaited by blocking on Result. A transport failure, a
                        // non-JSON body, or a reply without Data throws here and lands in the
                        // outer catch with the generic message.
                        var response1 = client.PostAsync(site + "/auth/sync-login", requestContent);
                        string secondRequestResponseContent = response1.Result.Content.ReadAsStringAsync().Result;
                        LoginResponse login = JsonConvert.DeserializeObject<LoginResponse>(secondRequestResponseContent);
                        userToken = login.Data.Token;
                    }
                #endregion
                // The package detail is fetched with the token obtained above; an empty reply
                // skips all processing and returns the response unsuccessful.
                string res = HttpGetClient(site + "/publish/getpackdetail?packID=" + req.packID, userToken, "", "");
                if (!string.IsNullOrEmpty(res))
                {
                    // The null-conditional access turns a missing envelope into null, and only a
                    // detail with status true and a non-null package goes on.
                    var resPublish = JsonConvert.DeserializeObject<GenericResponse<PackageDetail>>(res)?.data;
                    if(resPublish != null && resPublish.status && resPublish.package != null)
                    {
                        var package = resPublish.package;
                        // PACK_Type selects both the model type and the handler: 1 page, 2 menu, 3
                        // file, 4 setting, 5 pcom, 6 container, 7 page order. Any other value
                        // leaves response.data null, so success stays false below.
                        if(package.PACK_Type == 1)
                        {
                            // Value throws InvalidOperationException when the package has no page
                            // id, which sends the request to the catch block before anything is
                            // written.
                            int pageID = package.PACK_PageID.Value;
                            PageModel PACK_Object = JsonConvert.DeserializeObject<PageModel>(package.PACK_Object);
                            // The flag marks the model as arriving inside a package. SyncMenu, for
                            // one, hands it to ApplySiblingSync together with a callback that
                            // clears it.
                            PACK_Object.isPublishPackage = true;
                            // SyncPage runs synchronously here, while the menu, file, setting,
                            // pcom and container handlers are awaited.
                            response.data = SyncPage(PACK_Object);
                        }
                        else if(package.PACK_Type == 2)
                        {
                            int menuID = package.PACK_MenuID.Value;
                            var PACK_Object = JsonConvert.DeserializeObject<Entities.Dtos.PMenu.MenuModel>(package.PACK_Object);
                            PACK_Object.isPublishPackage = true;
                            response.data = await SyncMenu(PACK_Object);
                        }
                        else if (package.PACK_Type == 3)
                        {
                            int dosyaID = package.PACK_FileID.Value;
                            var PACK_Object = JsonConvert.DeserializeObject<Entities.Dtos.PFile.FileModel>(package.PACK_Object);
                            PACK_Object.isPublishPackage = true;
                            response.data = await SyncFile(PACK_Object);
                        }
                        else if (package.PACK_Type == 4)
                        {
                            // The discard keeps the Value check on PACK_SettingID, so a setting
                            // package without that id fails, without storing the value. This
                            // branch does not set isPublishPackage.
                            _ = package.PACK_SettingID.Value;
                            var PACK_Object = JsonConvert.DeserializeObject<Entities.Dtos.PSetting.SettingModel>(package.PACK_Object);
                            response.data = await SyncSetting(PACK_Object);
                        }
                        else if (package.PACK_Type == 5)
                        {
                            _ = package.PACK_PcomID.Value;
                            var PACK_Object = JsonConvert.DeserializeObject<Entities.Dtos.PPcom.PcomModel>(package.PACK_Object);
                            PACK_Object.isPublishPackage = true;
                            response.data = await SyncPcom(PACK_Object);
                        }
                        else if (package.PACK_Type == 6)
                        {
                            // As with settings, a container package must carry PACK_ContainerID,
                            // and its model is passed on without the package flag.
                            _ = package.PACK_ContainerID.Value;
                            var PACK_Object = JsonConvert.DeserializeObject<Dashboard.Backend.BLL.DTO.Request.Publish.PContainer.PContainerModel>(package.PACK_Object);
                            response.data = await SyncContainer(PACK_Object);
                        }
                        else if (package.PACK_Type == 7)
                        {
                            var PACK_Object = JsonConvert.DeserializeObject<Entities.Dtos.PPageOrder.PageOrderModel>(package.PACK_Object);
                            PACK_Object.isPublishPackage = true;
                            response.data = SyncPageOrder(PACK_Object);
                        }

                        // Success requires a non-null handler result whose status is true; a null
                        // result counts as failure.
                        response.success = response.data?.status == true;
                        if (response.success)
                        {
                            string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                            // The sync is logged against the acting user, with the original
                            // request as payload and the caller's remote IP when available.
                            _logService.AddLog(user.Data.USR_ID.ToString(), "PACKAGE", "SYNC", null, true, LogType.Package, ip, null, req, null);

                            string addPackError = "";
                            // A local copy of the package is stored, owned by the current user,
                            // only when CMSType is exactly "toslatest". A failure there does not
                            // undo the sync; the error is appended to the message.
                            if (_baseConfig.CMSType == "toslatest")
                            {
                                try
                                {
                                    package.PACK_UserID = user.Data.USR_ID;
                                    await _publishService.AddPackageObjAsync(package);
                                }
                                catch (Exception ex)
                                {
                                    addPackError = "Paket eşitlendi, yeni paket oluşturmada hata." + ex.Message;
                                }
                            }
                            // The remote CMS is asked to approve the same packID, handled there by
                            // an endpoint like UpdatePackageStatus below. A non-empty reply
                            // replaces response.data with the remote SyncResult; an empty reply
                            // keeps the local handler's result.
                            string resUpdateStatus = HttpPostClient(site + "/publish/updatepackagestatus", req, userToken, "", "", site);
                            if (!string.IsNullOrEmpty(resUpdateStatus))
                            {
                                // If the reply cannot be read into an envelope, data becomes null
                                // while success remains true.
                                response.data = JsonConvert.DeserializeObject<GenericResponse<SyncResult<object>>>(resUpdateStatus)?.data;
                            }
                            // addPackError is empty unless storing the local copy failed, so the
                            // message is unchanged in the normal case.
                            response.message += addPackError;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the steps above is logged with its stack and reported to the
                // caller only as a generic message.
                _logger.LogError(ex, "Error in Publish/SyncPrevPackage");
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        /// <summary>
        /// Panaldan yayınlanmış bir paketi manuel onaylamak için kullanılır
        /// </summary>
        /// <param name="req"></param>
        /// <returns></returns>
        [HttpPost("updatepackagestatus")]
        [Authorize]
        public async Task<GenericResponse<SyncResult<object>>> UpdatePackageStatus(SyncRequest req)
        {
            GenericResponse<SyncResult<object>> response = new GenericResponse<SyncResult<object>>();
            SyncResult<object> result = new SyncResult<object>();
            try
            {
                GenericResponse<int> _userId = await _authManager.GetUserIdFromTokenAsync(Request);
                if (!_userId.success) { response.message = "Kullanıcı bulunamadı"; return response; }
                var user = _userService.GetById(_userId.data);
                // The request is rejected only when USR_Pages is non-empty, USR_Type is not 2 and
                // USR_UsePublish is false. A user with empty USR_Pages passes regardless of the
                // other fields, and so does a null user, because user?.Data.USR_Pages then yields
                // null.
                if (!string.IsNullOrEmpty(user?.Data.USR_Pages) && (user.Data.USR_Type != 2 && !user.Data.USR_UsePublish)) { response.message = "Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz"; return response; }

                // The package is looked up in the local store; a failed lookup and a missing row
                // give the same message.
                var data = await _publishService.GetPackageByIdAsync(req.packID);
                if (!data.Success || data.Data == null) { response.message = "Paket bulunamadı!"; return response; }

                var pack = data.Data;
                // Approval consists of the local-time stamp plus PACK_Status 1; no other package
                // fields change before saving.
                pack.PACK_ApproveDate = DateTime.Now;
                pack.PACK_Status = 1;

                await _publishService.UpdatePackageAsync(pack);

                // On success result.data holds a plain confirmation string instead of a model.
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
        /// <summary>
        /// Parametrede verilen menü id'nin tüm alt menüleri ile birlikte diğer sisteme aktarır.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
		[Authorize]
		[HttpGet("syncmenu")]
        public async Task<SyncResult<object>> SyncMenu(int id = 0, string note = "")
        {
            SyncResult<object> result = new SyncResult<object>() { status = false };
            // The raw token is taken by stripping the "Bearer " prefix. ReadJwtToken only parses
            // it, and First throws when there is no email claim.
            string token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            string email = handler.ReadJwtToken(token).Claims.First(claim => claim.Type == "email").Value;
            // The user is resolved by email and used directly; its USR_UsePublish decides whether
            // this call publishes or only notifies.
            var user = _userService.GetByMail(email);
            if (!user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                // Without publish right nothing is sent to the remote CMS. The attempt is logged
                // with the menu id, and the result of the admin notification is returned instead.
                _logService.AddLog(user.USR_ID.ToString(), "MNU_MENU", "PUBLISH", id, false, LogType.Menu, ip, new { message = "Yayın izni yok." }, null);
                result = await SendAdminNotificationForPublish(id, user, PublishType.Menu, note);
                return result;
            }
            Entities.Dtos.PMenu.MenuModel PACK_Object = new Entities.Dtos.PMenu.MenuModel();
            // A missing menu skips the remote call and returns ContentNotFound with status false.
            var menu = _menuService.GetById(id).Data;
            if (menu != null)
            {
                var menus = await _menuService.GetList();
                // The whole menu list is passed to the model constructor, with an empty list
                // substituted when the service returns none.
                PACK_Object = new Entities.Dtos.PMenu.MenuModel(menu, menus.Data ?? new List<Menu>());
                string url = Servers.NextCmsUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    string uri = "";
                    // The join avoids doubled or missing slashes: "base/" and "base" both become
                    // "base/publish/syncmenu".
                    if (url.EndsWith("/"))
                    {
                        uri = url + "publish/syncmenu";
                    }
                    else
                    {
                        uri = url + "/publish/syncmenu";
                    }

                    // The caller's own token is forwarded to the remote CMS. An empty reply leaves
                    // status false with no error text and writes no log.
                    var res = HttpPostClient(uri, PACK_Object, token, "", "", "");
                    if (!string.IsNullOrEmpty(res))
                    {
                        string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                        _logService.AddLog(user.USR_ID.ToString(), "MNU_MENU", "PUBLISH", null, false, LogType.Menu, ip, null, PACK_Object);
                        // ParseSyncResult turns the remote reply into the returned SyncResult and
                        // also receives the remote base URL.
                        result = ParseSyncResult(res, Servers.NextCmsUrl);
                    }

                }
            }
            else
            {
                result.error = Messages.ContentNotFound;
            }
            return result;
        }
        /// <summary>
        /// Önceki sistemlerden HttpPost ile gelen menü nesnesinden insert cümlesini oluşturur ve veritabanına yazar.
        /// </summary>
        /// <param name="menu">Önceki CMS'ten gelen menü nesnesi</param>
        /// <returns>Yayın sonucunu içeren SyncResult döndürülür.</returns>
        [Authorize]
		[HttpPost("syncmenu")]
		public async Task<SyncResult<object>> SyncMenu(Entities.Dtos.PMenu.MenuModel menu)
		{
			// These defaults survive only if no script is executed and no exception occurs.
			SyncResult<object> result = new SyncResult<object>() { status = false, error = "Menü yayınlanamadı." };
			if (menu == null)
			{
				result.error = "Menü verisi boş geldi, paket içeriği okunamadı.";
				return result;
			}
			// A menu with a parent is accepted only when that parent already exists locally;
			// otherwise it is rejected before any database change.
			if (menu.parentID != null)
			{
				if (_menuService.GetById((int)menu.parentID).Data == null)
				{
					result.status = false;
					result.error = Messages.PublishNotConfirmedParent;
					return result;
				}
			}
			try
			{
				SqlScript lastScript = new SqlScript();
				SqlScript _delete = new SqlScript();
				SqlScript _inserts = new SqlScript();

				// DeleteMenu fills _delete depth-first from the current rows, so children are
				// removed before their parent. An id that does not exist yet adds nothing, and the
				// empty part is skipped.
				DeleteMenu(menu.id, _delete);
				if (!_delete.IsEmpty)
				{
					lastScript.Add(_delete);
				}


				MenuAdd(menu, _inserts, _baseConfig, _proxyConfig);
				// The inserts go into the same script after the deletes, so one CommandAsync call
				// replaces the whole subtree.
				lastScript.AddWithIdentityInsert("[dbo].[MNU_MENU]", _inserts);
				if (!lastScript.IsEmpty)
				{
					var dbResult = await _publishService.CommandAsync(lastScript);
					// Status mirrors the database result, and the error text is cleared on success
					// so callers see an empty error.
					result.status = dbResult.Success;
					result.error = dbResult.Success ? "" : "Menü veritabanına yazılamadı: " + dbResult.Message;
					if (!dbResult.Success)
					{
						_logger.LogError("SyncMenu: menü kaydı yazılamadı. MenuId: {MenuId}, Hata: {Error}", menu.id, dbResult.Message);
					}
				}
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "SyncMenu: beklenmeyen hata. MenuId: {MenuId}", menu?.id);
				result.error = "Menü yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
				result.status = false;
			}
			// ApplySiblingSync runs after both success and failure. It receives the package flag,
			// a callback that clears that flag, the remote path, the model, a label and the menu
			// id.
			ApplySiblingSync(result, menu.isPublishPackage, () => { menu.isPublishPackage = false; }, "/publish/syncMenu", menu, "Menü", menu.id);
			return result;
		}

        /// <summary>
        /// Menü nesnesini veri tabanının menü bilgisine dönüştürür ve insert cümlesini SqlScript nesnesine ekler.
        /// Eğer menü nesnesi alt menüler içeriyorsa onları da gezerek tüm insert script'ni oluştururu.
        /// Bu method recursive'tir.
        /// </summary>
        /// <param name="menu">serileştirmeyle gelen menü nesnesi</param>
        /// <param name="_inserts">menü nesnesinin ve tüm alt menülerin insert script'leini tutan instancedır</param>
        [NonAction]
        private void MenuAdd(Entities.Dtos.PMenu.MenuModel menu, SqlScript _inserts, BaseConfig _config, ProxyConfig _proxyConfig)
        {
            // The parent's insert is added before any of its submenus, so in the finished script
            // every parent row precedes its children; recursion depth follows the submenu nesting.
            _inserts.Add(Entities.Dtos.PMenu.MenuModel.InsertScriptFromMenuModel(menu, _config, _proxyConfig, Servers));
            if (menu.submenus != null && menu.submenus.Count > 0)
            {
                foreach (var subMenu in menu.submenus)
                {
                    MenuAdd(subMenu, _inserts, _config, _proxyConfig);
                }
            }
        }
        /// <summary>
        /// İçeriğinde delete cümlesi oluşturmak için SqlScript verilen nesnenin delete cümlesini oluşturur
        /// Recursive'dir. Eğer içinde Alt menüsü varsa onları da verilen nesneye ekler
        /// </summary>
        /// <param name="id">Silinmek istenen menü id'si</param>
        /// <param name="_deletes">Delete script'i ekleyeceğim nesne</param>
        [NonAction]
        private void DeleteMenu(int id, SqlScript _deletes)
        {
            // The full menu list is reloaded on every recursive call. For menu 5 with children 7
            // and 8, where 7 has child 9, the deletes are added as 9, 7, 8, 5.
            var menuList = _publishService.GetMenuList().Data;
            var menu = menuList.FirstOrDefault(menu => menu.MNU_ID == id);
            if (menu != null)
            {
                foreach (var submenu in menuList.Where(menu => menu.MNU_ParentID == id).ToList())
                {
                    DeleteMenu(submenu.MNU_ID, _deletes);
                }
                _deletes.Add(Entities.Dtos.PMenu.MenuModel.DeleteScriptFromMNU_MENU(menu.MNU_ID));
            }
        }


        /// <summary>
        /// Request parametresinde belirtilen id'li PSetting nesnesini diğer sisteme aktarır.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
		[Authorize]
		[HttpGet("syncsetting")]
        public async Task<SyncResult<object>> SyncSetting(int id = 0, string note = "")
        {
            SyncResult<object> result = new SyncResult<object>() { status = false };
            // As in SyncMenu, the token is parsed only to read the email claim and is forwarded
            // unchanged to the remote CMS.
            string token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            string email = handler.ReadJwtToken(token).Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(email);
            if (!user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(user.USR_ID.ToString(), "SET_SETTING", "PUBLISH", id, false, LogType.Setting, ip, null, new { message = "Yayın izni yok" });
                // Users without publish right get an admin notification for this setting instead
                // of a publish.
                result = await SendAdminNotificationForPublish(id, user, PublishType.Setting, note);
                return result;
            }
            // Result blocks on the service task; a missing setting leads to ContentNotFound.
            var setting = _settingService.GetById(id).Result.Data;
            if (setting != null)
            {
                Entities.Dtos.PSetting.SettingModel PACK_Object = new Entities.Dtos.PSetting.SettingModel(setting);
                string url = Servers.NextCmsUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    string uri = "";
                    if (url.EndsWith("/"))
                    {
                        uri = url + "publish/syncsetting";
                    }
                    else
                    {
                        uri = url + "/publish/syncsetting";
                    }
                    // An empty remote reply leaves status false without an error message, and
                    // nothing is logged in that case.
                    var res = HttpPostClient(uri, PACK_Object, token, "", "", "");
                    if (!string.IsNullOrEmpty(res))
                    {
                        string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                        _logService.AddLog(user.USR_ID.ToString(), "SET_SETTING", "PUBLISH", null, false, LogType.Update, ip, null, PACK_Object);
                        result = ParseSyncResult(res, Servers.NextCmsUrl);
                    }
                }
            }
            else
            {
                result.error = Messages.ContentNotFound;
            }
            return result;
        }
        /// <summary>
        /// Parametre olarak gelen PSetting(bu namespace'de) nesnesini SET_SETTING tablosuna yazar, varsa eski kaydı siler.
        /// </summary>
        /// <param name="setting">Bilgileri dışarıdan alınan PSetting nesnesi</param>
        /// <returns>Yayın sonucunu içeren SyncResult nesnesi</returns>
        [Authorize]
        [HttpPost("syncsetting")]
        public async Task<SyncResult<object>> SyncSetting(Entities.Dtos.PSetting.SettingModel setting)
        {
            // The default error is returned unchanged when the insert script comes back empty.
            SyncResult<object> result = new SyncResult<object>() { status = false, error = "Ayar yayınlanamadı." };
            if (setting == null)
            {
                result.error = "Ayar verisi boş geldi, paket içeriği okunamadı.";
                return result;
            }
            try
            {
                SqlScript lastScript = new SqlScript();

                // An existing row with the same id is scheduled for deletion first, and its
                // SET_ParentID is handed to the insert builder.
                var settingData = await _settingService.GetById(setting.id);
                // When no row exists yet, oldParentId stays 0 and only the insert is built.
                int oldParentId = 0;
                if (settingData != null && settingData.Success && settingData.Data != null)
                {
                    oldParentId = settingData.Data.SET_ParentID;
                    lastScript.Add(Entities.Dtos.PSetting.SettingModel.DeleteScriptFromSET_SETTING(settingData.Data.SET_ID));
                }

                var _inserts = Entities.Dtos.PSetting.SettingModel.InsertScriptFromSettingModel(setting, _baseConfig, oldParentId);
                // If the insert script is empty, nothing runs, not even the queued delete, and the
                // default failure is returned.
                if (!_inserts.IsEmpty)
                {
                    lastScript.AddWithIdentityInsert("[dbo].[SET_SETTING]", _inserts);

                    // Delete and insert execute together through one CommandAsync call.
                    var dbResult = await _publishService.CommandAsync(lastScript);

                    result.status = dbResult.Success;
                    result.error = dbResult.Success ? "" : "Ayar veritabanına yazılamadı: " + dbResult.Message;
                    if (!dbResult.Success)
                    {
                        _logger.LogError("SyncSetting: ayar kaydı yazılamadı. SettingId: {SettingId}, Hata: {Error}", setting.id, dbResult.Message);
                    }
                }

            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "SyncSetting: beklenmeyen hata. SettingId: {SettingId}", setting?.id);
				result.error = "Ayar yayınlanırken beklenmeyen bir hata oluştu: " + ex.GetBaseException().Message;
				result.status = false;
            }
            return result;
        }

        #region Sync File

        /// <summary>
        /// Sistemdeki FL_FILE tablosu verisini aktarır.
        /// </summary>
        /// <param name="id"></param>
        [Authorize]
		[HttpGet("syncfile")]
        public async Task<SyncResult<object>> SyncFile(int id = 0, string note="")
        {
            SyncResult<object> result = new SyncResult<object>() { status = false };
            string token = Request.Headers[HeaderNames.Authorization].ToString().Replace("Bearer ", "");
            var handler = new JwtSecurityTokenHandler();
            string email = handler.ReadJwtToken(token).Claims.First(claim => claim.Type == "email").Value;
            var user = _userService.GetByMail(email);
            if (!user.USR_UsePublish)
            {
                string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                _logService.AddLog(user.USR_ID.ToString(), "FL_FILE", "PUBLISH", null, false, LogType.File, ip, new { message = "Yayın izni yok." }, null);
                result = await SendAdminNotificationForPublish(id, user, PublishType.File, note);
                return result;
            }
            // The file row is read by id; a null row returns ContentNotFound without contacting
            // the remote CMS.
            var data = _fileService.GetById(id).Data;
            if (data != null)
            {

                // The model is built from the file row with null as its second argument.
                Entities.Dtos.PFile.FileModel PACK_Object = new Entities.Dtos.PFile.FileModel(data, null);
                string url = Servers.NextCmsUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    // Sending is delegated to PostFilePackage. Unlike menus and settings, the log
                    // entry below is written whatever the outcome, recording result.status.
                    result = PostFilePackage(url, PACK_Object);
                    string ip = _httpContextAccessor.HttpContext?.Connection.RemoteIpAddress?.ToString();
                    _logService.AddLog(user.USR_ID.ToString(), "FL_FILE", "PUBLISH", null, result.status, LogType.File, ip, null, PACK_Object);
                }
            }
            else
            {
                result.error = Messages.ContentNotFound;
            }
            return result;
        }
        #endregion
    }
}
