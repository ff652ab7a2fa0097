/*
 * Fetches text or bytes from the remote CMS named in the remote server settings. Every call builds
 * a fresh client through Client, which logs in first when no user token is given and then sets a
 * bearer header. The public calls block on their tasks and return plain results.
 */
using System.Text;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Dashboard.Backend.BLL.Services
{
    public class ProdService : IProdService
    {
        private readonly IHttpClientFactory _clientFactory;
        private readonly IRemoteServerSettingsProvider _remoteServerSettingsProvider;

        public ProdService(IHttpClientFactory clientFactory, IRemoteServerSettingsProvider remoteServerSettingsProvider)
        {
            _clientFactory = clientFactory;
            _remoteServerSettingsProvider = remoteServerSettingsProvider;
        }

        public string HttpGetClient(string relativeUrl, string userToken = "", string username = "", string password = "")
        {
            // Settings are read on each call, so a changed base URL takes effect on the next
            // request.
            return Client(userToken, username, password, out var baseUrl).GetStringAsync(baseUrl + relativeUrl).Result;
        }

        public byte[] HttpGetClientBytes(string relativeUrl, string userToken = "", string username = "", string password = "")
        {
            return Client(userToken, username, password, out var baseUrl).GetByteArrayAsync(baseUrl + relativeUrl).Result;
        }

        private HttpClient Client(string userToken, string username, string password, out string baseUrl)
        {
            var servers = _remoteServerSettingsProvider.Get();
            // The trailing slash is trimmed, so a relativeUrl that starts with / is not doubled.
            baseUrl = servers.NextCmsUrl.TrimEnd('/');
            var client = _clientFactory.CreateClient("HttpClientWithSSLUntrusted");
            if (string.IsNullOrEmpty(userToken))
            {
                // Each empty argument falls back to its configured value on its own, so a given
                // username can be paired with the configured password.
                var login = new StringContent(JsonConvert.SerializeObject(new
                {
                    username = string.IsNullOrEmpty(username) ? servers.NextCmsUsername : username,
                    password = string.IsNullOrEmpty(password) ? servers.NextCmsPassword : password
                }), Encoding.UTF8, "application/json");
                // The login reply body is parsed as JSON whatever its HTTP status.
                var answer = JObject.Parse(client.PostAsync(baseUrl + "/auth/sync-login", login).Result.Content.ReadAsStringAsync().Result);
                // A reply without data.token ends the call with an exception carrying the server's
                // message.
                userToken = (string)answer["data"]?["token"] ?? throw new InvalidOperationException("Prod sunucusuna giriş yapılamadı: " + answer["message"]);
            }
            client.DefaultRequestHeaders.Authorization = AuthHeaderHelper.Bearer(userToken);
            return client;
        }
    }
}
