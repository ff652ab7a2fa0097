/*
 * Drives the setting and audit-log endpoints over HTTP as an admin and checks what they return.
 * Setting tests create a parent with masked (type 1) and plain children, then go through listing,
 * updating and deleting them. StoredValue reads the database directly to check the real stored
 * value, because API responses only show the mask. A last test checks log paging and filtering
 * against entries that the setting creations produce.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.Extensions.DependencyInjection;
using static Dashboard.Backend.Tests.BackendFactory;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// The xUnit collection shares one BackendFactory, and so one database, across these classes
    /// and does not run them in parallel, so every test makes its own unique names instead of
    /// expecting empty tables.
    /// </summary>
    [Collection("backend")]
    public class SettingLogTests
    {
        private readonly BackendFactory _factory;

        public SettingLogTests(BackendFactory factory)
        {
            _factory = factory;
        }


        /// <summary>
        /// Opens its own scope because DashboardContext is resolved per scope, then reads the row
        /// directly to see the true value behind the API's "****" mask; Single throws if the id is
        /// missing.
        /// </summary>
        private string StoredValue(int id)
        {
            using var scope = _factory.Services.CreateScope();
            return scope.ServiceProvider.GetRequiredService<DashboardContext>().Settings.Single(s => s.SET_ID == id).SET_Value;
        }

        [Fact]
        public async Task Settings_CreateReadUpdateDelete_WithPasswordsMasked()
        {
            var admin = _factory.Client(await _factory.Token());
            // A random six-character suffix keeps this run's names apart from earlier rows, so the
            // prefix queries below count only the three settings created here.
            var prefix = "mail" + Guid.NewGuid().ToString("N")[..6];
            var parentId = (await Post(admin, "/setting/create", new { name = prefix, value = "", type = 0 }))["data"]!["id"]!.GetValue<int>();
            // Passing parentId by name makes this a child of the setting just created; the
            // response already shows the mask in place of "s3cret".
            var created = await Post(admin, "/setting/create", new { name = prefix + "_password", value = "s3cret", type = 1, parentId });
            var passwordId = created["data"]!["id"]!.GetValue<int>();
            Assert.Equal("****", created["data"]!["value"]!.GetValue<string>());
            var portId = (await Post(admin, "/setting/create", new { name = prefix + "_port", value = "587", type = 0, parentId }))["data"]!["id"]!.GetValue<int>();

            Assert.Equal("****", (await Get(admin, "/setting/getbyid?id=" + passwordId))["data"]!["value"]!.GetValue<string>());
            // Filtering by parent_id returns only the two children, while the prefix search on the
            // next line also matches the parent, giving 3.
            Assert.Equal(2, (await Get(admin, "/setting/getall?parent_id=" + parentId))["data"]!.AsArray().Count);
            Assert.Equal(3, (await Get(admin, "/setting/getSettings?prefix=" + prefix))["data"]!.AsArray().Count);
            Assert.Contains((await Get(admin, "/setting/getall"))["data"]!.AsArray(), s => s!["id"]!.GetValue<int>() == portId && s["value"]!.GetValue<string>() == "587");

            // Sending the mask back as the value leaves the stored secret alone, which StoredValue
            // confirms below; a plain value such as the port is overwritten.
            var kept = await Post(admin, "/setting/update", new { id = passwordId, name = prefix + "_password", value = "****", type = 1, parentId });
            Assert.True(kept["success"]!.GetValue<bool>());
            Assert.Equal("s3cret", StoredValue(passwordId));
            await Post(admin, "/setting/update", new { id = portId, name = prefix + "_port", value = "25", type = 0, parentId });
            Assert.Equal("25", StoredValue(portId));

            Assert.True((await Get(admin, "/setting/delete?id=" + portId))["success"]!.GetValue<bool>());
            // After deletion, getbyid returns a failure message instead of data.
            Assert.Equal("Ayar bulunamadı", (await Get(admin, "/setting/getbyid?id=" + portId))["message"]!.GetValue<string>());

            var audit = (await Get(admin, "/log/getall"))["data"]!.AsArray().Where(l => l!["tableName"]!.GetValue<string>() == "SET_SETTING").ToList();
            Assert.Contains(audit, l => l!["action"]!.GetValue<string>() == "DELETE" && l["recordId"]!.GetValue<int>() == portId);
            // The EDIT audit entry for the password must not contain the plaintext in its
            // associated data.
            Assert.Contains(audit, l => l!["action"]!.GetValue<string>() == "EDIT" && l["recordId"]!.GetValue<int>() == passwordId && !l["dataAssosiated"]!.GetValue<string>().Contains("s3cret"));
        }

        [Fact]
        public async Task Settings_TheMaskIsNoValue()
        {
            var admin = _factory.Client(await _factory.Token());
            var name = "plain" + Guid.NewGuid().ToString("N")[..6];
            // Saving "****" as a type 1 value is rejected, since the mask would be
            // indistinguishable from a real password.
            Assert.Equal("Şifre değeri '****' olarak kaydedilemez", (await Post(admin, "/setting/create", new { name, value = "****", type = 1 }))["message"]!.GetValue<string>());

            var passwordId = (await Post(admin, "/setting/create", new { name, value = "abc", type = 1 }))["data"]!["id"]!.GetValue<int>();
            Assert.Equal("Ayar tipi değiştirilirken yeni bir değer girilmelidir", (await Post(admin, "/setting/update", new { id = passwordId, name, value = "****", type = 0 }))["message"]!.GetValue<string>());
            var plainId = (await Post(admin, "/setting/create", new { name = name + "2", value = "x", type = 0 }))["data"]!["id"]!.GetValue<int>();
            Assert.Equal("Şifre değeri '****' olarak kaydedilemez", (await Post(admin, "/setting/update", new { id = plainId, name, value = "****", type = 1 }))["message"]!.GetValue<string>());
            // Neither rejected update changed the stored password.
            Assert.Equal("abc", StoredValue(passwordId));
        }

        [Fact]
        public async Task Log_FiltersByTypeDatePageAndId()
        {
            var admin = _factory.Client(await _factory.Token());
            // Three creations ensure today's type 7 filter has at least three rows, which the
            // totalCount check relies on.
            for (var i = 0; i < 3; i++)
            {
                await Post(admin, "/setting/create", new { name = "log" + i, value = "v", type = 0 });
            }
            // DateTime.Now gives the local date, and using it as both date and dateEnd limits the
            // filter to one day.
            var today = DateTime.Now.ToString("yyyy-MM-dd");

            var firstPage = await Get(admin, $"/log/ListWithFilter?page=1&type=7&date={today}&dateEnd={today}&itemCount=2");
            var rows = firstPage["data"]!.AsArray();
            Assert.Equal(2, rows.Count);
            Assert.True(firstPage["totalCount"]!.GetValue<int>() >= 3);
            Assert.All(rows, r => Assert.Equal(7, r!["type"]!.GetValue<int>()));
            var secondPage = (await Get(admin, $"/log/ListWithFilter?page=2&type=7&date={today}&dateEnd={today}&itemCount=2"))["data"]!.AsArray();
            // The last id on page 1 is greater than the first id on page 2, so results are paged
            // in descending id order.
            Assert.True(rows[1]!["id"]!.GetValue<int>() > secondPage[0]!["id"]!.GetValue<int>());

            var tomorrow = DateTime.Now.AddDays(1).ToString("yyyy-MM-dd");
            Assert.Empty((await Get(admin, $"/log/ListWithFilter?page=1&type=0&date={tomorrow}&dateEnd={tomorrow}"))["data"]!.AsArray());
            // Nothing in these tests writes a VRSVersionRollback entry, so that type must filter
            // to an empty list.
            Assert.Empty((await Get(admin, $"/log/ListWithFilter?page=1&type={(int)DAL.Enums.Enums.LogType.VRSVersionRollback}"))["data"]!.AsArray());

            var id = rows[0]!["id"]!.GetValue<int>();
            // rows[0] is the newest type 7 entry and is expected to be a setting ADD.
            Assert.Equal("ADD", (await Get(admin, "/log/getbyid?id=" + id))["data"]!["action"]!.GetValue<string>());
        }
    }
}
