/*
 * Runs the built back end as a separate dotnet process on a free loopback port. It gets a
 * temporary folder for its database and file paths, and staging's URL as its previous server. The
 * constructor returns only once the info endpoint answers. BecomeNextServer then makes staging
 * publish here, Client and Token give signed-in access, and Dispose stops the process tree before
 * deleting the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Dashboard.Backend.Tests
{
    /// <summary>
    /// A second instance of the back end ("prod") as the README starts it: its own process, port,
    /// database and upload folder, with the staging instance as the server it receives from.
    /// </summary>
    public sealed class ProdInstance : IDisposable
    {
        private readonly Process _process;
        private readonly BackendFactory _staging;

        public string Url { get; }
        public string Folder { get; } = Directory.CreateTempSubdirectory("dashboard-prod-").FullName;
        public string UploadRoot => Path.Combine(Folder, "uploads");

        public ProdInstance(BackendFactory staging, params string[] settings)
        {
            _staging = staging;
            // Port 0 makes the OS pick a free port; the listener stops at once so the child
            // process can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
            listener.Stop();

            var testBin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = testBin;
            // Climbs to the solution root, then reuses the test output's last two folder names, so
            // a test folder ending in Debug/X starts the build in src/bin/Debug/X; with no
            // solution file above, Parent runs out and this throws.
            while (!System.IO.File.Exists(Path.Combine(root.FullName, "Dashboard.Backend.sln")))
            {
                root = root.Parent!;
            }
            var bin = Path.Combine(root.FullName, "src", "bin", testBin.Parent!.Name, testBin.Name);

            var info = new ProcessStartInfo("dotnet") { WorkingDirectory = bin, RedirectStandardOutput = true, RedirectStandardError = true };
            // Each pair overrides a configuration key from the command line; caller settings come
            // last, so a repeated key takes their value.
            foreach (var argument in new[]
            {
                Path.Combine(bin, "Dashboard.Backend.dll"), "--urls", Url,
                "--ConnectionStrings:DashboardContext", $"Data Source={Path.Combine(Folder, "prod.db")}",
                "--BaseConfig:UploadPath", UploadRoot, "--BaseConfig:PrevCMSUrl", staging.Url,
                "--BaseConfig:RedirectFilePath", Path.Combine(Folder, "redirects"), "--BaseConfig:ContactFormFilesPath", Path.Combine(Folder, "contact")
            }.Concat(settings))
            {
                info.ArgumentList.Add(argument);
            }
            _process = Process.Start(info)!;
            // Output and error are read and discarded so the child never stalls on a full pipe.
            _process.OutputDataReceived += (_, _) => { };
            _process.ErrorDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            _process.BeginErrorReadLine();

            using var client = new HttpClient();
            // Polls every 200 ms; connection errors from .Result arrive as AggregateException and
            // are ignored only during the first 60 seconds, after which they leave the
            // constructor.
            for (var started = DateTime.Now; ; Thread.Sleep(200))
            {
                try
                {
                    if (client.GetAsync(Url + "/dashboard/info").Result.IsSuccessStatusCode) break;
                }
                catch (AggregateException) when (DateTime.Now - started < TimeSpan.FromSeconds(60))
                {
                }
            }
        }

        /// <summary>The staging instance publishes to this one, as the user that signs in with sync-login.</summary>
        public async Task BecomeNextServer()
        {
            // Prod needs the admin as nextCmsUsername, set through its own API; staging gets this
            // URL and the admin credentials, and its live configuration points NextServer here.
            await BackendFactory.Post(Client(await Token()), "/setting/create", new { name = "nextCmsUsername", value = BackendFactory.AdminEmail });
            _staging.Setting("nextCmsUrl", Url);
            _staging.Setting("nextCmsUsername", BackendFactory.AdminEmail);
            _staging.Setting("nextCmsPassword", BackendFactory.AdminPassword);
            _staging.Services.GetRequiredService<IConfiguration>()["BaseConfig:NextServer"] = Url;
        }

        public HttpClient Client(string? token = null)
        {
            var client = new HttpClient { BaseAddress = new Uri(Url) };
            if (token != null)
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            }
            return client;
        }

        public async Task<string> Token()
        {
            var login = await Client().PostAsJsonAsync("/auth/login", new { email = BackendFactory.AdminEmail, password = BackendFactory.AdminPassword, recaptcha = await _staging.CaptchaToken() });
            return (await BackendFactory.Json(login))["data"]!["token"]!.GetValue<string>();
        }

        public void Dispose()
        {
            // Killing the whole tree and waiting for exit releases the database and files before
            // the folder is deleted.
            _process.Kill(true);
            _process.WaitForExit();
            Directory.Delete(Folder, true);
        }
    }
}
