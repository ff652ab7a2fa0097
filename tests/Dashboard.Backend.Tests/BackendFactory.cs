/*
 * Starts the real Program under Kestrel on a free port, pointed at a new temporary folder for its
 * SQLite database, uploads, redirects and contact-form files. Before that it starts the app from
 * StandInApp, because the back end is configured to call it for captcha tokens and site cache
 * clears. The xUnit collection "backend" shares one instance across test classes, so every test
 * sees the same database and must use unique names. Helpers build clients, log in with a captcha
 * token, create limited users, parse JSON answers and change the database directly. Dispose stops
 * both apps and removes the folder.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Stubs;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// The real Program on a free port with its own database file and upload folder, and the stand-in
    /// (stubs/StandIn) where the settings expect it, for the captcha and the public site.
    /// </summary>
    public class BackendFactory : WebApplicationFactory<Program>
    {
        public const string AdminEmail = "admin@dashboard.local";
        public const string AdminPassword = "Admin123!";

        /// <summary>
        /// Field initializers run before the constructor body, so the folder already exists when
        /// StartServer calls ConfigureWebHost.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("dashboard-test-").FullName;
        private readonly WebApplication _standIn;

        public string StandInUrl { get; }

        public string UploadRoot => Path.Combine(_folder, "uploads");

        public string ContactFormFiles => Path.Combine(_folder, "contact");

        public BackendFactory()
        {
            // The StandInApp server must be running before the back end starts. Its address is
            // read from the server addresses feature after start, taking the first one listed.
            _standIn = StandInApp.Create(Array.Empty<string>());
            _standIn.StartAsync().Wait();
            StandInUrl = _standIn.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
            // UseKestrel(0) asks for any free port. Only after StartServer does the addresses
            // feature hold the bound address that goes into Url.
            UseKestrel(0);
            StartServer();
            Url = Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First();
        }

        /// <summary>The address the back end listens on, for the other instances that call it.</summary>
        public string Url { get; }

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // These settings override configuration, so the database file and all three folders
            // sit under this run's own temporary folder.
            builder.UseSetting("ConnectionStrings:DashboardContext", $"Data Source={Path.Combine(_folder, "dashboard.db")}");
            builder.UseSetting("BaseConfig:UploadPath", UploadRoot);
            builder.UseSetting("BaseConfig:RedirectFilePath", Path.Combine(_folder, "redirects"));
            builder.UseSetting("BaseConfig:ContactFormFilesPath", ContactFormFiles);
        }

        public HttpClient Client(string? token = null)
        {
            // Cookie handling is off, so no refresh cookie carries over between requests. A client
            // is signed in only by the bearer token passed here, if any.
            var client = CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri(Url), HandleCookies = false });
            if (token != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
            }
            return client;
        }

        public async Task<string> CaptchaToken()
        {
            using var client = new HttpClient();
            var answer = await client.PostAsync(StandInUrl + "/captcha/token", null);
            // Reads the token property from the JSON answer. Login and user creation send this
            // string as their recaptcha field.
            return JsonNode.Parse(await answer.Content.ReadAsStringAsync())!["token"]!.GetValue<string>();
        }

        public async Task<HttpResponseMessage> Login(string email, string password, bool withCaptcha = true)
        {
            var recaptcha = withCaptcha ? await CaptchaToken() : null;
            return await Client().PostAsJsonAsync("/auth/login", new { email, password, recaptcha });
        }

        public async Task<string> Token(string email = AdminEmail, string password = AdminPassword)
        {
            // Reads data.token from the login answer. If the login fails, that path is missing and
            // this throws instead of returning.
            return (await Json(await Login(email, password)))["data"]!["token"]!.GetValue<string>();
        }

        /// <summary>A client signed in as a new user (no publish right) whose one role holds the permissions, limited to the pages when given.</summary>
        public async Task<HttpClient> UserClient(int[] permissions, string? pages = null)
        {
            // Each call adds one more role and user to the shared database. The first 8 hex
            // characters of a fresh Guid keep their names apart.
            var admin = Client(await Token());
            var roleId = (await Post(admin, "/role/add", new { name = "rol" + Guid.NewGuid().ToString("N")[..8], permissionIds = permissions }))["data"]!.GetValue<int>();
            var email = "kisi" + Guid.NewGuid().ToString("N")[..8] + "@dashboard.local";
            await Post(admin, "/user/Add", new { email, password = "Pass123!", pages, roleIds = new[] { roleId }, recaptcha = await CaptchaToken() });
            return Client(await Token(email, "Pass123!"));
        }

        public static async Task<JsonNode> Json(HttpResponseMessage response)
        {
            return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
        }

        public static async Task<JsonNode> Post(HttpClient client, string path, object body) => await Json(await client.PostAsJsonAsync(path, body));

        public static async Task<JsonNode> Get(HttpClient client, string path) => await Json(await client.GetAsync(path));

        public static string? RefreshCookie(HttpResponseMessage response)
        {
            // Takes the first Set-Cookie that starts with refreshToken=, keeps the text before the
            // first ';', drops the name and unescapes the rest. For example, "refreshToken=a%2Bb;
            // path=/" gives "a+b". Returns null when there is no Set-Cookie header or no such
            // cookie.
            return response.Headers.TryGetValues("Set-Cookie", out var cookies)
                ? cookies.Where(c => c.StartsWith("refreshToken=")).Select(c => Uri.UnescapeDataString(c.Split(';')[0].Substring("refreshToken=".Length))).FirstOrDefault()
                : null;
        }

        public void Database(Action<DashboardContext> change)
        {
            // A scope of its own gives a DbContext apart from any request. SaveChanges runs once,
            // after the callback has made all its changes.
            using var scope = Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<DashboardContext>();
            change(context);
            context.SaveChanges();
        }

        /// <summary>Sets a row of SET_SETTING, as /setting/create would.</summary>
        public void Setting(string name, string value)
        {
            Database(db =>
            {
                // Deleting every row with this name first leaves exactly one row per name, however
                // often it is called.
                db.Settings.RemoveRange(db.Settings.Where(s => s.SET_Name == name));
                db.Settings.Add(new DAL.Entity.Setting { SET_Name = name, SET_Value = value });
            });
        }

        protected override void Dispose(bool disposing)
        {
            // The back end is stopped first. Clearing the SQLite pools then releases the pooled
            // connections to dashboard.db so the folder can be deleted.
            base.Dispose(disposing);
            _standIn.StopAsync().Wait();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            if (Directory.Exists(_folder))
            {
                Directory.Delete(_folder, true);
            }
        }
    }

    /// <summary>
    /// Every class marked [Collection("backend")] gets this single factory injected. xUnit runs the
    /// tests of one collection one after another, not in parallel.
    /// </summary>
    [CollectionDefinition("backend")]
    public class BackendCollection : ICollectionFixture<BackendFactory>
    {
    }
}
