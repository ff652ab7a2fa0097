/*
 * Integration tests cover pages, page types, versions, permissions and cache clearing through the
 * backend's HTTP API. The helpers build fixtures: Component writes a component definition with a
 * child "title" field straight into the database, PageType creates a page type through the API
 * with an optional list of component slugs, AddPage and AddPageId create pages, and Pcoms reads a
 * page's PageComponent rows back from the database. The database is shared, so slugs and names get
 * a random suffix. Tests mix API calls with direct reads and writes through _factory.Database, and
 * one test changes live configuration and sets it back.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dashboard.Backend.DAL.Entity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Shares the "backend" collection's BackendFactory, so pages and types from other tests can be
    /// in the same database.
    /// </summary>
    [Collection("backend")]
    public class PageTests
    {
        private readonly BackendFactory _factory;

        public PageTests(BackendFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// "N" formats a GUID as 32 hex digits without hyphens, and the first 8 are appended, so
        /// "kok" becomes an 11-character name.
        /// </summary>
        private static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

        private async Task<HttpClient> Admin() => _factory.Client(await _factory.Token());

        /// <summary>A component definition with one text field "title"; answers its slug.</summary>
        private string Component(string kind = "banner")
        {
            var slug = Unique(kind);
            _factory.Database(db =>
            {
                // Reuses the "text" component type if one exists, or else builds a new unsaved one
                // whose CMT_ID is still 0.
                var type = db.ComponentTypes.FirstOrDefault(t => t.CMT_Slug == "text") ?? new ComponentType { CMT_Name = "Metin", CMT_Slug = "text" };
                // For a new type, COM_TypeID is 0 at this point; the later assignment replaces it
                // once SaveChanges has produced the key.
                var component = new Component { COM_Name = kind, COM_Slug = slug, COM_TypeID = type.CMT_ID };
                if (type.CMT_ID == 0) db.ComponentTypes.Add(type);
                db.SaveChanges();
                component.COM_TypeID = type.CMT_ID;
                // The component must be saved before the child is added, because the child points
                // at component.COM_ID through COM_ParentID.
                db.Components.Add(component);
                db.SaveChanges();
                // Adds the single field "title" under the component, so a page of a type using it
                // gets two PageComponent rows: the component and this field.
                db.Components.Add(new Component { COM_Name = "Başlık", COM_Slug = "title", COM_ParentID = component.COM_ID, COM_TypeID = type.CMT_ID });
            });
            return slug;
        }

        private static async Task<int> PageType(HttpClient admin, string components = "")
        {
            // components is the slug list of component definitions that pages of this type
            // receive, and an empty string means none.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = Unique("tip"), ["slug"] = Unique("tip"), ["status"] = "1", ["components"] = components, ["cssClass"] = "std" });
            return (await Json(await admin.PostAsync("/PageType/create", form)))["data"]!["id"]!.GetValue<int>();
        }

        private static async Task<JsonNode> AddPage(HttpClient admin, string slug, int typeId, int parentId = 0, string? title = null)
        {
            // The title falls back to the slug, and parentId 0 places the page at the root.
            return await Post(admin, "/page/Add", new { title = title ?? slug, slug, typeId, status = 1, parentId, order = 1, lang = "tr" });
        }

        private static async Task<int> AddPageId(HttpClient admin, string slug, int typeId, int parentId = 0) => (await AddPage(admin, slug, typeId, parentId))["data"]!["paG_ID"]!.GetValue<int>();

        private List<PageComponent> Pcoms(int pageId)
        {
            var pcoms = new List<PageComponent>();
            // Database takes a callback, so the query result is passed out through the captured
            // local list.
            _factory.Database(db => pcoms = db.PageComponents.Where(p => p.PCOM_PageID == pageId).ToList());
            return pcoms;
        }

        [Fact]
        public async Task PageTree_ListsPickersAndSearch()
        {
            var admin = await Admin();
            var typeId = await PageType(admin);
            var rootSlug = Unique("kok");
            var root = await AddPageId(admin, rootSlug, typeId);
            var childTitle = Unique("Çocuk");
            var child = (await AddPage(admin, "cocuk", typeId, root, childTitle))["data"]!["paG_ID"]!.GetValue<int>();

            // Listing by parent returns only direct children, here the single child.
            var list = (await Get(admin, "/page/list?parentId=" + root))["data"]!.AsArray().Single()!;
            Assert.Equal(child, list["id"]!.GetValue<int>());
            // The preview URL is built from the full path of slugs, parent first.
            Assert.EndsWith(rootSlug + "/cocuk", list["preview"]!.GetValue<string>());
            Assert.NotNull(list["typeName"]);

            var withLang = (await Get(admin, "/page/listwithlang?lang=tr&withRoot=true"))["data"]!.AsArray();
            // withRoot=true puts "Ana Sayfa" first, and the other entries carry the full slug path
            // as their title.
            Assert.Equal("Ana Sayfa", withLang[0]!["title"]!.GetValue<string>());
            Assert.Contains(withLang, p => p!["title"]!.GetValue<string>() == rootSlug + "/cocuk");

            // Each multipages entry is a string in the form "id|title".
            Assert.Contains($"{child}|{childTitle}", (await Get(admin, "/page/multipages?typeid=" + typeId))["data"]!.AsArray().Select(p => p!.GetValue<string>()));
            // The title is searched in lowercase and still found, so the search ignores case; slug
            // in the result is the full path.
            var found = (await Get(admin, "/page/pagesearch?title=" + childTitle.ToLower()))["data"]!.AsArray().Single()!;
            Assert.Equal(rootSlug + "/cocuk", found["slug"]!.GetValue<string>());
            Assert.Equal("Aradığınız kriterlere uygun sayfa bulunamadı.", (await Get(admin, "/page/pagesearch?title=" + Unique("yok")))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Detail_AndGetById()
        {
            var admin = await Admin();
            var rootSlug = Unique("kok");
            var root = await AddPageId(admin, rootSlug, await PageType(admin));
            var child = await AddPageId(admin, "alt", await PageType(admin), root);

            var detail = (await Get(admin, "/page/detail?pageID=" + child))["data"]!;
            // The detail preview is the site's URL followed by the full slug path.
            Assert.Equal($"{_factory.StandInUrl}/{rootSlug}/alt", detail["preview"]!.GetValue<string>());
            // With no other languages linked, the language entry points at the page itself.
            Assert.Equal(child, detail["language"]!["id"]!.GetValue<int>());
            Assert.Equal(root, detail["sitemapParentId"]!.GetValue<int>());

            Assert.Equal(child, (await Get(admin, "/page/getbyid?id=" + child))["id"]!.GetValue<int>());
            // getbyid answers an unknown ID with 400, while detail returns a normal response with
            // a message.
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/page/getbyid?id=999999")).StatusCode);
            Assert.Equal("İçerik bulunamadı", (await Get(admin, "/page/detail?pageID=999999"))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task AddAndEdit_KeepSlugsUniqueAmongSiblingsAndWriteAVersion()
        {
            var admin = await Admin();
            var typeId = await PageType(admin);
            var parent = await AddPageId(admin, Unique("ust"), typeId);
            // onlineDate is sent day first, dot-separated, and comes back as ISO midnight with day
            // and month in their right places.
            var added = await Post(admin, "/page/Add", new { title = "Hakkımızda", slug = "hakkimizda", typeId, status = 1, parentId = parent, onlineDate = "01.02.2026", metaTitle = "Hakkında", description = "Biz", lang = "tr" });
            var id = added["data"]!["paG_ID"]!.GetValue<int>();
            Assert.Equal("2026-02-01T00:00:00", added["data"]!["paG_OnlineDate"]!.GetValue<string>());
            // A slug may appear only once among the children of one parent.
            Assert.Equal("Sayfa slug'ı aynı yerde kullanılmaktadır.", (await AddPage(admin, "hakkimizda", typeId, parent))["message"]!.GetValue<string>());
            // The same slug is accepted under a different parent.
            Assert.True((await AddPage(admin, "hakkimizda", typeId, await AddPageId(admin, Unique("diger"), typeId)))["success"]!.GetValue<bool>());
            // Creating a page writes no version; only edits do.
            Assert.Empty((await Get(admin, $"/version/list?entityType=1&entityId={id}"))["data"]!.AsArray());

            var edited = await Post(admin, "/page/edit", new
            {
                id, title = "Biz Kimiz", slug = "biz-kimiz", typeId, status = 1, parentId = 0, lang = "tr", onlineDate = "05.03.2026", metaTitle = "Kimiz",
                languages = new[] { new { lang = "en", id = 99, url = "/en/about" } }
            });
            Assert.True(edited["success"]!.GetValue<bool>());
            // The edit keeps the slug it replaced in paG_OldSlug.
            Assert.Equal("hakkimizda", edited["data"]!["paG_OldSlug"]!.GetValue<string>());

            var detail = (await Get(admin, "/page/detail?pageID=" + id))["data"]!;
            Assert.Equal("biz-kimiz", detail["slug"]!.GetValue<string>());
            Assert.Equal("05.03.2026", detail["onlineDate"]!.GetValue<string>());
            Assert.Equal("Kimiz", detail["metaTitle"]!.GetValue<string>());
            Assert.Null(detail["parentId"]);
            Assert.Equal("/en/about", detail["languages"]![0]!["url"]!.GetValue<string>());
            // The single edit produced exactly one version.
            Assert.Single((await Get(admin, $"/version/list?entityType=1&entityId={id}"))["data"]!.AsArray());
        }

        [Fact]
        public async Task Reorder_Move_AndCopyWithContainersAndComponents()
        {
            var admin = await Admin();
            // The page type carries one component, so each page of that type gets component rows
            // that the copy checks compare.
            var typeId = await PageType(admin, Component());
            var page = await AddPageId(admin, Unique("sayfa"), typeId);
            var other = await AddPageId(admin, Unique("diger"), typeId);

            Assert.True((await Get(admin, $"/page/updateorder?pageId={page}&order=7"))["success"]!.GetValue<bool>());
            Assert.Equal(7, (await Get(admin, "/page/detail?pageID=" + page))["data"]!["order"]!.GetValue<int>());

            // move rejects a page as its own parent and an unknown parent before changing
            // anything.
            Assert.Equal("Kendi, kendinin üst sayfası olamaz!", (await Get(admin, $"/page/move?pageID={page}&parentID={page}"))["message"]!.GetValue<string>());
            Assert.Equal("Üst sayfası bulunamadı!", (await Get(admin, $"/page/move?pageID={page}&parentID=999999"))["message"]!.GetValue<string>());
            Assert.True((await Get(admin, $"/page/move?pageID={page}&parentID={other}"))["success"]!.GetValue<bool>());
            Assert.Equal(other, (await Get(admin, "/page/detail?pageID=" + page))["data"]!["parentId"]!.GetValue<int>());
            // Once page sits under other, moving other under page would form a cycle, and move
            // refuses it.
            Assert.Equal("Sayfa kendi alt sayfasının altına taşınamaz!", (await Get(admin, $"/page/move?pageID={other}&parentID={page}"))["message"]!.GetValue<string>());
            var underItsChild = (await Get(admin, "/page/getbyid?id=" + other)).AsObject();
            underItsChild["parentId"] = page;
            // The edit endpoint accepts the same cyclic parent and reports success, but the page
            // ends up with no parent instead of forming the loop.
            Assert.True((await Post(admin, "/page/edit", underItsChild))["success"]!.GetValue<bool>());
            Assert.Null((await Get(admin, "/page/detail?pageID=" + other))["data"]!["parentId"]);

            // The copy's slug is built from newTitle: "Kopya Sayfa" is lowercased and its space
            // becomes a hyphen, giving "kopya-sayfa".
            var copied = await Get(admin, $"/page/copy?pageID={page}&parentID={other}&newTitle=Kopya Sayfa");
            Assert.True(copied["success"]!.GetValue<bool>());
            var copy = (await Get(admin, "/page/list?parentId=" + other))["data"]!.AsArray().Single(p => p!["title"]!.GetValue<string>() == "Kopya Sayfa")!;
            Assert.Equal("kopya-sayfa", copy["slug"]!.GetValue<string>());
            var copyId = copy["id"]!.GetValue<int>();
            // The copy has the same component rows as the original, compared by component ID and
            // by whether each row is a child field.
            Assert.Equal(Pcoms(page).Select(p => (p.PCOM_ComponentID, p.PCOM_ParentID != null)).OrderBy(p => p), Pcoms(copyId).Select(p => (p.PCOM_ComponentID, p.PCOM_ParentID != null)).OrderBy(p => p));
            Assert.Equal(2, Pcoms(copyId).Count);
            // The copy gets new containers; none of its container IDs is shared with the original
            // page.
            Assert.DoesNotContain(Pcoms(copyId), p => Pcoms(page).Any(o => o.PCOM_ContainerID == p.PCOM_ContainerID));
        }

        [Fact]
        public async Task Delete_SoftThenRecover_AndHardWithSubPages()
        {
            var admin = await Admin();
            var typeId = await PageType(admin, Component());
            var tag = "<meta property=\"og:title\" content=\"Silinecek\">";
            // extraMetaTag is raw HTML; later it must come back unchanged after a soft delete and
            // recovery.
            var page = (await Post(admin, "/page/Add", new { title = "silinecek", slug = Unique("silinecek"), typeId, status = 1, order = 1, lang = "tr", extraMetaTag = tag }))["data"]!["paG_ID"]!.GetValue<int>();
            var sub = await AddPageId(admin, "alt", typeId, page);

            await Get(admin, "/page/delete?pageID=" + page);
            // A soft delete keeps the page and sets its status to -1, and recovery sets it back to
            // 1.
            Assert.Equal(-1, (await Get(admin, "/page/detail?pageID=" + page))["data"]!["status"]!.GetValue<int>());
            Assert.True((await Get(admin, "/page/recoverpage?pageID=" + page))["success"]!.GetValue<bool>());
            Assert.Equal(1, (await Get(admin, "/page/detail?pageID=" + page))["data"]!["status"]!.GetValue<int>());
            Assert.Equal(tag, (await Get(admin, "/page/getbyid?id=" + page))["extraMetaTag"]!.GetValue<string>());

            // A hard delete also removes the sub-page and the component rows of both pages.
            Assert.True((await Get(admin, $"/page/delete?pageID={page}&isHardDelete=true"))["success"]!.GetValue<bool>());
            Assert.False((await Get(admin, "/page/detail?pageID=" + sub))["success"]!.GetValue<bool>());
            Assert.Empty(Pcoms(page));
            Assert.Empty(Pcoms(sub));
            // A second delete finds nothing, so the row is really gone.
            Assert.Equal("Sayfa bulunamadı.", (await Get(admin, "/page/delete?pageID=" + page))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Import_CreatesThePageUnderItsUrlWithContainersAndValues()
        {
            var admin = await Admin();
            var typeId = await PageType(admin);
            var parentSlug = Unique("kurumsal");
            var parent = await AddPageId(admin, parentSlug, typeId);
            var component = Component();

            var body = new JsonObject
            {
                ["page_info"] = new JsonObject { ["lang"] = "tr", ["slug"] = "kariyer", ["title"] = "Kariyer", ["url"] = parentSlug + "/kariyer", ["metaTitle"] = "İş" },
                ["data"] = new JsonArray(new JsonObject
                {
                    ["name"] = "Ana", ["order"] = 1,
                    ["pageComponents"] = new JsonArray(new JsonObject { ["slug"] = component, ["anchorId"] = "ust", ["data"] = new JsonObject { ["title"] = "Merhaba" } }),
                    ["subContainers"] = new JsonArray(new JsonObject { ["name"] = "Alt" })
                })
            };
            var imported = await Post(admin, "/page/import?pageTypeId=" + typeId, body);
            Assert.True(imported["success"]!.GetValue<bool>());
            Assert.Equal(parent, imported["data"]!["paG_ParentID"]!.GetValue<int>());
            var pcoms = Pcoms(imported["data"]!["paG_ID"]!.GetValue<int>());
            Assert.Equal("ust", pcoms.Single(p => p.PCOM_ParentID == null).PCOM_AnchorId);
            Assert.Equal("Merhaba", pcoms.Single(p => p.PCOM_ParentID != null).PCOM_Value);

            // Importing the same body again hits the sibling slug rule.
            Assert.Equal("Sayfa slug'ı aynı yerde kullanılmaktadır.", (await Post(admin, "/page/import?pageTypeId=" + typeId, body))["message"]!.GetValue<string>());
            body["page_info"]!["url"] = Unique("yok") + "/kariyer";
            // With an unknown parent path, the message begins with "Üst sayfa bulunamadı" and may
            // carry more text after it.
            Assert.StartsWith("Üst sayfa bulunamadı", (await Post(admin, "/page/import?pageTypeId=" + typeId, body))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task ClearCache_ReachesTheSiteStandIn()
        {
            var admin = await Admin();
            var slug = Unique("onbellek");
            var page = await AddPageId(admin, slug, await PageType(admin));

            Assert.True((await Get(admin, "/page/clear-cache?pageId=" + page))["success"]!.GetValue<bool>());
            // The full cache clear needs a token.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client().GetAsync("/performance/clearcache")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await admin.GetAsync("/performance/clearcache")).StatusCode);

            using var client = new HttpClient();
            var calls = await client.GetFromJsonAsync<string[]>(_factory.StandInUrl + "/site/calls");
            // Clearing one page calls the cache server and the front end with the page's slug. The
            // full clear calls both without it, each with its configured token or secret.
            Assert.Contains($"GET /cache/clear-page-cache?token=local-cache-token&url={slug}", calls);
            Assert.Contains($"POST /api/clear-cache?type=/{slug}&secret=local-fe-secret", calls);
            Assert.Contains("GET /cache/clear?token=local-cache-token", calls);
            Assert.Contains("POST /clear-cache?type=all&secret=local-fe-secret", calls);

            var configuration = _factory.Services.GetRequiredService<IConfiguration>();
            var cacheServer = configuration["BaseConfig:CacheClearUrl"];
            // The configuration is changed in place on the running host, so the next request reads
            // the broken URL.
            configuration["BaseConfig:CacheClearUrl"] = _factory.StandInUrl + "/yok";
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/performance/clearcache")).StatusCode);
            // A comma-separated list in which one server fails still yields 400, so every listed
            // server must succeed.
            configuration["BaseConfig:CacheClearUrl"] = cacheServer + "," + _factory.StandInUrl + "/yok";
            Assert.Equal(HttpStatusCode.BadRequest, (await admin.GetAsync("/performance/clearcache")).StatusCode);
            Assert.False((await Get(admin, "/page/clear-cache?pageId=" + page))["success"]!.GetValue<bool>());
            // Sets back the value for the other tests that share this factory.
            configuration["BaseConfig:CacheClearUrl"] = cacheServer;
        }

        [Fact]
        public async Task PageTypes_AdminCrud_EditPlacesNewComponentsOnItsPages()
        {
            var admin = await Admin();
            var typeId = await PageType(admin);
            var page = await AddPageId(admin, Unique("tipli"), typeId);
            var detail = (await Get(admin, "/PageType/detail?id=" + typeId))["data"]!;

            // status 0 keeps the type in the admin list but removes it from the available list.
            var updated = await Post(admin, "/PageType/update", new { pageTypeDto = new { id = typeId, name = "Yeni Ad", slug = detail["slug"]!.GetValue<string>(), status = 0, components = "" } });
            Assert.True(updated["success"]!.GetValue<bool>());
            Assert.Contains((await Get(admin, "/PageType/list"))["data"]!.AsArray(), t => t!["name"]!.GetValue<string>() == "Yeni Ad");
            Assert.DoesNotContain((await Get(admin, "/PageType/available"))["data"]!.AsArray(), t => t!["id"]!.GetValue<int>() == typeId);

            var component = Component();
            // Adding a component to the type also places it on pages that already use the type,
            // giving the component row and its title field.
            var edited = await Post(admin, "/PageType/edit", new { id = typeId, name = "Yeni Ad", slug = "yeni", status = 1, components = component });
            Assert.True(edited["success"]!.GetValue<bool>());
            Assert.Equal(2, Pcoms(page).Count);
            Assert.Equal(component, (await Get(admin, "/PageType/detail?id=" + typeId))["data"]!["components"]!.GetValue<string>());

            // A type that pages still use cannot be deleted, and a second delete of an unused type
            // reports that it is not found.
            Assert.Equal("Bu sayfa tipi sayfalarda kullanıldığı için silinemez", (await Get(admin, "/PageType/delete?id=" + typeId))["message"]!.GetValue<string>());
            var unused = await PageType(admin);
            Assert.True((await Get(admin, "/PageType/delete?id=" + unused))["success"]!.GetValue<bool>());
            Assert.Equal("İçerik bulunamadı", (await Get(admin, "/PageType/delete?id=" + unused))["message"]!.GetValue<string>());

            var email = Unique("yonetici") + "@dashboard.local";
            var user = (await Post(admin, "/user/Add", new { email, password = "Pass123!", roleIds = new[] { 2 }, recaptcha = await _factory.CaptchaToken() }))["data"]!.GetValue<int>();
            // The token is taken while the user still exists; after the deletion, that token must
            // no longer allow writes.
            var removed = _factory.Client(await _factory.Token(email, "Pass123!"));
            await Get(admin, "/user/delete?userId=" + user);
            Assert.False((await Post(removed, "/PageType/edit", new { id = typeId, name = "Silinen", slug = "silinen", status = 1, components = component }))["success"]!.GetValue<bool>());
            // The rejected edit left the name untouched.
            Assert.Equal("Yeni Ad", (await Get(admin, "/PageType/detail?id=" + typeId))["data"]!["name"]!.GetValue<string>());
            Assert.False((await Get(removed, "/PageType/delete?id=" + await PageType(admin)))["success"]!.GetValue<bool>());
        }

        [Fact]
        public async Task PagesClaimAndRoles_LimitWhatAUserReaches()
        {
            var admin = await Admin();
            var typeId = await PageType(admin);
            var allowed = await AddPageId(admin, Unique("izinli"), typeId);
            var roleId = (await Post(admin, "/role/add", new { name = Unique("editor"), permissionIds = new[] { 500, 501, 503 } }))["data"]!.GetValue<int>();
            var email = Unique("editor") + "@dashboard.local";
            // pages holds the IDs of the pages this user may work on, here only the allowed page.
            await Post(admin, "/user/Add", new { email, password = "Pass123!", pages = allowed.ToString(), roleIds = new[] { roleId }, recaptcha = await _factory.CaptchaToken() });
            var editor = _factory.Client(await _factory.Token(email, "Pass123!"));

            // A user limited to certain pages cannot add a root page, only children under those
            // pages.
            Assert.Equal("Sadece yetkiniz olan sayfalarda yeni sayfa ekleyebilirsiniz", (await AddPage(editor, Unique("kok"), typeId))["message"]!.GetValue<string>());
            Assert.True((await AddPage(editor, "alt", typeId, allowed))["success"]!.GetValue<bool>());
            // The root listing shows this user only the page they are allowed.
            Assert.Equal(allowed, (await Get(editor, "/page/list?parentId=0"))["data"]!.AsArray().Single()!["id"]!.GetValue<int>());
            var outside = await AddPageId(admin, Unique("disarida"), typeId);
            Assert.Equal("Sadece yetkiniz olan sayfalarda silme yapabilirsiniz.", (await Get(editor, "/page/delete?pageID=" + outside))["message"]!.GetValue<string>());
            // The refused delete left the outside page at status 1.
            Assert.Equal(1, (await Get(admin, "/page/getbyid?id=" + outside))["status"]!.GetValue<int>());
            await Get(admin, "/page/delete?pageID=" + outside);
            // A user with a different permission set but the same page limit still cannot recover
            // a page outside that limit.
            var recovered = await Get(await _factory.UserClient(new[] { 500, 502 }, allowed.ToString()), "/page/recoverpage?pageID=" + outside);
            Assert.Equal("Sadece yetkiniz olan sayfalarda güncelleme yapabilirsiniz.", recovered["message"]!.GetValue<string>());

            // Without the matching permission the admin type list returns 403, while the available
            // list stays open to this user.
            Assert.Equal(HttpStatusCode.Forbidden, (await editor.GetAsync("/PageType/list")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await editor.GetAsync("/PageType/available")).StatusCode);
        }

        [Fact]
        public async Task Versions_ListDetailLabel_AndRollbackToPreprod()
        {
            var admin = await Admin();
            var typeId = await PageType(admin, Component());
            var page = await AddPageId(admin, Unique("surum"), typeId);
            await Post(admin, "/page/edit", new { id = page, title = "Birinci", slug = "birinci", typeId, status = 1, lang = "tr" });
            // The newest version comes first, and right after the first edit that is the only one.
            var vrsId = (await Get(admin, $"/version/list?entityType=1&entityId={page}"))["data"]![0]!["vrsId"]!.GetValue<int>();

            var fields = (await Get(admin, "/version/detail?id=" + vrsId))["data"]!["fields"]!.AsArray();
            // The version stores the values the edit wrote.
            Assert.Equal(new[] { "Birinci", "birinci", "1", "2" }, fields.Select(f => f!["value"]!.GetValue<string>()));
            Assert.True((await Post(admin, "/version/label", new { vrsId, label = "ilk" }))["success"]!.GetValue<bool>());
            Assert.Equal("ilk", (await Get(admin, $"/version/list?entityType=1&entityId={page}"))["data"]![0]!["label"]!.GetValue<string>());

            await Post(admin, "/page/edit", new { id = page, title = "İkinci", slug = "ikinci", typeId, status = 1, lang = "tr" });
            // Deletes the page's component rows directly, so the rollback must bring them back.
            _factory.Database(db => db.PageComponents.RemoveRange(db.PageComponents.Where(p => p.PCOM_PageID == page)));
            Assert.Equal("Geçersiz mode. \"preprod\" veya \"prod\" olmalı.", (await Post(admin, "/version/rollback", new { vrsId, mode = "test" }))["message"]!.GetValue<string>());

            // Rolling back to preprod restores the title, slug and both component rows.
            var rolledBack = await Post(admin, "/version/rollback", new { vrsId, mode = "preprod" });
            Assert.True(rolledBack["success"]!.GetValue<bool>());
            var detail = (await Get(admin, "/page/detail?pageID=" + page))["data"]!;
            Assert.Equal(("Birinci", "birinci"), (detail["title"]!.GetValue<string>(), detail["slug"]!.GetValue<string>()));
            Assert.Equal(2, Pcoms(page).Count);
            // Two edits and the rollback leave three versions.
            Assert.Equal(3, (await Get(admin, $"/version/list?entityType=1&entityId={page}"))["data"]!.AsArray().Count);
        }

        [Fact]
        public async Task BlogDetailComponentLinks_ListTheSubPagesCarryingIt()
        {
            var admin = await Admin();
            var blogSlug = Unique("blog");
            var blog = await AddPageId(admin, blogSlug, await PageType(admin));
            var component = 0;
            _factory.Database(db =>
            {
                // Looks for the "blog-detail" component and adds it in this callback if it is
                // missing.
                component = db.Components.FirstOrDefault(c => c.COM_Slug == "blog-detail")?.COM_ID ?? 0;
                if (component == 0) db.Components.Add(new Component { COM_Name = "Blog Detay", COM_Slug = "blog-detail", COM_TypeID = 1 });
            });
            // Reads the ID in a second callback, after the first callback's addition.
            _factory.Database(db => component = db.Components.First(c => c.COM_Slug == "blog-detail").COM_ID);
            var post = await AddPageId(admin, "yazi", await PageType(admin), blog);
            await AddPageId(admin, "duz", await PageType(admin), blog);
            // Only "yazi" carries the component, so "duz" must not be listed.
            _factory.Database(db => db.PageComponents.Add(new PageComponent { PCOM_PageID = post, PCOM_ComponentID = component, PCOM_Status = 1 }));

            // The endpoint answers an anonymous client and returns links only for sub-pages that
            // carry the component, built from the parent's slug path.
            var links = (await Get(_factory.Client(), "/pageservices/blog-detail-component-links?pageId=" + blog))["data"]!["links"]!.AsArray();
            Assert.Equal($"/{blogSlug}/yazi", links.Single()!["url"]!.GetValue<string>());
        }
    }
}
