/*
 * Sends uploaded files and JSON posts to another server, logging in first through its
 * /auth/sync-login endpoint to get a bearer token. UploadFilesIfEnabled acts only when the base
 * config's FilePublishMode is Upload. It logs in with the sync user from the remote server
 * settings and may ask the target which links it lacks. It then posts each file as multipart form
 * data and stops at the first reply whose status is not true. Post keeps a caller token that has
 * three dot-separated parts and logs in otherwise. Both read replies through Send, which wraps any
 * non-JSON body as a message, so callers read the same keys either way.
 */
using System.Text;
using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.DTO.Request.Publish;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.BLL.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dashboard.Backend.BLL.Services
{
    public class PublishSyncClient : IPublishSyncClient
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;
        private readonly BaseConfig _baseConfig;

        public PublishSyncClient(IHttpClientFactory clientFactory, IRemoteServerSettingsProvider remoteServerSettingsProvider, IConfiguration configuration)
        {
            _clientFactory = clientFactory;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
            // Bound once from the BaseConfig section when this client is constructed; every later
            // call reads this same object.
            _baseConfig = configuration.GetSection("BaseConfig").Get<BaseConfig>();
        }

        public UploadFilesResult UploadFilesIfEnabled(string targetBaseUrl, IEnumerable<string> links, bool clearTargetBeforeUpload, string username)
        {
            // Any mode other than Upload, compared without case and including a null mode, reports
            // success without contacting the target.
            if (!string.Equals(_baseConfig.FilePublishMode, "Upload", StringComparison.OrdinalIgnoreCase))
            {
                return new UploadFilesResult { Success = true };
            }

            // Trimming the trailing slash keeps the appended endpoint paths from producing a
            // double slash, as in a base ending in '/' turning into '//auth/sync-login'.
            var target = targetBaseUrl.TrimEnd('/');
            var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
            var servers = _remoteServerSettingsProvider.Get();
            var login = Send(client, target + "/auth/sync-login", new StringContent(JsonConvert.SerializeObject(new { username = servers.NextCmsUsername, password = servers.NextCmsPassword }), Encoding.UTF8, "application/json"));
            // A reply without data.token ends the upload with an error that carries the target's
            // message. This includes a non-JSON reply, which Send has wrapped.
            var token = (string)login["data"]?["token"];
            if (token == null)
            {
                return new UploadFilesResult { Error = "Hedef sunucuya giriş yapılamadı: " + login["message"] };
            }
            // The header is set on this client instance, so the missing-files query and every file
            // post below carry the token.
            client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(token);

            // Distinct drops repeated links so each file is read and sent once.
            var toSend = links.Distinct().ToList();
            // Unless the target is cleared first, only the links the target reports as missing are
            // sent. If its reply has no data, every link is sent.
            if (!clearTargetBeforeUpload)
            {
                var missing = Send(client, target + "/publish/missingfiles", new StringContent(JsonConvert.SerializeObject(toSend), Encoding.UTF8, "application/json"));
                toSend = missing["data"]?.ToObject<List<string>>() ?? toSend;
            }
            foreach (var link in toSend)
            {
                // The file is read from the first configured upload root only.
                var path = PublishFileTransfer.PhysicalPaths(link, _baseConfig).First();
                var form = new MultipartFormDataContent
                {
                    { new ByteArrayContent(System.IO.File.ReadAllBytes(path)), "file", Path.GetFileName(path) },
                    { new StringContent(link), "path" }
                };
                var sent = Send(client, target + "/publish/syncfilecontent", form);
                // A missing, null or false status stops the loop, so later links are not sent
                // while files already sent stay on the target.
                if (sent.Value<bool?>("status") != true)
                {
                    // The target's error text is preferred, then its message.
                    return new UploadFilesResult { Error = $"{link} gönderilemedi: {sent["error"] ?? sent["message"]}" };
                }
            }
            return new UploadFilesResult { Success = true };
        }

        public string Post(string url, object body, string userToken, string username, string password, string prevCMSServer)
        {
            var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
            var token = userToken;
            // A token is used as given only if it splits into exactly three dot-separated parts. A
            // null token yields a null length, which also fails the check and forces a login.
            if (token?.Split('.').Length != 3)
            {
                var servers = _remoteServerSettingsProvider.Get();
                // The caller's credentials are used only when both are non-empty; otherwise the
                // sync user from the settings logs in.
                var useGiven = !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password);
                // Without prevCMSServer, the origin is the part of url before /publish/, so
                // host/app/publish/save gives host/app. The url must then contain /publish/.
                var origin = string.IsNullOrEmpty(prevCMSServer) ? url.Substring(0, url.IndexOf("/publish/", StringComparison.OrdinalIgnoreCase)) : prevCMSServer;
                var login = Send(client, origin.TrimEnd('/') + "/auth/sync-login", new StringContent(JsonConvert.SerializeObject(new { username = useGiven ? username : servers.NextCmsUsername, password = useGiven ? password : servers.NextCmsPassword }), Encoding.UTF8, "application/json"));
                token = (string)login["data"]?["token"];
            }
            // If login yielded no token, the post still goes out, just without an Authorization
            // header.
            if (!string.IsNullOrEmpty(token))
            {
                client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(token);
            }
            // Returns the raw response body whatever the status code.
            return client.PostAsync(url, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result;
        }

        private static JObject Send(HttpClient client, string url, HttpContent content)
        {
            // The status code is not checked; only the body is read.
            var text = client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
            // Parsed as JSON only when the first non-space character is '{'. An empty body, plain
            // text or an HTML page becomes an object whose message holds that text.
            return text.TrimStart().StartsWith("{") ? JObject.Parse(text) : new JObject { ["message"] = text };
        }
    }
}
