/*
 * Exercises role and user management over HTTP with an admin token, then checks that a user's
 * access follows their role's permissions. Role tests add, read, edit and delete a role, and user
 * tests do the same for a user created with a fresh captcha token for each add or edit. The last
 * test logs in as the new user and shows that permission changes take effect only in a newly
 * issued token.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    [Collection("backend")]
    public class UserRoleTests
    {
        private readonly BackendFactory _factory;

        public UserRoleTests(BackendFactory factory)
        {
            _factory = factory;
        }


        [Fact]
        public async Task Roles_AddReadEditDelete()
        {
            var admin = _factory.Client(await _factory.Token());
            // For roles, data is the new id itself rather than an object.
            var roleId = (await Post(admin, "/role/add", new { name = "Yazar", permissionIds = new[] { 204, 404 } }))["data"]!.GetValue<int>();

            var role = await Get(admin, "/role/getById?roleId=" + roleId);
            Assert.Equal("Yazar", role["data"]!["name"]!.GetValue<string>());
            // The ids are sorted before comparing, so the test does not depend on the order the
            // API returns them in.
            Assert.Equal(new[] { 204, 404 }, role["data"]!["permissionIds"]!.AsArray().Select(p => p!.GetValue<int>()).OrderBy(p => p));
            Assert.Contains((await Get(admin, "/role/getAll"))["data"]!.AsArray(), r => r!["id"]!.GetValue<int>() == roleId);
            Assert.Equal(43, (await Get(admin, "/role/getPermissionList"))["data"]!.AsArray().Count);

            // Editing replaces the permission set rather than adding to it, so only 400 remains
            // afterwards.
            await Post(admin, "/role/edit", new { id = roleId, name = "Editör", permissionIds = new[] { 400 } });
            role = await Get(admin, "/role/getById?roleId=" + roleId);
            Assert.Equal("Editör", role["data"]!["name"]!.GetValue<string>());
            Assert.Equal(400, role["data"]!["permissionIds"]!.AsArray().Single()!.GetValue<int>());

            Assert.True((await Get(admin, "/role/delete?roleId=" + roleId))["success"]!.GetValue<bool>());
            Assert.Equal("Rol bulunamadı", (await Get(admin, "/role/getById?roleId=" + roleId))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Users_AddListDetailEditDelete()
        {
            var admin = _factory.Client(await _factory.Token());
            // The user count is taken as a baseline because other tests share the database; the
            // check afterwards is relative (+1).
            var usersBefore = (await Get(admin, "/dashboard/info"))["data"]!["userCount"]!.GetValue<int>();
            var email = "user-" + Guid.NewGuid().ToString("N") + "@dashboard.local";

            var added = await Post(admin, "/user/Add", new { email, password = "Pass123!", roleIds = new[] { 2 }, recaptcha = await _factory.CaptchaToken() });
            var userId = added["data"]!.GetValue<int>();
            Assert.Contains((await Get(admin, "/user/getlist"))["data"]!.AsArray(), u => u!["email"]!.GetValue<string>() == email);
            Assert.Equal(usersBefore + 1, (await Get(admin, "/dashboard/info"))["data"]!["userCount"]!.GetValue<int>());
            // A second Add with the same email is refused regardless of the other fields.
            Assert.Equal("Bu e-posta adresi zaten kullanılıyor", (await Post(admin, "/user/Add", new { email, password = "x", recaptcha = await _factory.CaptchaToken() }))["message"]!.GetValue<string>());

            var detail = (await Get(admin, "/user/Detail?id=" + userId))["data"]!;
            Assert.Equal(2, detail["roleIds"]!.AsArray().Single()!.GetValue<int>());

            var edited = await Post(admin, "/user/Edit", new { id = userId, email, status = true, usePublish = true, pages = "5", roleIds = new[] { 1 }, recaptcha = await _factory.CaptchaToken() });
            Assert.True(edited["success"]!.GetValue<bool>());
            detail = (await Get(admin, "/user/Detail?id=" + userId))["data"]!;
            Assert.True(detail["usePublish"]!.GetValue<bool>());
            Assert.Equal("5", detail["pages"]!.GetValue<string>());
            Assert.Equal("Captcha doğrulama hatası", (await Post(admin, "/user/Edit", new { id = userId, email }))["message"]!.GetValue<string>());

            // The delete is checked twice: the call reports success, and Detail then returns a
            // failure message for that id.
            Assert.True((await Get(admin, "/user/delete?userId=" + userId))["success"]!.GetValue<bool>());
            Assert.Equal("Kullanıcı bulunamadı", (await Get(admin, "/user/Detail?id=" + userId))["message"]!.GetValue<string>());
        }

        [Fact]
        public async Task Permissions_ComeFromTheRolesClaimsInTheNextToken()
        {
            var admin = _factory.Client(await _factory.Token());
            var roleId = (await Post(admin, "/role/add", new { name = "Okur", permissionIds = new[] { 204 } }))["data"]!.GetValue<int>();
            var email = "reader-" + Guid.NewGuid().ToString("N") + "@dashboard.local";
            await Post(admin, "/user/Add", new { email, password = "Pass123!", roleIds = new[] { roleId }, recaptcha = await _factory.CaptchaToken() });

            // A token issued for the new user's own credentials carries only its role's permission
            // 204.
            var reader = _factory.Client(await _factory.Token(email, "Pass123!"));
            Assert.Equal(HttpStatusCode.OK, (await reader.GetAsync("/setting/getall")).StatusCode);
            // Permission 204 allows setting/getall but not user/getlist, which gives 403; a client
            // with no token gets 401 instead.
            Assert.Equal(HttpStatusCode.Forbidden, (await reader.GetAsync("/user/getlist")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _factory.Client().GetAsync("/user/getlist")).StatusCode);

            await Post(admin, "/role/edit", new { id = roleId, name = "Okur", permissionIds = new[] { 204, 400 } });
            Assert.Equal(HttpStatusCode.Forbidden, (await reader.GetAsync("/user/getlist")).StatusCode);
            var renewed = _factory.Client(await _factory.Token(email, "Pass123!"));
            Assert.Equal(HttpStatusCode.OK, (await renewed.GetAsync("/user/getlist")).StatusCode);
        }
    }
}
