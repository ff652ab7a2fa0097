/*
 * Rolls a page back to a stored version whose VRS_Object JSON holds a PageSnapshotModel. The
 * preprod path copies the snapshot's page fields onto the local page, bulk-deletes the page's
 * components and containers, rebuilds both trees depth-first and records a new Rollback version.
 * The prod path logs into a remote CMS for a bearer token, posts the page and then each
 * container's components, and reports the first answer that is not a success. Both paths share the
 * injected DashboardContext and version service.
 */
using System.Net.Http.Headers;
using System.Text;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Version;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Dashboard.Backend.DAL.Entity;
using Entities.Dtos.PPcom;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dashboard.Backend.BLL.Managers
{
    public class RollbackManager : IRollbackManager
    {
        private readonly DashboardContext _context;
        private readonly IVersionService _versionService;
        private readonly IPageService _pageService;
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;
        private readonly IHttpClientFactory _httpClientFactory;

        public RollbackManager(DashboardContext context, IVersionService versionService, IPageService pageService, IRemoteServerSettingsProvider remoteServerSettingsProvider, IHttpClientFactory httpClientFactory)
        {
            _context = context;
            _versionService = versionService;
            _pageService = pageService;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
            _httpClientFactory = httpClientFactory;
        }

        private ServiceResult<PageSnapshotModel> Snapshot(int vrsId)
        {
            var version = _versionService.GetVersionById(vrsId);
            if (!version.Success)
            {
                return new ServiceResult<PageSnapshotModel> { Message = version.Message };
            }
            return new ServiceResult<PageSnapshotModel> { Success = true, Data = JsonConvert.DeserializeObject<PageSnapshotModel>(version.Data.VRS_Object) };
        }

        public async Task<ServiceResult<VRSVersion>> RollbackToPreprodAsync(int vrsId, int userId)
        {
            var snapshot = Snapshot(vrsId);
            // page is null both when the snapshot failed and when its page id no longer exists;
            // the snapshot's message, or the fallback text when that is null, is returned.
            var page = snapshot.Success ? _pageService.GetPageById(snapshot.Data.Page.id) : null;
            if (page == null)
            {
                return new ServiceResult<VRSVersion> { Message = snapshot.Message ?? "Sayfa bulunamadı" };
            }

            snapshot.Data.Page.ApplyTo(page);
            page.PAG_ModifyDate = DateTime.Now;
            _pageService.Update(page);

            // ExecuteDeleteAsync runs straight against the database. Components, which carry a
            // container id, go first so none is left pointing at a removed container.
            await _context.PageComponents.Where(p => p.PCOM_PageID == page.PAG_ID).ExecuteDeleteAsync();
            await _context.Containers.Where(c => c.CON_PageID == page.PAG_ID).ExecuteDeleteAsync();
            RestoreContainers(snapshot.Data.Containers, page.PAG_ID, null);

            // Read again only for its entity type and number; the note names the restored number,
            // e.g. v4.
            var version = _versionService.GetVersionById(vrsId).Data;
            return await _versionService.CreateVersionAsync(version.VRS_EntityType, page.PAG_ID, (int)VersionAction.Rollback, userId, $"v{version.VRS_Version} geri yüklendi", null);
        }

        /// <summary>
        /// SaveChanges after each Add makes EF fill CON_ID, which the container's components and
        /// subcontainers then need as their parent id. The rebuilt rows get new ids, so snapshot
        /// ids are not reused.
        /// </summary>
        private void RestoreContainers(List<PageSnapshotContainer> containers, int pageId, int? parentId)
        {
            foreach (var model in containers)
            {
                var container = new Container
                {
                    CON_PageID = pageId,
                    CON_ParentID = parentId,
                    CON_CreateDate = DateTime.Now,
                    CON_Status = model.Status,
                    CON_Name = model.Name,
                    CON_Slug = model.Slug,
                    CON_Order = model.Order,
                    CON_CSS = model.Css
                };
                _context.Containers.Add(container);
                _context.SaveChanges();
                RestorePcoms(model.Pcoms, pageId, container.CON_ID, null, null);
                RestoreContainers(model.SubContainers, pageId, container.CON_ID);
            }
        }

        /// <summary>
        /// Top-level components get null parent and main ids. A child gets its parent's new PCOM_ID
        /// as parent and mainPcomId ?? that id as main: top A (id 10) gives child B parent 10 and
        /// main 10, and B (id 11) gives its own child parent 11 and main 10.
        /// </summary>
        private void RestorePcoms(List<PcomModel> pcoms, int pageId, int containerId, int? parentId, int? mainPcomId)
        {
            foreach (var model in pcoms)
            {
                var pcom = model.ToEntity(pageId, containerId, parentId, mainPcomId);
                _context.PageComponents.Add(pcom);
                _context.SaveChanges();
                RestorePcoms(model.subPcomModels, pageId, containerId, pcom.PCOM_ID, mainPcomId ?? pcom.PCOM_ID);
            }
        }

        public async Task<ServiceResult<bool>> RollbackToProdAsync(int vrsId, int userId)
        {
            var snapshot = Snapshot(vrsId);
            if (!snapshot.Success)
            {
                return new ServiceResult<bool> { Message = snapshot.Message };
            }

            var servers = _remoteServerSettingsProvider.Get();
            var client = _httpClientFactory.CreateClient("HttpClientWithSSLUntrusted");
            // The forced trailing slash makes relative paths append: a base ending in /cms becomes
            // /cms/, so auth/sync-login resolves under it instead of replacing the cms segment.
            client.BaseAddress = new Uri(servers.NextCmsUrl.TrimEnd('/') + "/");
            var login = await Post(client, "auth/sync-login", new { email = servers.NextCmsUsername, password = servers.NextCmsPassword });
            // A missing data object or token leaves token null, and the login answer's message is
            // shown instead.
            var token = (string)login["data"]?["token"];
            if (token == null)
            {
                return new ServiceResult<bool> { Message = "Prod sunucusuna giriş yapılamadı: " + login["message"] };
            }
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

            var results = new List<JObject> { await Post(client, "publish/syncpage", snapshot.Data.Page) };
            foreach (var pcom in Flatten(snapshot.Data.Containers))
            {
                results.Add(await Post(client, "publish/syncpcom", pcom));
            }

            // Every post is sent even after a failure. An answer fails unless its status is true,
            // so a wrapped non-JSON body from Post fails too; its error text is preferred over its
            // message.
            var failed = results.FirstOrDefault(r => r.Value<bool?>("status") != true);
            return failed == null
                ? new ServiceResult<bool> { Success = true, Data = true, Message = "Prod geri yüklendi" }
                : new ServiceResult<bool> { Message = (string)failed["error"] ?? (string)failed["message"] };
        }

        /// <summary>
        /// Each container's top-level components come before those of its subcontainers;
        /// subPcomModels lists are not walked, so nested components are not posted on their own.
        /// </summary>
        private static IEnumerable<PcomModel> Flatten(List<PageSnapshotContainer> containers)
        {
            return containers.SelectMany(c => c.Pcoms.Concat(Flatten(c.SubContainers)));
        }

        /// <summary>
        /// The status code is not checked: a body starting with { is parsed as is, and anything
        /// else becomes an object whose message is the code and body, e.g. a 502 with an HTML page
        /// gives "502 &lt;html&gt;...".
        /// </summary>
        private static async Task<JObject> Post(HttpClient client, string path, object body)
        {
            var answer = await client.PostAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));
            var text = await answer.Content.ReadAsStringAsync();
            return text.TrimStart().StartsWith("{") ? JObject.Parse(text) : new JObject { ["message"] = $"{(int)answer.StatusCode} {text}" };
        }
    }
}
