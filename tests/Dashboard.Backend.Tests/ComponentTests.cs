/*
 * Drives the component API end to end over HTTP against the shared back end. It covers component
 * definitions with child fields, component types, containers on pages, and components placed on
 * pages with their field values, edits, status, order and deletion. It also covers paged child
 * lists and the cache-clear calls the back end sends to the StandInApp server. The helpers chain:
 * Banner makes a definition, Page makes a page with one container, Place puts a definition on it
 * and Tree reads the placed tree back. Each test logs in as admin and names what it creates with a
 * Guid suffix, since the database is shared.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    [Collection("backend")]
    public class ComponentTests
    {
        private readonly BackendFactory _factory;

        public ComponentTests(BackendFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Appends the first 8 hex characters of a new Guid, so Unique("banner") gives "banner"
        /// followed by 8 characters.
        /// </summary>
        private static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// Each call logs in again, which also asks the StandInApp server for a new captcha token.
        /// </summary>
        private async Task<HttpClient> Admin() => _factory.Client(await _factory.Token());

        /// <summary>A banner definition with a text field "title" and an image field "image"; answers its id.</summary>
        private static async Task<(int Id, string Slug)> Banner(HttpClient admin)
        {
            var slug = Unique("banner");
            // Only the parent slug is made unique. Every banner reuses the child slugs "title" and
            // "image", which Place and several tests depend on. The answer's data is the new
            // definition's id.
            var created = await Post(admin, "/component/createwithchildren", new
            {
                name = "Banner", slug, typeId = 1, order = 1,
                children = new object[] { new { name = "Başlık", slug = "title", typeId = 1, order = 1 }, new { name = "Görsel", slug = "image", typeId = 2, order = 2 } }
            });
            return (created["data"]!.GetValue<int>(), slug);
        }

        /// <summary>A page with one container "Alan"; answers both ids.</summary>
        private static async Task<(int Page, int Container)> Page(HttpClient admin)
        {
            // The page type endpoint takes a form body, while page and container take JSON. Each
            // answer keeps its new id under a different path: data.id for the type and container,
            // data.paG_ID for the page.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = "Tip", ["slug"] = Unique("tip"), ["status"] = "1" });
            var typeId = (await Json(await admin.PostAsync("/PageType/create", form)))["data"]!["id"]!.GetValue<int>();
            var page = (await Post(admin, "/page/Add", new { title = "Sayfa", slug = Unique("sayfa"), typeId, status = 1, lang = "tr" }))["data"]!["paG_ID"]!.GetValue<int>();
            var container = (await Post(admin, "/container/addcontainer", new { pageId = page, name = "Alan" }))["data"]!["id"]!.GetValue<int>();
            return (page, container);
        }

        private static async Task<JsonNode> Place(HttpClient admin, int page, int container, int component, string title = "Merhaba")
        {
            // Reads the definition's child fields so the first one, the title, can be given a
            // value. The answer still lists one entry per child field; tests expect 2 for a
            // banner.
            var children = (await Get(admin, "/component/getbyid?id=" + component))["data"]!["children"]!.AsArray();
            return (await Post(admin, "/pagecomponent/add", new
            {
                pageID = page, componentID = component, name = "Banner", status = "1", containerId = container,
                childComponents = new object[] { new { componentID = children[0]!["id"]!.GetValue<int>(), value = title } }
            }))["data"]!;
        }

        /// <summary>How often the site stand-in was asked to clear the page's front-end cache, once the count holds still at no less than least (or after 5 s).</summary>
        private async Task<int> PageCacheClears(string slug, int least)
        {
            // Polls the list of calls the StandInApp server recorded, at most 25 times with 200 ms
            // between polls. It stops once the count is at least `least` and equal to the previous
            // poll. Because count starts at -1, it never stops on the first poll. For example,
            // with least 0 and 3 matching calls: poll 1 gives 3 against -1, poll 2 gives 3 against
            // 3, and it returns 3 after about 400 ms.
            using var site = new HttpClient();
            int count = -1, last;
            for (var i = 0; i < 25; i++)
            {
                await Task.Delay(200);
                last = count;
                count = (await site.GetFromJsonAsync<string[]>(_factory.StandInUrl + "/site/calls"))!.Count(c => c == $"POST /api/clear-cache?type=/{slug}&secret=local-fe-secret");
                if (count >= least && count == last) break;
            }
            return count;
        }

        /// <summary>
        /// showpassives defaults to true here, so inactive placements and fields are included
        /// unless a test asks otherwise.
        /// </summary>
        private static async Task<JsonArray> Tree(HttpClient admin, int page, bool showpassives = true) =>
            (await Get(admin, $"/pagecomponent/list?pageID={page}&showpassives={showpassives}"))["data"]!.AsArray();

        [Fact]
        public async Task Components_CreateInBatchAndWithChildren_ReadListAndExport()
        {
            var admin = await Admin();
            var (id, slug) = await Banner(admin);
            var detail = (await Get(admin, "/component/getbyid?id=" + id))["data"]!;
            // Children come back in their given order, and the second child, created with typeId
            // 2, reports typeSlug "image".
            Assert.Equal(new[] { "title", "image" }, detail["children"]!.AsArray().Select(c => c!["slug"]!.GetValue<string>()));
            Assert.Equal("image", detail["children"]![1]!["typeSlug"]!.GetValue<string>());
            // /component/create wraps its body in componentDto. Reusing the banner's slug must
            // fail with the message asserted here.
            Assert.Equal("Bu slug ile bir bileşen zaten var", (await Post(admin, "/component/create", new { componentDto = new { name = "X", slug, typeId = 1 } }))["message"]!.GetValue<string>());

            var single = (await Post(admin, "/component/create", new { componentDto = new { name = "Metin", slug = Unique("metin"), typeId = 1 } }))["data"]!.GetValue<int>();
            // A batch answers one result per item and does not stop at a failure. The first item
            // succeeds and the second, reusing the slug, fails.
            var batch = await Post(admin, "/component/createbatch", new object[] { new { name = "A", slug = Unique("a"), typeId = 1 }, new { name = "B", slug, typeId = 1 } });
            Assert.Equal(new[] { true, false }, batch["data"]!.AsArray().Select(r => r!["success"]!.GetValue<bool>()));
            // parentID=0 lists top-level definitions. The one just created must be among them.
            Assert.Contains((await Get(admin, "/component/getall?parentID=0&onlyActive=true"))["data"]!.AsArray(), c => c!["id"]!.GetValue<int>() == single);
            // Listing by the banner's id gives its children. typeId 1 and 2 come back as "text"
            // and "image".
            Assert.Equal(new[] { "text", "image" }, (await Get(admin, "/component/getall?parentID=" + id))["data"]!.AsArray().Select(c => c!["typeSlug"]!.GetValue<string>()));

            // The export is parsed as raw text because its keys are PascalCase (Slug, Children),
            // unlike the camelCase data of the other answers.
            var export = JsonNode.Parse(await admin.GetStringAsync("/component/exportwithchildren?id=" + id))!;
            Assert.Equal(slug, export["Slug"]!.GetValue<string>());
            Assert.Equal(2, export["Children"]!.AsArray().Count);
        }

        [Fact]
        public async Task Components_CopyEditSetImage_UsagePagesAndDelete()
        {
            var admin = await Admin();
            var (id, slug) = await Banner(admin);
            var copy = (await Get(admin, "/component/copy?componentID=" + id))["data"]!.GetValue<int>();
            var copied = (await Get(admin, "/component/getbyid?id=" + copy))["data"]!;
            // The copy gets the original slug with the suffix "-kopya" and its own copies of both
            // child fields.
            Assert.Equal(slug + "-kopya", copied["slug"]!.GetValue<string>());
            Assert.Equal(2, copied["children"]!.AsArray().Count);

            Assert.True((await Post(admin, "/component/edit", new { componentDto = new { id = copy, name = "Yeni", slug = slug + "-yeni", typeId = 1, status = 1 } }))["success"]!.GetValue<bool>());
            Assert.Equal("Yeni", (await Get(admin, "/component/getbyid?id=" + copy))["data"]!["name"]!.GetValue<string>());
            // setimage stores the URL inside the component's properties string, so the check only
            // asks that the string contains it.
            Assert.True((await Post(admin, "/component/setimage", new { componentId = copy, imageUrl = "/uploads/a.png" }))["success"]!.GetValue<bool>());
            Assert.Contains("/uploads/a.png", (await Get(admin, "/component/getbyid?id=" + copy))["data"]!["properties"]!.GetValue<string>());

            var (page, container) = await Page(admin);
            var title = (await Get(admin, "/component/getbyid?id=" + id))["data"]!["children"]![0]!["id"]!.GetValue<int>();
            // Editing a child field of the original while keeping its slug must succeed before the
            // banner is placed.
            Assert.True((await Post(admin, "/component/edit", new { componentDto = new { id = title, name = "Başlık", slug = "title", typeId = 1, status = 1 } }))["success"]!.GetValue<bool>());
            Assert.Equal(2, (await Place(admin, page, container, id))["childComponents"]!.AsArray().Count);
            // The same usage query without a token is refused with 401.
            Assert.Equal(System.Net.HttpStatusCode.Unauthorized, (await _factory.Client().GetAsync("/component/usagepages?componentId=" + id)).StatusCode);
            // The banner is placed once on one page, so usage has exactly one entry, and it points
            // at that page.
            var usage = (await Get(admin, "/component/usagepages?componentId=" + id))["data"]!.AsArray().Single()!;
            Assert.Equal(page, usage["pageId"]!.GetValue<int>());

            // The original cannot be deleted while it is placed on a page. The copy was never
            // placed, so it deletes, and reading it afterwards returns the not-found message.
            Assert.Equal("Bileşen sayfalarda kullanıldığı için silinemez", (await Get(admin, "/component/delete?componentID=" + id))["message"]!.GetValue<string>());
            Assert.True((await Get(admin, "/component/delete?componentID=" + copy))["success"]!.GetValue<bool>());
            Assert.Equal("Bileşen bulunamadı", (await Get(admin, "/component/getbyid?id=" + copy))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task ComponentTypes_AreListed()
        {
            var types = (await Get(await Admin(), "/componenttype/getall"))["data"]!.AsArray();
            // Pins the type with slug custom_data to id 12. Other tests create typeId 12 children
            // and expect that slug back.
            Assert.Equal(12, types.Single(t => t!["slug"]!.GetValue<string>() == "custom_data")!["id"]!.GetValue<int>());
        }

        [Fact]
        public async Task Containers_AddListReorderEditDelete()
        {
            var admin = await Admin();
            var (page, container) = await Page(admin);
            // The slug is built from the name: "İç Alan" gives "ic-alan", with the Turkish letters
            // folded, lower case, and the space turned into a hyphen. Status 0 makes this
            // container inactive.
            var inner = (await Post(admin, "/container/addcontainer", new { pageId = page, parentId = container, name = "İç Alan", status = 0 }))["data"]!;
            Assert.Equal("ic-alan", inner["slug"]!.GetValue<string>());
            var innerId = inner["id"]!.GetValue<int>();

            var visible = (await Get(admin, "/container/containerlist?pageID=" + page))["data"]!.AsArray();
            // The default list hides the inactive inner container, while showpassives=true shows
            // it under its parent.
            Assert.Empty(visible.Single(c => c!["id"]!.GetValue<int>() == container)!["subContainers"]!.AsArray());
            var all = (await Get(admin, $"/container/containerlist?pageID={page}&showpassives=true"))["data"]!.AsArray();
            Assert.Equal(innerId, all.Single(c => c!["id"]!.GetValue<int>() == container)!["subContainers"]![0]!["id"]!.GetValue<int>());

            // The order is sent in the query string with an empty body. After moving to order 0,
            // this container comes first.
            Assert.True((await Json(await admin.PostAsync($"/container/updatecontainerorder?containerId={container}&order=0", null)))["success"]!.GetValue<bool>());
            Assert.Equal(container, (await Get(admin, "/container/containerlist?pageID=" + page))["data"]![0]!["id"]!.GetValue<int>());
            // Setting status 1 is what makes the renamed inner container appear in the default
            // list below.
            Assert.True((await Post(admin, "/container/editcontainer", new { id = innerId, parentId = container, name = "Açık Alan", status = 1 }))["success"]!.GetValue<bool>());
            Assert.Equal("Açık Alan", (await Get(admin, "/container/containerlist?pageID=" + page))["data"]![0]!["subContainers"]![0]!["name"]!.GetValue<string>());
            // A container named as its own parent is refused.
            Assert.Equal("Container kendi içine taşınamaz", (await Post(admin, "/container/editcontainer", new { id = innerId, parentId = innerId, name = "x" }))["message"]!.GetValue<string>());

            // A placement in the inner container shows that deleting the outer container also
            // clears what was placed inside its sub-containers: the tree must end up empty.
            await Place(admin, page, innerId, (await Banner(admin)).Id);
            Assert.True((await Get(admin, "/container/deletecontainer?containerId=" + container))["success"]!.GetValue<bool>());
            Assert.DoesNotContain((await Get(admin, "/container/containerlist?pageID=" + page))["data"]!.AsArray(), c => c!["id"]!.GetValue<int>() == container);
            Assert.Empty(await Tree(admin, page));
        }

        [Fact]
        public async Task PlaceComponents_AddWithFields_CreateBySlug_ConvertToReference()
        {
            var admin = await Admin();
            var (banner, bannerSlug) = await Banner(admin);
            var (page, container) = await Page(admin);
            var added = await Place(admin, page, container, banner, "Merhaba");
            Assert.Equal("Merhaba", added["childComponents"]![0]!["value"]!.GetValue<string>());
            Assert.Equal(2, added["childComponents"]!.AsArray().Count);

            var (other, otherContainer) = await Page(admin);
            // A container that belongs to another page is refused for this page.
            Assert.Equal("Container not found", (await Get(admin, $"/pagecomponent/create?containerId={otherContainer}&pageId={page}&componentSlug={bannerSlug}"))["message"]!.GetValue<string>());
            var created = await Get(admin, $"/pagecomponent/create?containerId={container}&pageId={page}&componentSlug={bannerSlug}");
            // The banner was already placed once in this container, so the placement created by
            // slug gets order 2. Its answer nests data twice.
            Assert.Equal(2, created["data"]!["data"]!["order"]!.GetValue<int>());

            var (reference, referenceSlug) = await Banner(admin);
            var referencePcom = (await Place(admin, other, otherContainer, reference))["id"]!.GetValue<int>();
            // Replaces placements of the original banner with the reference placement. The answer
            // is a bare array of page ids, one per replaced placement. The page appears twice
            // because the banner was placed there by Place and by create.
            var pages = JsonNode.Parse(await admin.GetStringAsync($"/pagecomponent/ConvertComponentToReferance?orginalCompID={banner}&referansCompSlug={referenceSlug}&referansPcomId={referencePcom}"))!.AsArray();
            Assert.Equal(new[] { page, page }, pages.Select(p => p!.GetValue<int>()));
            Assert.Equal(2, (await Tree(admin, page)).Count(p => p!["componentID"]!.GetValue<int>() == reference));
            var convert = $"/pagecomponent/ConvertComponentToReferance?orginalCompID={reference}&referansCompSlug={Unique("yok")}&referansPcomId={referencePcom}";
            // A slug that matches no definition gives ok false.
            Assert.False(JsonNode.Parse(await admin.GetStringAsync(convert))!["ok"]!.GetValue<bool>());
            // A user whose role has only permission 500 gets 403 on the same call.
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, (await (await _factory.UserClient(new[] { 500 })).GetAsync(convert)).StatusCode);
        }

        [Fact]
        public async Task PlaceComponents_AddKeepsDateNumberAndAltTextOfTheFields()
        {
            var admin = await Admin();
            // Three child fields created with typeId 5, 4 and 2; the image field carries a
            // properties JSON string.
            var component = (await Post(admin, "/component/createwithchildren", new
            {
                name = "Etkinlik", slug = Unique("etkinlik"), typeId = 1,
                children = new object[]
                {
                    new { name = "Tarih", slug = "date", typeId = 5, order = 1 }, new { name = "Sayı", slug = "count", typeId = 4, order = 2 },
                    new { name = "Görsel", slug = "image", typeId = 2, order = 3, properties = "{\"imageSize\":\"800,600\"}" }
                }
            }))["data"]!.GetValue<int>();
            var fields = (await Get(admin, "/component/getbyid?id=" + component))["data"]!["children"]!.AsArray().Select(c => c!["id"]!.GetValue<int>()).ToList();
            var (page, container) = await Page(admin);
            await Post(admin, "/pagecomponent/add", new
            {
                pageID = page, componentID = component, name = "Etkinlik", status = "1", containerId = container,
                childComponents = new object[] { new { componentID = fields[0], value = "2025-01-31" }, new { componentID = fields[1], value = "42" }, new { componentID = fields[2], value = "/uploads/a.png", valueTag = "Afiş" } }
            });
            var read = (await Tree(admin, page))[0]!["childComponents"]!.AsArray();
            // The date and number values come back exactly as sent, as strings. The alternate text
            // sent as valueTag is read back under the key "valuetag".
            Assert.Equal(new[] { "2025-01-31", "42", "/uploads/a.png" }, read.Select(c => c!["value"]!.GetValue<string>()));
            Assert.Equal("Afiş", read[2]!["valuetag"]!.GetValue<string>());
        }

        [Fact]
        public async Task EditPlacedComponents_ValuesNameStatusOrderAndDelete()
        {
            var admin = await Admin();
            var (banner, _) = await Banner(admin);
            var (page, container) = await Page(admin);
            var first = await Place(admin, page, container, banner, "Bir");
            var second = await Place(admin, page, container, banner, "İki");
            var firstId = first["id"]!.GetValue<int>();
            var title = first["childComponents"]![0]!;

            // A child is edited by its placement id, with typeSlug "text" and the new value.
            var edited = await Post(admin, "/pagecomponent/edit", new
            {
                id = firstId, pageID = page, status = "1", order = 1, name = "Banner", containerId = container,
                childComponents = new object[] { new { id = title["id"]!.GetValue<int>(), pageID = page, status = "1", order = 1, name = "Başlık", containerId = container, typeSlug = "text", value = "Yeni" } }
            });
            Assert.True(edited["success"]!.GetValue<bool>());
            Assert.Equal("Yeni", (await Tree(admin, page))[0]!["childComponents"]![0]!["value"]!.GetValue<string>());
            // After this one edit, the page's version list (entityType=1) holds exactly one entry.
            Assert.Single((await Get(admin, $"/version/list?entityType=1&entityId={page}"))["data"]!.AsArray());

            await Post(admin, "/pagecomponent/editname", new { id = firstId, pageID = page, componentName = "Ana Banner" });
            var slug = (await Get(admin, "/page/detail?pageID=" + page))["data"]!["slug"]!.GetValue<string>();
            // Takes the settled count of cache-clear calls as a baseline, so the status change
            // below must add exactly one more call.
            var cleared = await PageCacheClears(slug, 0);
            await Post(admin, "/pagecomponent/setstatus", new { id = second["childComponents"]![0]!["id"]!.GetValue<int>(), status = 0 });
            Assert.Equal(cleared + 1, await PageCacheClears(slug, cleared + 1));
            // With passives hidden, the second placement shows only its image field, because its
            // title field was just set to status 0.
            Assert.Single((await Tree(admin, page, showpassives: false))[1]!["childComponents"]!.AsArray());
            await Post(admin, "/pagecomponent/setstatus", new { id = firstId, status = 0 });
            // The renamed first placement is still listed because Tree includes passives by
            // default. Its status comes back as the string "0".
            Assert.Equal(("Ana Banner", "0"), ((await Tree(admin, page))[0]!["name"]!.GetValue<string>(), (await Tree(admin, page))[0]!["status"]!.GetValue<string>()));

            var secondId = second["id"]!.GetValue<int>();
            // Order follows array position, so sending second before first puts second at index 0
            // of the tree.
            await Post(admin, "/pagecomponent/order", new object[] { new { id = secondId, pageID = page, containerId = container }, new { id = firstId, pageID = page, containerId = container } });
            Assert.Equal(new[] { secondId, firstId }, (await Tree(admin, page)).Select(p => p!["id"]!.GetValue<int>()));
            var image = second["childComponents"]![1]!["id"]!.GetValue<int>();
            // Moves the image field to order 1 within the second placement. This endpoint answers
            // with status, not success.
            var moved = await Post(admin, "/pagecomponent/updateorder", new { id = image, parentID = secondId, order = 1 });
            Assert.True(moved["status"]!.GetValue<bool>());
            Assert.Equal(image, (await Tree(admin, page))[0]!["childComponents"]![0]!["id"]!.GetValue<int>());

            Assert.True((await Get(admin, $"/pagecomponent/delete?containerId={container}&pageComponentID={firstId}"))["success"]!.GetValue<bool>());
            Assert.Single(await Tree(admin, page));
            // Deleting the same placement again gives the not-found message.
            Assert.Equal("Bileşen bulunamadı", (await Get(admin, $"/pagecomponent/delete?containerId={container}&pageComponentID={firstId}"))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task PlacedComponents_ListedInParallel_EachAnswersItsFullList()
        {
            var admin = await Admin();
            var (banner, _) = await Banner(admin);
            var pages = new List<int>();
            for (var i = 0; i < 2; i++)
            {
                var (page, container) = await Page(admin);
                await Place(admin, page, container, banner);
                await Place(admin, page, container, banner);
                pages.Add(page);
            }
            // Sends 20 list requests at once, alternating between the two pages with i % 2. Each
            // must return exactly that page's 2 placements, neither fewer nor more.
            var lists = await Task.WhenAll(Enumerable.Range(0, 20).Select(i => Get(admin, $"/pagecomponent/list?pageID={pages[i % 2]}")));
            Assert.All(lists, list => Assert.Equal(2, list["data"]!.AsArray().Count));
        }

        [Fact]
        public async Task ReadPlacedComponents_PagedFileItems_References_Dummy_AndTheSiteCacheIsCleared()
        {
            var admin = await Admin();
            // The children are a typeId 13 field with slug multiple_file_item and a typeId 12
            // "row" that has a nested "name" field.
            var files = (await Post(admin, "/component/createwithchildren", new
            {
                name = "Dosyalar", slug = Unique("dosyalar"), typeId = 1,
                children = new object[] { new { name = "Dosya", slug = "multiple_file_item", typeId = 13 }, new { name = "Satır", slug = "row", typeId = 12, children = new object[] { new { name = "Ad", slug = "name", typeId = 1 } } } }
            }))["data"]!.GetValue<int>();
            var (page, container) = await Page(admin);
            var fileItem = (await Get(admin, "/component/getbyid?id=" + files))["data"]!["children"]![0]!["id"]!.GetValue<int>();
            // The parent is placed without field values. The file items are then added as its
            // children through parentID.
            var parent = (await Post(admin, "/pagecomponent/add", new { pageID = page, componentID = files, name = "Dosyalar", status = "1", containerId = container }))["data"]!["id"]!.GetValue<int>();
            foreach (var name in new[] { "rapor.pdf", "fiyat.pdf", "rapor-2.pdf" })
            {
                await Post(admin, "/pagecomponent/add", new { pageID = page, parentID = parent, componentID = fileItem, name = "Dosya", status = "1", containerId = container, order = 9, value = "/uploads/" + name });
            }

            // The search is case-insensitive: "RAPOR" matches rapor.pdf and rapor-2.pdf, so
            // totalCount is 2 and both fit on page 1 with a page size of 2.
            var paged = (await Get(admin, $"/pagecomponent/listpaged?parentId={parent}&page=1&pageSize=2&search=RAPOR"))["data"]!;
            Assert.Equal(2, paged["totalCount"]!.GetValue<int>());
            Assert.Equal(2, paged["items"]!.AsArray().Count);
            var second = (await Get(admin, $"/pagecomponent/listpaged?parentId={parent}&page=2&pageSize=3"))["data"]!;
            // Without a search, totalCount is 4, one more than the three files added. Page 2 with
            // a page size of 3 therefore holds 1 item.
            Assert.Equal((4, 1), (second["totalCount"]!.GetValue<int>(), second["items"]!.AsArray().Count));

            // Reference entries give pcomid as a string. The name joins the page title and the
            // placement name with " : ".
            Assert.Contains((await Get(admin, "/pagecomponent/listforreferances"))["data"]!["data"]!.AsArray(), r => r!["pcomid"]!.GetValue<string>() == parent.ToString() && r["name"]!.GetValue<string>() == "Sayfa : Dosyalar");
            // The dummy answer's first entry reports typeSlug custom_data, and its first field has
            // slug "name".
            var dummy = (await Get(admin, "/pagecomponent/dummy?componentID=" + files))["data"]!["data"]![0]!;
            Assert.Equal(("custom_data", "name"), (dummy["typeSlug"]!.GetValue<string>(), dummy["childComponents"]![0]!["slug"]!.GetValue<string>()));

            using var client = new HttpClient();
            var slug = (await Get(admin, "/page/detail?pageID=" + page))["data"]!["slug"]!.GetValue<string>();
            // Polls the recorded calls up to 50 times, 100 ms apart, until the front-end clear for
            // this page's slug appears. The StandInApp server records each call as method plus
            // path and query.
            for (var i = 0; i < 50 && !(await client.GetFromJsonAsync<string[]>(_factory.StandInUrl + "/site/calls"))!.Contains($"POST /api/clear-cache?type=/{slug}&secret=local-fe-secret"); i++)
            {
                await Task.Delay(100);
            }
            // Besides the front-end clear, the page-cache clear for the same slug must also be
            // recorded.
            Assert.Contains($"GET /cache/clear-page-cache?token=local-cache-token&url={slug}", (await client.GetFromJsonAsync<string[]>(_factory.StandInUrl + "/site/calls"))!);
        }
    }
}
