/*
 * Tests for API keys and for the /ai endpoints that an agent reaches with one, run against the
 * shared backend. A test signs in as the admin, makes a key through /ApiKey/create, and trades the
 * plain key for a bearer token at /auth/mcp-login. It then calls /ai routes with a client that
 * carries that token. Titles, key names and keywords get a random suffix from Unique, so searches
 * and audits over the shared database find only this test's pages. Pages and their content come
 * from the PublishTests helpers. The package test also starts a ProdInstance and reads approved
 * pages back from it.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// The class has no IClassFixture, so xUnit supplies the BackendFactory argument as the fixture
    /// of the "backend" collection. That is one instance shared by every class in the collection,
    /// and their tests don't run in parallel with each other. Data one test writes is still there
    /// for the next.
    /// </summary>
    [Collection("backend")]
    public class AiApiKeyTests
    {
        private readonly BackendFactory _factory;

        public AiApiKeyTests(BackendFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, e.g. "ajan" becomes "ajan3f9a1c2b", so
        /// repeated runs against the same database don't collide on names or search text.
        /// </summary>
        private static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

        /// <summary>
        /// Each call signs in again through the factory and returns a new client that carries the
        /// admin's token.
        /// </summary>
        private async Task<HttpClient> Admin() => _factory.Client(await _factory.Token());

        /// <summary>
        /// Returns the "data" node of the create answer, which holds the new key's id and its plain
        /// key. Keep it, because the plain key can't be read back later: getById returns null for
        /// it, as the first test checks.
        /// </summary>
        private static async Task<JsonNode> CreateKey(HttpClient admin, params int[] permissions) =>
            (await Post(admin, "/ApiKey/create", new { name = Unique("ajan"), apiKeyPermissionIds = permissions }))["data"]!;

        /// <summary>
        /// With a null key no X-Api-Key header is sent, and the endpoint answers with a message
        /// rather than a token. The parsed body comes back whatever the status, so callers read
        /// success or message from it.
        /// </summary>
        private static async Task<JsonNode> McpLogin(HttpClient client, string? key)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/auth/mcp-login");
            if (key != null) request.Headers.Add("X-Api-Key", key);
            return await Json(await client.SendAsync(request));
        }

        /// <summary>A client signed in with a new key holding the permissions (all AI ones when none are given).</summary>
        private async Task<HttpClient> Agent(params int[] permissions)
        {
            var key = await CreateKey(await Admin(), permissions.Length == 0 ? new[] { 1, 2, 3, 4, 5 } : permissions);
            // The login uses a client with no token, because only the X-Api-Key header identifies
            // the caller. The token in data.token then signs every request of the returned client.
            return _factory.Client((await McpLogin(_factory.Client(), key["key"]!.GetValue<string>()))["data"]!["token"]!.GetValue<string>());
        }

        [Fact]
        public async Task ApiKeys_CreateAddListUpdateClaimsAndDelete()
        {
            var admin = await Admin();
            var created = await CreateKey(admin, 1);
            var id = created["id"]!.GetValue<int>();
            // Plain keys are handed out with a dk_ prefix. The unknown-key case below reuses that
            // prefix, so it fails on lookup and not on the format.
            Assert.StartsWith("dk_", created["key"]!.GetValue<string>());
            Assert.Null((await Get(admin, "/ApiKey/getById?id=" + id))["data"]!["key"]);
            // Permission id 77 doesn't exist, so create refuses the whole key with a message
            // instead of making it without that permission.
            Assert.Equal("Geçersiz yetki", (await Post(admin, "/ApiKey/create", new { name = "x", apiKeyPermissionIds = new[] { 77 } }))["message"]!.GetValue<string>());

            // /ApiKey/add takes its ids as permissionIds, where /ApiKey/create uses
            // apiKeyPermissionIds.
            var added = (await Post(admin, "/ApiKey/add", new { name = "ikinci", permissionIds = new[] { 5 } }))["data"]!["id"]!.GetValue<int>();
            Assert.Contains((await Get(admin, "/ApiKey/getAll"))["data"]!.AsArray(), k => k!["id"]!.GetValue<int>() == added);
            // A key made by the admin is listed under userId=1, so this assertion relies on the
            // seeded admin having id 1.
            Assert.Contains((await Get(admin, "/ApiKey/getByUser?userId=1"))["data"]!.AsArray(), k => k!["id"]!.GetValue<int>() == added);

            // Update replaces the permission set: the key had [1] and now reports exactly [1, 2]
            // in that order.
            var updated = await Post(admin, "/ApiKey/update", new { id, name = "yeni ad", permissionIds = new[] { 1, 2 } });
            Assert.Equal(new[] { 1, 2 }, updated["data"]!["permissionIds"]!.AsArray().Select(p => p!.GetValue<int>()));
            Assert.Contains((await Get(admin, "/ApiKey/getApiKeyPermissions"))["data"]!.AsArray(), p => p!["key"]!.GetValue<string>() == "PackageApprove");

            // addClaim adds one permission to a key and returns the new claim's id as data. A
            // second call with the same permission is refused.
            var claim = (await Post(admin, "/ApiKey/addClaim", new { apiKeyId = id, permission = 4 }))["data"]!.GetValue<int>();
            Assert.Equal("Anahtar bu yetkiye zaten sahip", (await Post(admin, "/ApiKey/addClaim", new { apiKeyId = id, permission = 4 }))["message"]!.GetValue<string>());
            Assert.Contains((await Get(admin, "/ApiKey/getPermissions?apiKeyId=" + id))["data"]!.AsArray(), p => p!["id"]!.GetValue<int>() == claim);
            Assert.True((await Get(admin, "/ApiKey/deleteClaim?claimId=" + claim))["success"]!.GetValue<bool>());
            // Once claim 4 is deleted, the key is back to the two permissions from update, so
            // addClaim and deleteClaim touch only their own claim.
            Assert.Equal(2, (await Get(admin, "/ApiKey/getPermissions?apiKeyId=" + id))["data"]!.AsArray().Count);

            Assert.True((await Get(admin, "/ApiKey/delete?id=" + id))["success"]!.GetValue<bool>());
            Assert.Equal("API anahtarı bulunamadı", (await Get(admin, "/ApiKey/getById?id=" + id))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task McpLogin_GivesTheKeysPermissions_RefusesExpiredDeletedAndUnknownKeys()
        {
            var admin = await Admin();
            var key = await CreateKey(admin, 1);
            var plain = key["key"]!.GetValue<string>();
            var agent = _factory.Client((await McpLogin(_factory.Client(), plain))["data"]!["token"]!.GetValue<string>());

            // A key's token acts as the user who made the key, so whoami reports the admin's
            // email.
            Assert.Equal(AdminEmail, (await Get(agent, "/ai/whoami"))["data"]!["email"]!.GetValue<string>());
            // The key holds only permission 1, and content replace needs ContentWrite, so
            // permission 1 isn't ContentWrite.
            Assert.Equal("Bu işlem için API key yetkisi yetersiz (ContentWrite gerekli).", (await Post(agent, "/ai/content/replace", new { pcomIds = new[] { 1 }, find = "a" }))["message"]!.GetValue<string>());
            // The key management routes answer 403 to a key token even though the key belongs to
            // the admin.
            Assert.Equal(403, (int)(await agent.GetAsync("/ApiKey/getAll")).StatusCode);

            // The update sends only id and expiresAt, set one minute in the past, so every later
            // login with this key fails.
            await Post(admin, "/ApiKey/update", new { id = key["id"]!.GetValue<int>(), expiresAt = DateTime.Now.AddMinutes(-1) });
            Assert.False((await McpLogin(_factory.Client(), plain))["success"]!.GetValue<bool>());
            var other = await CreateKey(admin, 1);
            await Get(admin, "/ApiKey/delete?id=" + other["id"]!.GetValue<int>());
            Assert.False((await McpLogin(_factory.Client(), other["key"]!.GetValue<string>()))["success"]!.GetValue<bool>());
            Assert.False((await McpLogin(_factory.Client(), "dk_bilinmeyen"))["success"]!.GetValue<bool>());
            var bare = await CreateKey(admin, 1);
            // The key was made with one permission, so the first entry of getPermissions is its
            // only claim. Deleting it leaves a key with no permissions, and its login is refused.
            var onlyClaim = (await Get(admin, "/ApiKey/getPermissions?apiKeyId=" + bare["id"]!.GetValue<int>()))["data"]![0]!["id"]!.GetValue<int>();
            await Get(admin, "/ApiKey/deleteClaim?claimId=" + onlyClaim);
            Assert.False((await McpLogin(_factory.Client(), bare["key"]!.GetValue<string>()))["success"]!.GetValue<bool>());
            Assert.Equal("Unauthorized: X-Api-Key header gerekli", (await McpLogin(_factory.Client(), null))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Ai_ResolveSearchAndReplaceContent()
        {
            var admin = await Admin();
            var agent = await Agent();
            // Both pages get this unique title as their prefix, so the page search below returns
            // only these two. Single then picks the child by its pageId.
            var title = Unique("Kurumsal");
            var parent = await PublishTests.NewPage(admin, title);
            var child = await PublishTests.NewPage(admin, title + " Ekip", parent);
            // The text puts a no-break space (U+00A0) between "Ekibimiz" and "İstanbul". Place
            // answers with the placed component, whose first child id is the pcom that the /ai
            // content routes address.
            var pcom = (await PublishTests.Place(admin, child, "Ekibimiz\u00a0İstanbul'da çalışır; İstanbulluyuz"))["childComponents"]![0]!["id"]!.GetValue<int>();

            // Searching with the lowercased title still finds the pages, so the page search
            // ignores case.
            var found = (await Get(agent, "/ai/page/search?q=" + title.ToLowerInvariant()))["data"]!.AsArray();
            var fullSlug = found.Single(p => p!["pageId"]!.GetValue<int>() == child)!["fullSlug"]!.GetValue<string>();
            Assert.Equal(child, (await Get(agent, "/ai/page/resolve?path=/" + fullSlug))["data"]!["pageId"]!.GetValue<int>());

            // The query has an ordinary space, yet it matches text that holds U+00A0, so content
            // search treats the two spaces alike. rootPageId=parent also covers the child page.
            var search = await Post(agent, "/ai/content/search", new { query = "Ekibimiz İstanbul", rootPageId = parent });
            Assert.Equal(pcom, search["data"]!["matches"]![0]!["pcomId"]!.GetValue<int>());
            Assert.Contains((await Post(agent, "/ai/content/search", new { query = "ekibimiz" }))["data"]!["matches"]!.AsArray(), m => m!["pcomId"]!.GetValue<int>() == pcom);
            // codepointDebug spells out the value's characters, and the no-break space shows as
            // U+00A0.
            Assert.Contains("U+00A0", (await Get(agent, "/ai/content/pcom/" + pcom))["data"]!["codepointDebug"]!["value"]!.GetValue<string>());

            // Without dryRun, replace only previews, and the next assertion shows the stored value
            // unchanged. With wholeWord, "İstanbul'da" matches because the apostrophe ends the
            // word, but "İstanbulluyuz" doesn't because letters follow.
            var preview = await Post(agent, "/ai/content/replace", new { pcomIds = new[] { pcom }, find = "İstanbul", replaceWith = "Ankara", wholeWord = true });
            Assert.Equal("Ekibimiz\u00a0Ankara'da çalışır; İstanbulluyuz", preview["data"]!["matchDetails"]![0]!["newValue"]!.GetValue<string>());
            Assert.Equal("Ekibimiz\u00a0İstanbul'da çalışır; İstanbulluyuz", (await Get(agent, "/ai/content/pcom/" + pcom))["data"]!["value"]!.GetValue<string>());

            await Post(agent, "/ai/content/replace", new { pcomIds = new[] { pcom }, find = "İstanbul", replaceWith = "Ankara", wholeWord = true, dryRun = false });
            Assert.Equal("Ekibimiz\u00a0Ankara'da çalışır; İstanbulluyuz", (await Get(agent, "/ai/content/pcom/" + pcom))["data"]!["value"]!.GetValue<string>());
            // Once the write is done, no whole-word "İstanbul" is left, so the same request now
            // changes nothing.
            Assert.Equal(0, (await Post(agent, "/ai/content/replace", new { pcomIds = new[] { pcom }, find = "İstanbul", replaceWith = "Ankara", wholeWord = true }))["data"]!["totalChanged"]!.GetValue<int>());

            var rootPcom = (await PublishTests.Place(admin, parent, "Ankara ofisi"))["childComponents"]![0]!["id"]!.GetValue<int>();
            // Without wholeWord and with rootPageId, replace covers the parent's new "Ankara
            // ofisi" and the child's "Ankara'da". Each holds one match, so totalChanged is 2.
            var replaced = await Post(agent, "/ai/content/replace", new { rootPageId = parent, find = "Ankara", replaceWith = "İzmir", dryRun = false });
            Assert.Equal(2, replaced["data"]!["totalChanged"]!.GetValue<int>());
            Assert.Equal("İzmir ofisi", (await Get(agent, "/ai/content/pcom/" + rootPcom))["data"]!["value"]!.GetValue<string>());
            Assert.Equal("Ekibimiz\u00a0İzmir'da çalışır; İstanbulluyuz", (await Get(agent, "/ai/content/pcom/" + pcom))["data"]!["value"]!.GetValue<string>());
        }

        [Fact]
        public async Task Ai_Packages_SubmitListRejectApproveAndBackgroundJobsReachProd()
        {
            var admin = await Admin();
            var agent = await Agent();
            using var prod = new ProdInstance(_factory);
            // From here on, pages approved on this backend are checked by reading them back from
            // prod through prodAdmin.
            await prod.BecomeNextServer();
            var prodAdmin = prod.Client(await prod.Token());
            var prodKey = (await CreateKey(prodAdmin, 1, 2, 3, 4, 5))["key"]!.GetValue<string>();
            // The key is made on prod with all five permissions. It is written into this backend's
            // live configuration, where later reads of BaseConfig:NextServerApiKey find it.
            _factory.Services.GetRequiredService<IConfiguration>()["BaseConfig:NextServerApiKey"] = prodKey;
            var first = await PublishTests.NewPage(admin, "AI Birinci");
            var second = await PublishTests.NewPage(admin, "AI İkinci");

            await Post(agent, "/ai/package/submit", new { pageIds = new[] { first, second } });
            Assert.Equal("pending", (await Get(agent, $"/ai/package/status?ids={first}"))["data"]![0]!["status"]!.GetValue<string>());
            Assert.Contains((await Get(agent, "/ai/package/list?status=pending"))["data"]!["packages"]!.AsArray(), p => p!["pageId"]!.GetValue<int>() == second);
            // Approving the first page marks it live, and prod then returns it under the same id
            // with the same title.
            var approved = await Post(agent, "/ai/package/approve", new { pageIds = new[] { first } });
            Assert.Equal("live", approved["data"]!["newStatuses"]![first.ToString()]!.GetValue<string>());
            Assert.Equal("AI Birinci", (await Get(prodAdmin, "/page/getbyid?id=" + first))["title"]!.GetValue<string>());
            await Post(agent, "/ai/package/reject", new { pageIds = new[] { second }, reason = "eksik" });
            // After a rejection, a status query for the page returns no entry at all.
            Assert.Empty((await Get(agent, $"/ai/package/status?ids={second}"))["data"]!.AsArray());

            async Task<JsonNode> Finished(JsonNode started)
            {
                var path = "/ai/job-status/" + started["data"]!["jobId"]!.GetValue<string>();
                // The for-increment waits 200 ms after each poll, so this gives up after about 20
                // seconds. It returns the first job state that is no longer "processing" and
                // otherwise throws with the path.
                for (var tries = 0; tries < 100; tries++, await Task.Delay(200))
                {
                    var job = (await Get(agent, path))["data"]!;
                    if (job["status"]!.GetValue<string>() != "processing") return job;
                }
                throw new TimeoutException(path);
            }
            // This key owner gets its rights from UserClient with the arguments shown, and they
            // don't cover every page. So submit-all and approve-all are refused up front for this
            // owner's key even though the key holds all five permissions: a key can't reach past
            // its owner's page rights.
            var keyOwner = await _factory.UserClient(new[] { 1001 }, first.ToString());
            var withoutPublishRight = _factory.Client((await McpLogin(_factory.Client(), (await CreateKey(keyOwner, 1, 2, 3, 4, 5))["key"]!.GetValue<string>()))["data"]!["token"]!.GetValue<string>());
            Assert.Equal("Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz", (await Post(withoutPublishRight, "/ai/package/submit-all", new { }))["message"]!.GetValue<string>());
            // The admin's submit-all runs as a background job and answers with a jobId, which
            // Finished polls until the job is done.
            Assert.Equal("done", (await Finished(await Post(agent, "/ai/package/submit-all", new { })))["status"]!.GetValue<string>());
            // The rejected second page is pending again after submit-all.
            Assert.Contains((await Get(agent, "/ai/package/list?status=pending"))["data"]!["packages"]!.AsArray(), p => p!["pageId"]!.GetValue<int>() == second);
            Assert.Equal("Yetkinizin olmadığı sayfaya erişmeye çalışıyorsunuz", (await Post(withoutPublishRight, "/ai/package/approve-all", new { }))["message"]!.GetValue<string>());
            var all = await Finished(await Post(agent, "/ai/package/approve-all", new { }));
            // approve-all makes the second page live, and prod returns it under the same id.
            Assert.Equal("live", all["data"]!["newStatuses"]![second.ToString()]!.GetValue<string>());
            Assert.Equal("AI İkinci", (await Get(prodAdmin, "/page/getbyid?id=" + second))["title"]!.GetValue<string>());
        }

        [Fact]
        public async Task Ai_Seo_AuditSetLinkCheckAltTextAnalyzeAndCannibalization()
        {
            var admin = await Admin();
            var agent = await Agent();
            // The unique keyword ties the audit, analysis and cannibalization results to these two
            // pages only.
            var keyword = Unique("anahtar");
            var parent = await PublishTests.NewPage(admin, keyword + " Ana");
            var child = await PublishTests.NewPage(admin, keyword + " Alt", parent);
            await PublishTests.Place(admin, parent, $"<h1>{keyword}</h1><p>Bir iki üç.</p>");
            await PublishTests.Place(admin, child, $"<p>{keyword} <a href=\"/site/calls\">iyi</a> <a href=\"/yok\">kırık</a> <img src=\"/a.png\"></p>");

            var audit = (await Post(agent, "/ai/seo/audit", new { rootPageId = parent, includeDrafts = true, checks = new[] { "missing_description" } }))["data"]!;
            // Neither page has a meta description yet, so both are counted, with drafts included.
            Assert.Equal(2, audit["results"]![0]!["count"]!.GetValue<int>());

            // Without dryRun, seo/set only reports would_update. The call after it with dryRun
            // false writes, and the audit drops to 1, the parent.
            var preview = (await Post(agent, "/ai/seo/set", new { pageIds = new[] { child }, metaDescription = "Açıklama" }))["data"]!;
            Assert.Equal("would_update", preview["details"]![0]!["result"]!.GetValue<string>());
            await Post(agent, "/ai/seo/set", new { pageIds = new[] { child }, metaDescription = "Açıklama", dryRun = false });
            Assert.Equal(1, (await Post(agent, "/ai/seo/audit", new { rootPageId = parent, includeDrafts = true, checks = new[] { "missing_description" } }))["data"]!["results"]![0]!["count"]!.GetValue<int>());

            var links = (await Post(agent, "/ai/seo/linkcheck", new { rootPageId = parent, siteBaseUrl = _factory.StandInUrl }))["data"]!;
            Assert.Equal(2, links["uniqueLinks"]!.GetValue<int>());
            Assert.EndsWith("/yok", links["problems"]!.AsArray().Single()!["url"]!.GetValue<string>());

            var alt = (await Post(agent, "/ai/seo/alt-text-audit", new { rootPageId = parent, includeDrafts = true }))["data"]!;
            Assert.Equal("/a.png", alt["items"]!.AsArray().Single()!["imgSrc"]!.GetValue<string>());

            // The parent holds the keyword as its h1 and was never given a description.
            var analyzed = (await Post(agent, "/ai/seo/content-analyze", new { pageId = parent }))["data"]!;
            Assert.Equal(keyword, analyzed["h1"]![0]!.GetValue<string>());
            Assert.True(analyzed["metaQuality"]!["descriptionMissing"]!.GetValue<bool>());

            // Both pages contain the keyword, so it counts 2 pages and is flagged as
            // cannibalizing.
            var cannibal = (await Post(agent, "/ai/seo/keyword-cannibalization", new { keywords = new[] { keyword }, rootPageId = parent, includeDrafts = true }))["data"]!;
            Assert.True(cannibal["results"]![0]!["cannibalizing"]!.GetValue<bool>());
            Assert.Equal(2, cannibal["results"]![0]!["pageCount"]!.GetValue<int>());
        }
    }
}
