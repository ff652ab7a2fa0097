/*
 * Exercises the staging back end's publish endpoints end to end. Most tests start a ProdInstance,
 * make it staging's next server, build content on staging through its API and read the result back
 * from prod's own API. The static helpers create pages, components, settings and publish packages
 * and pull ids out of the JSON replies, so every test works on fresh rows. The BackendFactory
 * keeps its data between tests, so lists are checked for a test's own ids with Contains rather
 * than by exact contents.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the BackendFactory fixture and do not run in parallel
    /// with each other.
    /// </summary>
    [Collection("backend")]
    public class PublishTests
    {
        private readonly BackendFactory _factory;

        public PublishTests(BackendFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Appends the first eight hex digits of a new GUID, so "tip" becomes "tip" followed by
        /// eight digits such as 3f2a9c1b, and names and slugs don't clash on the shared database.
        /// </summary>
        private static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

        private async Task<HttpClient> Admin() => _factory.Client(await _factory.Token());

        internal static async Task<int> NewPage(HttpClient admin, string title, int? parentId = null)
        {
            // Each page gets its own new page type, created through a form post rather than JSON.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = "Tip", ["slug"] = Unique("tip"), ["status"] = "1" });
            var typeId = (await Json(await admin.PostAsync("/PageType/create", form)))["data"]!["id"]!.GetValue<int>();
            // The page id is read from the paG_ID key of the add reply.
            return (await Post(admin, "/page/Add", new { title, slug = Unique("sayfa"), typeId, status = 1, parentId, lang = "tr" }))["data"]!["paG_ID"]!.GetValue<int>();
        }

        /// <summary>Places a text component whose one field holds the value on the page, in a new container; answers the placed component.</summary>
        internal static async Task<JsonNode> Place(HttpClient admin, int page, string value)
        {
            // The container reply carries an object with an id, while createwithchildren answers
            // the bare new component id.
            var container = (await Post(admin, "/container/addcontainer", new { pageId = page, name = "Alan" }))["data"]!["id"]!.GetValue<int>();
            var component = (await Post(admin, "/component/createwithchildren", new
            {
                name = "Banner", slug = Unique("banner"), typeId = 1, order = 1,
                children = new object[] { new { name = "Başlık", slug = "title", typeId = 1, order = 1 } }
            }))["data"]!.GetValue<int>();
            // The child's id is known only by reading the component back; its first child is the
            // one title field created above.
            var child = (await Get(admin, "/component/getbyid?id=" + component))["data"]!["children"]![0]!["id"]!.GetValue<int>();
            // The page component ties the parent component to the page and container and stores
            // the value on the child field.
            return (await Post(admin, "/pagecomponent/add", new
            {
                pageID = page, componentID = component, name = "Banner", status = "1", containerId = container,
                childComponents = new object[] { new { componentID = child, value } }
            }))["data"]!;
        }

        /// <summary>
        /// Single fails unless the page holds exactly one page component on prod; showpassives
        /// includes inactive ones.
        /// </summary>
        private static async Task<string> ProdBannerTitle(HttpClient prodAdmin, int page) =>
            (await Get(prodAdmin, $"/pagecomponent/list?pageID={page}&showpassives=true"))["data"]!.AsArray().Single()!["childComponents"]![0]!["value"]!.GetValue<string>();

        private static async Task<int> NewSetting(HttpClient admin, string value) =>
            (await Post(admin, "/setting/create", new { name = Unique("ayar"), value }))["data"]!["id"]!.GetValue<int>();

        private static async Task<int> AddPackage(HttpClient admin, int type, int id) =>
            (await Post(admin, "/publish/add", new { type, id, note = "not" }))["data"]!.GetValue<int>();

        /// <summary>
        /// Status 0 lists pending packages, 1 approved ones and -1 rejected ones, as the tests
        /// below use them.
        /// </summary>
        private static async Task<JsonArray> Packages(HttpClient admin, int status) =>
            (await Get(admin, "/publish/list?status=" + status))["data"]!["objects"]!.AsArray();

        /// <summary>
        /// Signs in to prod anew on each call; a setting missing on prod gives null through the
        /// null-conditional reads instead of throwing.
        /// </summary>
        private static async Task<string?> ProdSetting(ProdInstance prod, int id) =>
            (await Get(prod.Client(await prod.Token()), "/setting/getbyid?id=" + id))["data"]?["value"]?.GetValue<string>();

        [Fact]
        public async Task Packages_AddListApproveRejectAndBulk_ReachProd()
        {
            var admin = await Admin();
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            // Pending packages left by other tests are rejected first, so the later check that
            // none are pending holds.
            await admin.PostAsync("/publish/rejectallpackages", null);

            var page = await NewPage(admin, "Taslak Sayfa");
            var pcom = (await Place(admin, page, "Merhaba"))["id"]!.GetValue<int>();
            // Package type 1 is a page; further down 5 is a page component, 4 a setting and 7 the
            // page order of a parent.
            var pack = await AddPackage(admin, 1, page);
            Assert.Contains(await Packages(admin, 0), p => p!["id"]!.GetValue<int>() == pack);
            // The POST form of the list endpoint answers richer objects that carry the page title.
            var detailed = (await Json(await admin.PostAsync("/publish/List?status=0", null)))["data"]!["objects"]!.AsArray();
            Assert.Equal("Taslak Sayfa", detailed.Single(p => p!["id"]!.GetValue<int>() == pack)!["page_title"]!.GetValue<string>());

            // Approve with type 1 publishes the package to prod, type 0 rejects it and type -1
            // withdraws it.
            var approved = await Post(admin, "/publish/approve", new { id = pack, type = 1 });
            Assert.True(approved["data"]!["status"]!.GetValue<bool>(), approved.ToJsonString());
            Assert.Equal("Taslak Sayfa", (await Get(prod.Client(await prod.Token()), "/page/getbyid?id=" + page))["title"]!.GetValue<string>());
            // Approving also records a version of the page with source 1 on staging.
            Assert.Contains((await Get(admin, $"/version/list?entityType=1&entityId={page}"))["data"]!.AsArray(), v => v!["source"]!.GetValue<int>() == 1);
            await Post(admin, "/publish/approve", new { id = await AddPackage(admin, 5, pcom), type = 1 });
            Assert.Equal("Merhaba", await ProdBannerTitle(prod.Client(await prod.Token()), page));

            var rejectedSetting = await NewSetting(admin, "reddedilen");
            var rejected = await AddPackage(admin, 4, rejectedSetting);
            // Rejecting keeps the setting off prod, so ProdSetting answers null.
            await Post(admin, "/publish/approve", new { id = rejected, type = 0 });
            Assert.Contains(await Packages(admin, -1), p => p!["id"]!.GetValue<int>() == rejected);
            Assert.Null(await ProdSetting(prod, rejectedSetting));

            var first = await NewSetting(admin, "birinci");
            var second = await NewSetting(admin, "ikinci");
            await AddPackage(admin, 4, first);
            await AddPackage(admin, 4, second);
            // Approving all pending packages sends both settings and leaves none pending.
            Assert.True((await Get(admin, "/publish/approveallpackages?status=0"))["success"]!.GetValue<bool>());
            Assert.Equal(("birinci", "ikinci"), (await ProdSetting(prod, first), await ProdSetting(prod, second)));
            Assert.Empty(await Packages(admin, 0));

            var last = await AddPackage(admin, 4, await NewSetting(admin, "son"));
            // Reject all moves the still pending package into the rejected list.
            await admin.PostAsync("/publish/rejectallpackages", null);
            Assert.Contains(await Packages(admin, -1), p => p!["id"]!.GetValue<int>() == last);
        }

        [Fact]
        public async Task Withdraw_SendsThePreviousApprovedVersion_OrTakesThePageOffProd()
        {
            var admin = await Admin();
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            var prodAdmin = prod.Client(await prod.Token());
            var page = await NewPage(admin, "Geri Çekilen");
            // Two approved packages of the same page: the first carries the original title, the
            // second the edited one.
            var first = await AddPackage(admin, 1, page);
            await Post(admin, "/publish/approve", new { id = first, type = 1 });
            var typeId = (await Get(admin, "/page/getbyid?id=" + page))["typeId"]!.GetValue<int>();
            await Post(admin, "/page/edit", new { id = page, title = "Yeni Başlık", slug = Unique("s"), typeId, status = 1, lang = "tr" });
            var second = await AddPackage(admin, 1, page);
            await Post(admin, "/publish/approve", new { id = second, type = 1 });

            // Withdrawing the newer package sends the earlier approved version back, so prod shows
            // the original title again.
            var withdrawn = await Post(admin, "/publish/approve", new { id = second, type = -1 });
            Assert.Equal("Paket geri çekildi ve onaysız hale getirildi.", withdrawn["data"]!["data"]!.GetValue<string>());
            Assert.Equal("Geri Çekilen", (await Get(prodAdmin, "/page/getbyid?id=" + page))["title"]!.GetValue<string>());

            // With no earlier approved version left, withdrawing the first package takes the page
            // off prod by setting its status to 0.
            await Post(admin, "/publish/approve", new { id = first, type = -1 });
            Assert.Equal(0, (await Get(prodAdmin, "/page/getbyid?id=" + page))["status"]!.GetValue<int>());
        }

        [Fact]
        public async Task PackagesOfADeletedUser_AreStillListed()
        {
            var admin = await Admin();
            var email = Unique("silinen") + "@dashboard.local";
            // The user is added with role id 2 and creates the package under its own token, so the
            // package belongs to that user before the user is deleted.
            var user = (await Post(admin, "/user/Add", new { email, password = "Pass123!", roleIds = new[] { 2 }, recaptcha = await _factory.CaptchaToken() }))["data"]!.GetValue<int>();
            var pack = await AddPackage(_factory.Client(await _factory.Token(email, "Pass123!")), 1, await NewPage(admin, "Sahipsiz"));
            await Get(admin, "/user/delete?userId=" + user);

            // Both the GET list and the POST list with page details must still show the package
            // whose owner is gone.
            Assert.Contains(await Packages(admin, 0), p => p!["id"]!.GetValue<int>() == pack);
            Assert.Contains((await Json(await admin.PostAsync("/publish/List?status=0", null)))["data"]!["objects"]!.AsArray(), p => p!["id"]!.GetValue<int>() == pack);
        }

        [Fact]
        public async Task DirectSync_PageWithComponentsMenuSettingAndFile_ReachProd()
        {
            var admin = await Admin();
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            var prodAdmin = prod.Client(await prod.Token());

            var page = await NewPage(admin, "Ana Sayfa");
            await Place(admin, page, "Merhaba");
            // syncallpage sends the page together with its container and component in one call.
            var all = await Get(admin, "/publish/syncallpage?id=" + page);
            Assert.True(all["status"]!.GetValue<bool>(), all.ToJsonString());
            Assert.Equal("Merhaba", await ProdBannerTitle(prodAdmin, page));
            Assert.Equal("Alan", (await Get(prodAdmin, $"/container/containerlist?pageID={page}&showpassives=true"))["data"]![0]!["name"]!.GetValue<string>());
            // The container id is read from prod; syncing that same id from staging succeeds
            // because synced rows keep their ids on both sides, as the page id lookups on prod
            // also rely on.
            var container = (await Get(prodAdmin, $"/container/containerlist?pageID={page}&showpassives=true"))["data"]![0]!["id"]!.GetValue<int>();
            Assert.True((await Get(admin, "/publish/synccontainer?id=" + container))["status"]!.GetValue<bool>());
            Assert.Equal("Merhaba", await ProdBannerTitle(prodAdmin, page));
            // An unknown page component id answers an error text instead of a status.
            Assert.Equal("İçerik bulunamadı", (await Get(admin, "/publish/syncpcom?id=999999"))["error"]!.GetValue<string>());

            var menu = (await Json(await admin.PostAsync("/menu/create", new FormUrlEncodedContent(new Dictionary<string, string> { ["menuDto.title"] = "Kurumsal", ["menuDto.order"] = "1", ["menuDto.status"] = "1" }))))["data"]!["id"]!.GetValue<int>();
            var subMenu = (await Json(await admin.PostAsync("/menu/create", new FormUrlEncodedContent(new Dictionary<string, string> { ["menuDto.title"] = "Ekip", ["menuDto.parentId"] = menu.ToString(), ["menuDto.order"] = "1", ["menuDto.status"] = "1" }))))["data"]!["id"]!.GetValue<int>();
            // Syncing the sub menu alone is refused, while syncing its top menu succeeds and puts
            // that menu on prod.
            Assert.False((await Get(admin, "/publish/syncmenu?id=" + subMenu))["status"]!.GetValue<bool>());
            Assert.True((await Get(admin, "/publish/syncmenu?id=" + menu))["status"]!.GetValue<bool>());
            Assert.Contains((await Get(prodAdmin, "/menu/getall"))["data"]!.AsArray(), m => m!["title"]!.GetValue<string>() == "Kurumsal");
            var services = (await Json(await admin.PostAsync("/menu/create", new FormUrlEncodedContent(new Dictionary<string, string> { ["menuDto.title"] = "Hizmetler", ["menuDto.order"] = "2", ["menuDto.status"] = "1" }))))["data"]!["id"]!.GetValue<int>();
            await admin.PostAsync("/menu/create", new FormUrlEncodedContent(new Dictionary<string, string> { ["menuDto.title"] = "Danışmanlık", ["menuDto.parentId"] = services.ToString(), ["menuDto.order"] = "1", ["menuDto.status"] = "1" }));
            // Hizmetler is synced with its one child Danışmanlık so prod holds it before the move
            // below.
            Assert.True((await Get(admin, "/publish/syncmenu?id=" + services))["status"]!.GetValue<bool>());
            // "Ekip" moves under "Hizmetler" while prod still holds it under "Kurumsal": the sync fails and prod keeps "Hizmetler" whole.
            await admin.PostAsync("/menu/update", new FormUrlEncodedContent(new Dictionary<string, string> { ["menuDto.id"] = subMenu.ToString(), ["menuDto.title"] = "Ekip", ["menuDto.parentId"] = services.ToString(), ["menuDto.order"] = "2", ["menuDto.status"] = "1" }));
            Assert.False((await Get(admin, "/publish/syncmenu?id=" + services))["status"]!.GetValue<bool>());
            // After the failed sync prod still lists only Danışmanlık under Hizmetler.
            Assert.Equal("Danışmanlık", (await Get(prodAdmin, "/menu/getall?parentId=" + services))["data"]!.AsArray().Single()!["title"]!.GetValue<string>());

            var setting = await NewSetting(admin, "doğrudan");
            // syncsetting sends one setting straight to prod without a package.
            await Get(admin, "/publish/syncsetting?id=" + setting);
            Assert.Equal("doğrudan", await ProdSetting(prod, setting));

            var folder = (await Post(admin, "/file/createfolder", new { name = Unique("belgeler"), useSlugPath = true }))["data"]!.GetValue<int>();
            // The upload sends the folder id as typeId, saveName true and one small text file.
            var upload = new MultipartFormDataContent { { new StringContent(folder.ToString()), "typeId" }, { new StringContent("true"), "saveName" }, { new ByteArrayContent("rapor"u8.ToArray()), "files", "rapor.txt" } };
            var file = (await Json(await admin.PostAsync("/file/uploadfile", upload)))["data"]![0]!;
            var synced = await Get(admin, "/publish/syncfile?id=" + file["id"]!.GetValue<int>());
            Assert.True(synced["status"]!.GetValue<bool>(), synced.ToJsonString());
            // The file's link starts with uploads/; the rest is the path under prod's upload
            // folder, where the synced content must be found.
            Assert.Equal("rapor", System.IO.File.ReadAllText(Path.Combine(prod.UploadRoot, file["link"]!.GetValue<string>().Substring("uploads/".Length))));
        }

        [Fact]
        public async Task DirectSync_SubPagesContainerPageOrderAndBackupFromProd()
        {
            var admin = await Admin();
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            var prodAdmin = prod.Client(await prod.Token());
            var parent = await NewPage(admin, "Üst");
            var typeId = (await Get(admin, "/page/getbyid?id=" + parent))["typeId"]!.GetValue<int>();
            var slug = Unique("ust");
            // The parent is edited to a known slug, kept so the later edit can reuse it.
            await Post(admin, "/page/edit", new { id = parent, title = "Üst", slug, typeId, status = 1, lang = "tr" });
            var first = (await Post(admin, "/page/Add", new { title = "Birinci", slug = Unique("a"), typeId, status = 1, parentId = parent, order = 1, lang = "tr" }))["data"]!["paG_ID"]!.GetValue<int>();
            await Post(admin, "/page/Add", new { title = "İkinci", slug = Unique("b"), typeId, status = 1, parentId = parent, order = 2, lang = "tr" });

            // The parent goes to prod first, then syncallsubpage sends its two child pages.
            await Get(admin, "/publish/syncpage?id=" + parent);
            Assert.True((await Get(admin, "/publish/syncallsubpage?id=" + parent))["status"]!.GetValue<bool>());
            Assert.Equal("Birinci", (await Get(prodAdmin, "/page/getbyid?id=" + first))["title"]!.GetValue<string>());

            var container = (await Post(admin, "/container/addcontainer", new { pageId = parent, name = "Yan Alan" }))["data"]!["id"]!.GetValue<int>();
            Assert.True((await Get(admin, "/publish/synccontainer?id=" + container))["status"]!.GetValue<bool>());
            Assert.Equal("Yan Alan", (await Get(prodAdmin, $"/container/containerlist?pageID={parent}&showpassives=true"))["data"]![0]!["name"]!.GetValue<string>());
            // The container is made passive and synced again; the sync still succeeds.
            await Post(admin, "/container/editcontainer", new { id = container, pageId = parent, name = "Yan Alan", status = 0 });
            Assert.True((await Get(admin, "/publish/synccontainer?id=" + container))["status"]!.GetValue<bool>());

            // The first sub page's order changes to 3 on staging and reaches prod through a
            // package of type 7 on the parent.
            await Get(admin, $"/page/updateorder?pageId={first}&order=3");
            await Post(admin, "/publish/approve", new { id = await AddPackage(admin, 7, parent), type = 1 });
            Assert.Equal(3, (await Get(prodAdmin, "/page/getbyid?id=" + first))["order"]!.GetValue<int>());

            // Prod gets staging's URL and the admin password as its next-CMS settings, so staging
            // can fetch the backup from prod.
            await Post(prodAdmin, "/setting/create", new { name = "nextCmsUrl", value = _factory.Url });
            await Post(prodAdmin, "/setting/create", new { name = "nextCmsPassword", value = AdminPassword });
            // Staging's title is set to Bozuk, and syncpagebackup brings back Üst from prod.
            await Post(admin, "/page/edit", new { id = parent, title = "Bozuk", slug, typeId, status = 1, lang = "tr" });
            var backup = await Get(admin, "/publish/syncpagebackup?id=" + parent);
            Assert.True(backup["status"]!.GetValue<bool>(), backup.ToJsonString());
            Assert.Equal("Üst", (await Get(admin, "/page/getbyid?id=" + parent))["title"]!.GetValue<string>());
        }

        [Fact]
        public async Task SyncByUserWithoutPublishRight_MailsTheAdmins()
        {
            var admin = await Admin();
            // SMTP settings point staging's mail sending at port 2525 on localhost, where the
            // factory's message list at StandInUrl collects the mail.
            foreach (var (name, value) in new[] { ("smtp_server", "localhost"), ("smtp_port", "2525"), ("smtp_ssl", "false"), ("smtp_username", "cms@dashboard.local"), ("smtp_password", "x") })
            {
                _factory.Setting(name, value);
            }
            var email = Unique("editor") + "@dashboard.local";
            await Post(admin, "/user/Add", new { email, password = "Pass123!", roleIds = new[] { 2 }, recaptcha = await _factory.CaptchaToken() });
            var page = await NewPage(admin, "İzinsiz Sayfa");

            // The user with role id 2 asks to sync a page with a note; the request is answered
            // with an error text and a mail to the admins instead of a sync.
            var asked = await Get(_factory.Client(await _factory.Token(email, "Pass123!")), $"/publish/syncpage?id={page}&note=lütfen");

            Assert.Equal("İçerik Adminlere bildirildi!", asked["error"]!.GetValue<string>());
            using var client = new HttpClient();
            var mails = JsonNode.Parse(await client.GetStringAsync(_factory.StandInUrl + "/smtp/messages"))!.AsArray();
            // Last picks the newest message mentioning this user's email, since the list may hold
            // other mail.
            var mail = mails.Last(m => m!["body"]!.GetValue<string>().Contains(email))!;
            Assert.Contains(AdminEmail, mail["to"]!.AsArray().Select(t => t!.GetValue<string>()));
            // The body carries the page title.
            Assert.Contains("İzinsiz Sayfa sayfa", mail["body"]!.GetValue<string>());
        }

        [Fact]
        public async Task PreviousCms_ProdListsPullsAndMarksThePackageApproved()
        {
            var admin = await Admin();
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            var prodAdmin = prod.Client(await prod.Token());
            // Prod also needs the admin password as nextCmsPassword; BecomeNextServer already set
            // the matching username there.
            await Post(prodAdmin, "/setting/create", new { name = "nextCmsPassword", value = AdminPassword });
            var setting = await NewSetting(admin, "çekilen");
            var pack = await AddPackage(admin, 4, setting);

            // Prod reads staging's pending packages through its previous server URL and pulls one
            // by package id; staging then lists it as approved.
            Assert.Contains((await Get(prodAdmin, "/publish/getprevpacklist?status=0"))["data"]!["objects"]!.AsArray(), p => p!["id"]!.GetValue<int>() == pack);
            var pulled = await Post(prodAdmin, "/publish/syncprevpackage", new { packID = pack });

            Assert.True(pulled["success"]!.GetValue<bool>(), pulled.ToJsonString());
            Assert.Equal("çekilen", await ProdSetting(prod, setting));
            Assert.Contains(await Packages(admin, 1), p => p!["id"]!.GetValue<int>() == pack);
        }

        [Fact]
        public async Task VersionRollback_ToProd_SendsTheSnapshot()
        {
            var admin = await Admin();
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            var page = await NewPage(admin, "Eski Başlık");
            var typeId = (await Get(admin, "/page/getbyid?id=" + page))["typeId"]!.GetValue<int>();
            // This edit records the version whose id is read next, holding the old title; the
            // second edit and sync put the new title on prod.
            await Post(admin, "/page/edit", new { id = page, title = "Eski Başlık", slug = Unique("s"), typeId, status = 1, lang = "tr" });
            var vrsId = (await Get(admin, $"/version/list?entityType=1&entityId={page}"))["data"]![0]!["vrsId"]!.GetValue<int>();
            await Post(admin, "/page/edit", new { id = page, title = "Yeni Başlık", slug = Unique("s"), typeId, status = 1, lang = "tr" });
            await Get(admin, "/publish/syncpage?id=" + page);

            // Rollback in prod mode sends the snapshot of that version to prod, so prod shows the
            // old title again.
            var rolledBack = await Post(admin, "/version/rollback", new { vrsId, mode = "prod" });

            Assert.True(rolledBack["success"]!.GetValue<bool>(), rolledBack.ToJsonString());
            Assert.Equal("Eski Başlık", (await Get(prod.Client(await prod.Token()), "/page/getbyid?id=" + page))["title"]!.GetValue<string>());
        }

        [Fact]
        public async Task FilePusher_SendsContentAndAsksForMissingFiles()
        {
            var admin = await Admin();
            var link = "uploads/" + Unique("gelen") + "/a.txt";
            var form = new MultipartFormDataContent { { new ByteArrayContent("içerik"u8.ToArray()), "file", "a.txt" }, { new StringContent(link), "path" } };

            // Before the upload, missingfiles reports the link as absent.
            var missing = (await Post(admin, "/publish/missingfiles", new[] { link }))["data"]!.AsArray();
            // syncfilecontent stores the bytes at the posted path under the upload folder and
            // answers the same path.
            var saved = await Json(await admin.PostAsync("/publish/syncfilecontent", form));
            // A path that climbs out of the upload folder with .. must be refused with status
            // false.
            var escape = new MultipartFormDataContent { { new ByteArrayContent("x"u8.ToArray()), "file", "x.txt" }, { new StringContent("uploads/../../kacak.txt"), "path" } };

            Assert.Equal(link, missing.Single()!.GetValue<string>());
            Assert.Equal(link, saved["data"]!.GetValue<string>());
            Assert.Equal("içerik", System.IO.File.ReadAllText(Path.Combine(_factory.UploadRoot, link.Substring("uploads/".Length))));
            // Once stored, the link is no longer reported missing.
            Assert.Empty((await Post(admin, "/publish/missingfiles", new[] { link }))["data"]!.AsArray());
            Assert.False((await Json(await admin.PostAsync("/publish/syncfilecontent", escape)))["status"]!.GetValue<bool>());
        }
    }
}
