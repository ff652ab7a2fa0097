/*
 * Exercises folders, files and multiple-file groups over HTTP, checking both the JSON answers and
 * the bytes written under the factory's upload root. Uploads are multipart forms of plain-text
 * parts. OnDisk turns a returned link into a path under UploadRoot and reads it. Folders, page
 * types, pages and components get Guid-suffixed names because the database is shared. The last
 * test also starts a ProdInstance on the factory and checks that publishing carries a group's
 * items and files across to it.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dashboard.Backend.DAL.Entity;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    [Collection("backend")]
    public class FileTests
    {
        private readonly BackendFactory _factory;

        public FileTests(BackendFactory factory)
        {
            _factory = factory;
        }

        private static string Unique(string name) => name + Guid.NewGuid().ToString("N")[..8];

        private async Task<HttpClient> Admin() => _factory.Client(await _factory.Token());

        private static ByteArrayContent FileContent(string text)
        {
            var content = new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(text));
            content.Headers.ContentType = new MediaTypeHeaderValue("text/plain");
            return content;
        }

        /// <summary>
        /// Each field becomes a string part. Every file goes under the same fileField name, with
        /// its tuple name used as the multipart filename.
        /// </summary>
        private static async Task<JsonNode> Upload(HttpClient admin, string path, Dictionary<string, string> fields, string fileField, params (string Name, string Text)[] files)
        {
            var form = new MultipartFormDataContent();
            foreach (var (key, value) in fields)
            {
                form.Add(new StringContent(value), key);
            }
            foreach (var (name, text) in files)
            {
                form.Add(FileContent(text), fileField, name);
            }
            return await Json(await admin.PostAsync(path, form));
        }

        /// <summary>
        /// Drops the leading "uploads/" (8 characters), so "uploads/x/rapor.txt" is read from
        /// UploadRoot/x/rapor.txt.
        /// </summary>
        private string OnDisk(string link) => System.IO.File.ReadAllText(Path.Combine(_factory.UploadRoot, link.Substring("uploads/".Length)));

        /// <summary>
        /// Leaving parentID null creates a top-level folder. The answer's data is the new folder's
        /// id.
        /// </summary>
        private static async Task<int> Folder(HttpClient admin, string name, int? parentID = null) =>
            (await Post(admin, "/file/createfolder", new { name, parentID, useSlugPath = true }))["data"]!.GetValue<int>();

        [Fact]
        public async Task Folders_CreateEditDelete_NotWhileTheyHoldFiles()
        {
            var admin = await Admin();
            var name = Unique("Belgeler");
            var parent = await Folder(admin, name);
            var child = await Folder(admin, "Alt");
            // The same name again at top level is refused.
            Assert.Equal("Bu isimde bir klasör zaten var", (await Post(admin, "/file/createfolder", new { name }))["message"]!.GetValue<string>());

            // One form edit both renames the child and moves it under parent, so it then lists as
            // parent's only folder.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = child.ToString(), ["name"] = "Raporlar", ["parentID"] = parent.ToString() });
            Assert.True((await Json(await admin.PostAsync("/file/editfolder", form)))["success"]!.GetValue<bool>());
            var listed = (await Get(admin, "/file/list?id=" + parent))["data"]!["folders"]!.AsArray().Single()!;
            Assert.Equal("Raporlar", listed["flT_Name"]!.GetValue<string>());

            await Upload(admin, "/file/uploadfile", new() { ["typeId"] = child.ToString() }, "files", ("a.txt", "a"));
            // The file sits in the child folder, yet deleting parent is refused. The check
            // therefore covers subfolders.
            Assert.Equal("Klasörde dosya bulunduğu için silinemez", (await Post(admin, "/file/deletefolder", new { id = parent }))["message"]!.GetValue<string>());
            var empty = await Folder(admin, Unique("Boş"));
            await Folder(admin, "İç", empty);
            // A folder that holds only an empty subfolder can be deleted, and listing it
            // afterwards gives the not-found message.
            Assert.True((await Post(admin, "/file/deletefolder", new { id = empty }))["success"]!.GetValue<bool>());
            Assert.Equal("Klasör bulunamadı", (await Get(admin, "/file/list?id=" + empty))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Files_UploadSoftAndNormal_ListSearchRenameOrderDelete()
        {
            var admin = await Admin();
            var folderName = Unique("Arsiv");
            var folder = await Folder(admin, folderName);
            // With saveName set, the original names are kept, but the "../../" of the second name
            // is dropped and it is saved inside the folder. The links use the folder name in lower
            // case.
            var uploaded = await Upload(admin, "/file/uploadfile", new() { ["typeId"] = folder.ToString(), ["saveName"] = "true" }, "files", ("rapor.txt", "birinci"), ("../../kacak.txt", "ikinci"));
            var links = uploaded["data"]!.AsArray().Select(r => r!["link"]!.GetValue<string>()).ToList();
            Assert.Equal(new[] { $"uploads/{folderName.ToLower()}/rapor.txt", $"uploads/{folderName.ToLower()}/kacak.txt" }, links);
            Assert.Equal("birinci", OnDisk(links[0]));

            var soft = await Upload(admin, "/file/softupload", new() { ["typeId"] = folder.ToString(), ["saveName"] = "true" }, "files", ("rapor.txt", "yeni"));
            // softupload does not overwrite: for a name already in the folder it answers a
            // per-file message in the data array.
            Assert.Equal("Bu isimde bir dosya bu klasörde zaten mevcut.", soft["data"]![0]!["message"]!.GetValue<string>());
            await admin.PostAsync("/file/editfolder", new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = folder.ToString(), ["name"] = folderName + " Eski" }));
            // After the folder is renamed, uploadfile with the same name overwrites the old file,
            // and the first link still reads back the new text.
            await Upload(admin, "/file/uploadfile", new() { ["typeId"] = folder.ToString(), ["saveName"] = "true" }, "files", ("rapor.txt", "yeni"));
            Assert.Equal("yeni", OnDisk(links[0]));
            // numberName replaces the file name with digits, keeping the extension.
            var numbered = await Upload(admin, "/file/uploadfile", new() { ["typeId"] = folder.ToString(), ["numberName"] = "true" }, "files", ("x.txt", "3"));
            Assert.Matches(@"/\d+\.txt$", numbered["data"]![0]!["link"]!.GetValue<string>());

            var files = (await Get(admin, "/file/list?id=" + folder))["data"]!["files"]!.AsArray();
            // Three files: rapor.txt, which was replaced rather than added, kacak.txt and the
            // numbered one.
            Assert.Equal(3, files.Count);
            var ids = files.Select(f => f!["fL_ID"]!.GetValue<int>()).ToList();
            // Starting from [0,1,2]: moving ids[1] up gives [1,0,2], then order 1 for ids[2] gives
            // [2,1,0].
            await Post(admin, "/file/reorder", new { id = ids[1], direction = "up" });
            await Post(admin, "/file/setorder", new { id = ids[2], order = 1 });
            Assert.Equal(new[] { ids[2], ids[1], ids[0] }, (await Get(admin, "/file/list?id=" + folder))["data"]!["files"]!.AsArray().Select(f => f!["fL_ID"]!.GetValue<int>()));
            // The first file cannot move up.
            Assert.Equal("Geçersiz sıra", (await Post(admin, "/file/reorder", new { id = ids[2], direction = "up" }))["message"]!.GetValue<string>());

            // A user whose role has only permission 600 gets 403 on rename.
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, (await (await _factory.UserClient(new[] { 600 })).PostAsJsonAsync("/file/rename", new { id = ids[0], name = "x" })).StatusCode);
            await Post(admin, "/file/rename", new { id = ids[0], name = folderName + " Raporu" });
            // The search matches the renamed file with an upper-case key and a partial second
            // word.
            Assert.Equal(ids[0], (await Get(admin, "/file/search?key=" + folderName.ToUpper() + " rap"))["data"]![0]!["fL_ID"]!.GetValue<int>());
            Assert.True((await Post(admin, "/file/delete", new { id = ids[0] }))["success"]!.GetValue<bool>());
            // Deleting the file also removes it from disk.
            Assert.False(System.IO.File.Exists(Path.Combine(_factory.UploadRoot, links[0].Substring("uploads/".Length))));
        }

        /// <summary>A page with a multiple-file group on it; answers the group's page component id.</summary>
        private static async Task<int> Group(HttpClient admin)
        {
            // The group definition is created with typeId 14 and placed with no container. The
            // helper returns the placement id.
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["name"] = "Tip", ["slug"] = Unique("tip"), ["status"] = "1" });
            var typeId = (await Json(await admin.PostAsync("/PageType/create", form)))["data"]!["id"]!.GetValue<int>();
            var page = (await Post(admin, "/page/Add", new { title = Unique("Yatırımcı"), slug = Unique("yatirimci"), typeId, status = 1, lang = "tr" }))["data"]!["paG_ID"]!.GetValue<int>();
            var component = (await Post(admin, "/component/create", new { componentDto = new { name = "Dosyalar", slug = Unique("dosyalar"), typeId = 14 } }))["data"]!.GetValue<int>();
            return (await Post(admin, "/pagecomponent/add", new { pageID = page, componentID = component, name = "Dosyalar", status = "1" }))["data"]!["id"]!.GetValue<int>();
        }

        /// <summary>
        /// pageSize 50 fetches every item of these small groups in one page.
        /// </summary>
        private static async Task<List<JsonNode>> Items(HttpClient admin, int group) =>
            (await Get(admin, $"/pagecomponent/listpaged?parentId={group}&pageSize=50"))["data"]!["items"]!.AsArray().Select(i => i!).ToList();

        [Fact]
        public async Task MultipleFileGroup_UploadAddUrlEditOrderAndFolder()
        {
            var admin = await Admin();
            var other = await Folder(admin, Unique("Hedef"));
            var group = await Group(admin);
            var folder = (await Get(admin, "/multiplefile/folder?pcomId=" + group))["data"]!;
            // A group starts with a default folder under the path asserted here. Before any
            // upload, setfolder can move it to another folder.
            Assert.StartsWith("/uploads/Sayfa Dosyaları/", folder["path"]!.GetValue<string>());
            Assert.True((await Post(admin, "/multiplefile/setfolder", new { pcomId = group, folderId = other }))["success"]!.GetValue<bool>());
            Assert.Equal(other, (await Get(admin, "/multiplefile/folder?pcomId=" + group))["data"]!["id"]!.GetValue<int>());
            Assert.NotEqual(other, folder["id"]!.GetValue<int>());

            // displayNamesJson and datesJson are JSON arrays matched to the files by position.
            var uploaded = await Upload(admin, "/multiplefile/upload", new() { ["pcomId"] = group.ToString(), ["displayNamesJson"] = "[\"Faaliyet Raporu\",\"Bilanço\"]", ["datesJson"] = "[\"2026-03-01\",\"2026-04-15\"]" }, "postedFiles", ("a.pdf", "A"), ("b.pdf", "B"));
            var results = uploaded["data"]!["items"]!.AsArray();
            Assert.Equal("A", OnDisk(results[0]!["value"]!.GetValue<string>()));
            // Once a file has been uploaded, the group's folder can no longer change.
            Assert.Equal("Dosya yüklendikten sonra klasör değiştirilemez", (await Post(admin, "/multiplefile/setfolder", new { pcomId = group, folderId = other }))["message"]!.GetValue<string>());
            // addurl trims surrounding spaces and takes the last path segment as fileName.
            var url = (await Post(admin, "/multiplefile/addurl", new { pcomId = group, url = " https://example.com/docs/sunum.pdf ", date = "2026-05-01" }))["data"]!;
            Assert.Equal("sunum.pdf", url["fileName"]!.GetValue<string>());

            var second = results[1]!["id"]!.GetValue<int>();
            // updateitem takes multipart fields for the item, its name, its date and an optional
            // replacement file.
            var form = new MultipartFormDataContent { { new StringContent(second.ToString()), "itemId" }, { new StringContent("Yeni Bilanço"), "displayName" }, { new StringContent("2026-06-30"), "date" }, { FileContent("B2"), "postedFile", "b2.pdf" } };
            var edited = (await Json(await admin.PostAsync("/multiplefile/updateitem", form)))["data"]!;
            Assert.Equal("B2", OnDisk(edited["value"]!.GetValue<string>()));

            var items = await Items(admin, group);
            Assert.Equal(new[] { "Faaliyet Raporu", "Yeni Bilanço", "sunum.pdf" }, items.Select(i => i["name"]!.GetValue<string>()));
            Assert.Equal(new DateTime(2026, 6, 30), items[1]["valuedate"]!.GetValue<DateTime>());

            // From [A, B, url]: moving url up gives [A, url, B]. Order 99 then puts B last, where
            // it already is.
            await Post(admin, "/multiplefile/reorder", new { itemId = url["id"]!.GetValue<int>(), direction = "up" });
            await Post(admin, "/multiplefile/setorder", new { itemId = second, order = 99 });
            Assert.Equal(new[] { "Faaliyet Raporu", "sunum.pdf", "Yeni Bilanço" }, (await Items(admin, group)).Select(i => i["name"]!.GetValue<string>()));
            // Any direction other than the accepted ones is refused.
            Assert.Equal("Geçersiz yön", (await Post(admin, "/multiplefile/reorder", new { itemId = second, direction = "sideways" }))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task MultipleFileGroup_PublishAllToProd_AddsUpdatesRemovesThenNoChange()
        {
            var admin = await Admin();
            var group = await Group(admin);
            var uploaded = await Upload(admin, "/multiplefile/upload", new() { ["pcomId"] = group.ToString(), ["displayNamesJson"] = "[\"O'Brien Raporu\"]" }, "postedFiles", ("a.pdf", "A"));
            var file = uploaded["data"]!["items"]![0]!;
            var url = (await Post(admin, "/multiplefile/addurl", new { pcomId = group, url = "https://example.com/sunum.pdf" }))["data"]!["id"]!.GetValue<int>();

            // The prod instance is disposed at the end of the test. Publishing is checked against
            // its uploads and its item list.
            using var prod = new ProdInstance(_factory);
            await prod.BecomeNextServer();

            var first = await Get(admin, "/multiplefile/publishall?pcomId=" + group);
            // The first publish adds both the uploaded file and the URL item. The file is copied
            // to the same relative path under the prod upload root.
            Assert.Equal((2, 0, 0), (first["data"]!["added"]!.GetValue<int>(), first["data"]!["removed"]!.GetValue<int>(), first["data"]!["updated"]!.GetValue<int>()));
            Assert.Equal("A", System.IO.File.ReadAllText(Path.Combine(prod.UploadRoot, file["value"]!.GetValue<string>().Substring("uploads/".Length))));
            // Publishing again with nothing changed answers the no-change message.
            Assert.Equal("Değişiklik yok", (await Get(admin, "/multiplefile/publishall?pcomId=" + group))["message"]!.GetValue<string>());

            var form = new MultipartFormDataContent { { new StringContent(file["id"]!.GetValue<int>().ToString()), "itemId" }, { new StringContent("D'Arcy Raporu"), "displayName" } };
            await admin.PostAsync("/multiplefile/updateitem", form);
            await Get(admin, $"/pagecomponent/delete?pageComponentID={url}");
            var third = await Get(admin, "/multiplefile/publishall?pcomId=" + group);
            // Renaming the file item and deleting the URL item publish as 0 added, 1 removed and 1
            // updated.
            Assert.Equal("0 eklendi, 1 silindi, 1 güncellendi", third["message"]!.GetValue<string>());

            // Prod lists only the renamed item under the same group id.
            var prodItems = await Items(prod.Client(await prod.Token()), group);
            Assert.Equal("D'Arcy Raporu", prodItems.Single()["name"]!.GetValue<string>());

            var receive = new { parentPcomId = (await PublishTests.Place(admin, await PublishTests.NewPage(admin, "Bilgi"), "Merhaba"))["id"]!.GetValue<int>(), items = Array.Empty<object>() };
            // A placement that is not a multiple-file group is refused. A user whose role has only
            // permission 500 gets 403 on the same call.
            Assert.Equal("Bileşen 'Çoklu Dosya' tipinde değil", (await Post(admin, "/multiplefile/receivePublishAll", receive))["message"]!.GetValue<string>());
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, (await (await _factory.UserClient(new[] { 500 })).PostAsJsonAsync("/multiplefile/receivePublishAll", receive)).StatusCode);
        }
    }
}
