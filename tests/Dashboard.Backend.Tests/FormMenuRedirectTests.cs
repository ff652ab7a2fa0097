using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using ClosedXML.Excel;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// The BackendFactory comes in through the constructor of an xUnit "backend" collection class,
    /// so data from other tests in the collection can already exist; assertions narrow to the IDs,
    /// types or date ranges each test creates.
    /// </summary>
    [Collection("backend")]
    public class FormMenuRedirectTests
    {
        private readonly BackendFactory _factory;

        public FormMenuRedirectTests(BackendFactory factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Asks the factory for a new token with its default credentials on every call and wraps it
        /// in an authenticated client.
        /// </summary>
        private async Task<HttpClient> Admin() => _factory.Client(await _factory.Token());

        /// <summary>An identity number as the site stores it (see GenericHelper.Decrypt).</summary>
        private static string Encrypted(string plain)
        {
            // SHA-256 of the fixed passphrase gives a 32-byte AES-256 key, and Aes.Create supplies
            // a random IV. CBC with the default PKCS7 padding turns the 11-byte "12345678901" into
            // 16 bytes of ciphertext. The IV is written first, so the result is 32 bytes, or 44
            // Base64 characters, and a reader must split off the first 16 bytes as the IV.
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes("local-form-encryption-key"));
            return Convert.ToBase64String(aes.IV.Concat(aes.EncryptCbc(Encoding.UTF8.GetBytes(plain), aes.IV)).ToArray());
        }

        /// <summary>
        /// Creates the form and then takes the last entry of /form/getall as the new one, so the
        /// helper depends on that list ending with the newest record.
        /// </summary>
        private static async Task<JsonNode> CreateForm(HttpClient client, int type, string date, params (string Name, string Value)[] fields)
        {
            await Post(client, "/form/create", new { form = new { frM_Type = type, frM_Date = date, formDatas = fields.Select(f => new { fdT_Name = f.Name, fdT_Value = f.Value }) } });
            return (await Get(client, "/form/getall"))["data"]!.AsArray().Last()!;
        }

        /// <summary>
        /// Flattens a list response into plain strings, turning data.datas[i].data[j].value into
        /// row i, cell j, in column order.
        /// </summary>
        private static List<List<string>> Rows(JsonNode list) =>
            list["data"]!["datas"]!.AsArray().Select(r => r!["data"]!.AsArray().Select(c => c!["value"]!.GetValue<string>()).ToList()).ToList();

        [Fact]
        public async Task Forms_CreateUpdateDelete_GetAllAndById_WithAuditRows()
        {
            var admin = await Admin();
            var form = await CreateForm(admin, 2, "2026-11-02T09:00:00", ("Ad", "Ali"));
            var id = form["frM_ID"]!.GetValue<int>();

            Assert.True((await Post(admin, "/form/update", new { form = new { frM_ID = id, frM_Type = 2, frM_Date = "2026-11-02T09:00:00", formDatas = new[] { new { fdT_Name = "Ad", fdT_Value = "Veli" } } } }))["success"]!.GetValue<bool>());
            Assert.Equal("Veli", (await Get(admin, "/form/getbyid?id=" + id))["data"]!["formDatas"]![0]!["fdT_Value"]!.GetValue<string>());
            Assert.True((await Post(admin, "/form/delete", new { form = new { frM_ID = id } }))["success"]!.GetValue<bool>());
            Assert.Equal("Form bulunamadı", (await Get(admin, "/form/getbyid?id=" + id))["message"]!.GetValue<string>());

            // The log holds every table's entries, so it is filtered to FRM_FORM and the ID of
            // this form.
            var audit = (await Get(admin, "/log/getall"))["data"]!.AsArray().Where(l => l!["tableName"]!.GetValue<string>() == "FRM_FORM" && l["recordId"]!.GetValue<int>() == id);
            // The log comes back newest first, so the three actions appear in reverse order of how
            // they were made.
            Assert.Equal(new[] { "DELETE", "EDIT", "ADD" }, audit.Select(l => l!["action"]!.GetValue<string>()));
        }

        [Fact]
        public async Task FormList_PivotsDateRangePagesAndMasks_LocallyAndThroughProd()
        {
            var admin = await Admin();
            // The first form falls before the requested range and must stay out of the count.
            await CreateForm(admin, 3, "2025-03-05T10:00:00", ("Ad", "Eski"));
            await CreateForm(admin, 3, "2025-03-06T10:00:00", ("Ad", "Ayşe"), ("TCKN", Encrypted("12345678901")), ("file", "cv.pdf"));
            await CreateForm(admin, 3, "2025-03-07T10:00:00", ("Ad", "Can"), ("file", ""));

            // isPreprod=true keeps the query on the local instance. The range holds two forms, so
            // pageSize=1 gives two pages. Page 2 holding Ayşe rather than the later Can shows that
            // the list is sorted newest first.
            var local = await Get(admin, "/form/list?typeId=3&isPreprod=true&startDate=2025-03-06&endDate=2025-03-07&page=2&pageSize=1");
            // Columns are the union of all field names in the range, uppercased, framed by ID and
            // the record date.
            Assert.Equal(new[] { "ID", "AD", "TCKN", "FILE", "KAYIT TARİHİ" }, local["data"]!["fields"]!.AsArray().Select(f => f!.GetValue<string>()));
            Assert.Equal(2, local["data"]!["totalCount"]!.GetValue<int>());
            // Skip(1) drops the ID column. TCKN is decrypted and masked: the first two digits and
            // the last digit stay visible, with eight stars between them, for 11 characters in
            // all.
            Assert.Equal(new[] { "Ayşe", "12********1", "cv.pdf" }, Rows(local).Single().Skip(1).Take(3));
            Assert.Equal(3, (await Get(admin, "/form/GetTotalCounts?typeId=3"))["data"]!["datas"]!.AsArray().Count);
            // An anonymous client is used, so form types must be readable without a token.
            Assert.Contains((await Get(_factory.Client(), "/form/form-types"))["data"]!.AsArray(), t => t!["description"]!.GetValue<string>() == "E-Bülten Kaydı");

            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            await CreateForm(prod.Client(await prod.Token()), 3, "2025-03-06T10:00:00", ("Ad", "Prod Kişi"), ("file", "dilekce.pdf"));
            // With no isPreprod the list comes from the prod instance, so no local form appears.
            // onlyContainsFile drops forms whose file field is missing or empty.
            var proxied = await Get(admin, "/form/list?typeId=3&startDate=2025-01-01&endDate=2025-12-31&onlyContainsFile=true");
            Assert.Equal("Prod Kişi", Rows(proxied).Single()[1]);
            Assert.Equal(1, proxied["data"]!["containsFileCount"]!.GetValue<int>());
        }

        [Fact]
        public async Task FormExport_CsvLocalAndThroughProd_AndDownloadAllStaysInItsFolder()
        {
            var admin = await Admin();
            // One value holds the CSV delimiter and the other starts with "=".
            await CreateForm(admin, 1, "2025-05-05T10:00:00", ("Mesaj", "Merhaba; iyi günler"), ("Not", "=1+1"));
            var csv = await admin.GetStringAsync("/form/export?typeid=1&isPreprod=true&startDate=2025-05-05&endDate=2025-05-05");
            // Fields are separated by ";". The value holding ";" is quoted, and the value starting
            // with "=" gets a leading apostrophe so a spreadsheet reads it as text, not as a
            // formula.
            Assert.Contains("\"Merhaba; iyi günler\";'=1+1;", csv);
            // When endDate is left out, the export still includes the form.
            Assert.Contains("Merhaba; iyi günler", await admin.GetStringAsync("/form/export?typeid=1&isPreprod=true&startDate=2025-05-01"));

            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            await CreateForm(prod.Client(await prod.Token()), 1, "2025-05-05T10:00:00", ("Mesaj", "Prod mesajı"));
            // Without isPreprod, the export returns the prod instance's form.
            Assert.Contains("Prod mesajı", await admin.GetStringAsync("/form/export?typeid=1&startDate=2025-05-05&endDate=2025-05-05"));

            Directory.CreateDirectory(_factory.ContactFormFiles);
            System.IO.File.WriteAllText(Path.Combine(_factory.ContactFormFiles, "cv.pdf"), "cv");
            // This file sits one level above the allowed folder, and yok.pdf is never written.
            System.IO.File.WriteAllText(Path.Combine(_factory.ContactFormFiles, "..", "gizli.txt"), "gizli");
            var zip = await admin.PostAsJsonAsync("/form/downloadAll", new { files = new[] { "cv.pdf", "../gizli.txt", "yok.pdf" } });
            using var archive = new System.IO.Compression.ZipArchive(await zip.Content.ReadAsStreamAsync());
            // Only the name that resolves inside ContactFormFiles and exists on disk becomes an
            // entry. The "../" path and the missing file are silently left out, and the request
            // does not fail.
            Assert.Equal(new[] { "cv.pdf" }, archive.Entries.Select(e => e.FullName));
        }

        [Fact]
        public async Task FormData_SearchesTheSiteFormList()
        {
            var admin = await Admin();
            using var site = new HttpClient();
            await site.PostAsJsonAsync(_factory.StandInUrl + "/api/form", new { typeId = 2, fields = new Dictionary<string, string> { ["Ad"] = "Zeynep", ["Mesaj"] = "başvuru-42" } });
            await site.PostAsJsonAsync(_factory.StandInUrl + "/api/form", new { typeId = 2, fields = new Dictionary<string, string> { ["Ad"] = "Mert", ["Mesaj"] = "soru" } });

            // searchValue is a JSON object whose Text property is the search term, escaped as a
            // whole for the query string.
            var found = (await Get(admin, "/form/data?typeId=2&searchValue=" + Uri.EscapeDataString("{\"Text\":\"başvuru-42\"}")))["data"]!;
            // Only the matching form comes back, and its field values are returned in the order
            // they were posted.
            Assert.Equal(new[] { "Zeynep", "başvuru-42" }, found["datas"]!.AsArray().Select(d => d!["fdT_Value"]!.GetValue<string>()));
            // The message ends with the query sent to the site, where "ş" is UTF-8 percent-encoded
            // as %C5%9F.
            Assert.EndsWith("search=ba%C5%9Fvuru-42", found["message"]!.GetValue<string>());
        }

        /// <summary>
        /// Each key is prefixed with "menuDto." so the form fields bind to the endpoint's menuDto
        /// object rather than to top-level parameters.
        /// </summary>
        private static async Task<JsonNode> PostMenu(HttpClient admin, string path, Dictionary<string, string> fields) =>
            await Json(await admin.PostAsync(path, new FormUrlEncodedContent(fields.ToDictionary(f => "menuDto." + f.Key, f => f.Value))));

        [Fact]
        public async Task Menus_ListByParentGetCreateUpdateCopyDeleteWithChildren()
        {
            var admin = await Admin();
            // Builds a three-level tree of top, child and grandchild (Ekip), which the copy and
            // delete steps later depend on.
            var top = (await PostMenu(admin, "/menu/create", new() { ["title"] = "Kurumsal", ["order"] = "1", ["status"] = "1", ["menuClass"] = "ust" }))["data"]!["id"]!.GetValue<int>();
            var child = (await PostMenu(admin, "/menu/create", new() { ["title"] = "Hakkımızda", ["parentId"] = top.ToString(), ["order"] = "2", ["status"] = "1" }))["data"]!["id"]!.GetValue<int>();
            await PostMenu(admin, "/menu/create", new() { ["title"] = "Ekip", ["parentId"] = child.ToString(), ["order"] = "1", ["status"] = "1" });
            Assert.Contains((await Get(admin, "/menu/getall"))["data"]!.AsArray(), m => m!["id"]!.GetValue<int>() == top && m["menuClass"]!.GetValue<string>() == "ust");

            // The string "null" for image comes back as a JSON null, not as the text "null".
            var updated = await PostMenu(admin, "/menu/update", new() { ["id"] = child.ToString(), ["title"] = "Biz Kimiz", ["parentId"] = top.ToString(), ["order"] = "1", ["status"] = "1", ["image"] = "null" });
            Assert.Null(updated["data"]!["image"]);
            Assert.Equal("Biz Kimiz", (await Get(admin, "/menu/getbyid?id=" + child))["data"]!["title"]!.GetValue<string>());

            // The copy goes under the same parent with " - Kopya" appended to its title, and it
            // takes the original's sub-menus with it.
            var copy = (await Get(admin, "/menu/copy?menuId=" + child))["data"]!["id"]!.GetValue<int>();
            Assert.Equal(new[] { "Biz Kimiz", "Biz Kimiz - Kopya" }, (await Get(admin, "/menu/getall?parentId=" + top))["data"]!.AsArray().Select(m => m!["title"]!.GetValue<string>()).OrderBy(t => t));
            Assert.Equal("Ekip", (await Get(admin, "/menu/getall?parentId=" + copy))["data"]![0]!["title"]!.GetValue<string>());
            // recordId may be absent on some log rows, hence the null-conditional read and the
            // int? array.
            var audit = (await Get(admin, "/log/getall"))["data"]!.AsArray().Where(l => l!["tableName"]!.GetValue<string>() == "MNU_MENU" && new int?[] { child, copy }.Contains(l["recordId"]?.GetValue<int>()));
            // Newest first: the copy logs one COPY entry and no ADD. The update of the child and
            // its creation follow, with the type values the log stores.
            Assert.Equal(new[] { ("COPY", 1), ("EDIT", 2), ("ADD", 1) }, audit.Select(l => (l!["action"]!.GetValue<string>(), l["type"]!.GetValue<int>())));

            // Deleting the top menu removes its whole subtree, including the copy's children and
            // the moved child.
            Assert.True((await Get(admin, "/menu/delete?menuId=" + top))["success"]!.GetValue<bool>());
            Assert.Empty((await Get(admin, "/menu/getall?parentId=" + copy))["data"]!.AsArray());
            Assert.Equal("Menü bulunamadı", (await Get(admin, "/menu/getbyid?id=" + child))["message"]!.GetValue<string>());
            Assert.Contains("GET /cache/clear?token=local-cache-token", (await new HttpClient().GetFromJsonAsync<string[]>(_factory.StandInUrl + "/site/calls"))!);
        }

        [Fact]
        public async Task Redirects_UploadCsvAndXlsx_DownloadParseAndPushToProd()
        {
            var admin = await Admin();
            // The first CSV row is a header; getall returning a single redirect shows that it is
            // skipped.
            var csv = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("Kaynak,Hedef\n/eski,/yeni\n")), "file", "liste.csv" } };
            Assert.True((await Json(await admin.PostAsync("/redirect/upload", csv)))["success"]!.GetValue<bool>());
            // getall answers an anonymous client.
            Assert.Equal("/yeni", (await Get(_factory.Client(), "/redirect/getall"))["data"]!.AsArray().Single()!["destination"]!.GetValue<string>());

            using var workbook = new XLWorkbook();
            var sheet = workbook.AddWorksheet("Yonlendirmeler");
            // This sheet has no header row, so both rows become redirects, including the second,
            // which has no destination cell.
            sheet.Cell(1, 1).Value = "/kampanya";
            sheet.Cell(1, 2).Value = "https://example.com/kampanya";
            sheet.Cell(2, 1).Value = "/duyuru";
            var stream = new MemoryStream();
            workbook.SaveAs(stream);
            var xlsx = new MultipartFormDataContent { { new ByteArrayContent(stream.ToArray()), "file", "liste.xlsx" } };
            await admin.PostAsync("/redirect/upload", xlsx);
            var parsed = (await Get(_factory.Client(), "/redirect/getall"))["data"]!.AsArray();
            // The list holds only the spreadsheet's sources, so an upload replaces the earlier CSV
            // redirects instead of adding to them.
            Assert.Equal(new[] { "/kampanya", "/duyuru" }, parsed.Select(r => r!["source"]!.GetValue<string>()));
            Assert.Equal("application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", (await admin.GetAsync("/redirect/download")).Content.Headers.ContentType!.MediaType);

            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();
            // pushprod sends the local list to the prod instance, which then holds both
            // spreadsheet redirects.
            Assert.True((await Json(await admin.PostAsync("/redirect/pushprod", null)))["success"]!.GetValue<bool>());
            Assert.Equal(2, (await Get(prod.Client(), "/redirect/getall"))["data"]!.AsArray().Count);
            var forged = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes("/a,/b\n")), "file", "x.csv" } };
            // A direct push to prod with a wrong token is refused with 401, whatever file is sent.
            Assert.Equal(HttpStatusCode.Unauthorized, (await prod.Client().PostAsync("/redirect/push?token=yanlis", forged)).StatusCode);
        }
    }
}
