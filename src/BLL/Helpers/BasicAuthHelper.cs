using System.Net.Http.Headers;
using System.Text;

namespace Dashboard.Backend.BLL.Helpers
{
    /// <summary>
    /// Repeats a request to the public site with HTTP basic authentication, for servers that answer
    /// 401 without it; the credentials are the settings BaseConfig:BasicAuthUsername and
    /// BaseConfig:BasicAuthPassword.
    /// </summary>
    public static class BasicAuthHelper
    {
        public static Task<HttpResponseMessage> SendWithBasicAuthAsync(IConfiguration configuration, HttpClient client, string url)
        {
            var credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{configuration["BaseConfig:BasicAuthUsername"]}:{configuration["BaseConfig:BasicAuthPassword"]}"));
            var request = new HttpRequestMessage(HttpMethod.Get, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Basic", credentials);
            return client.SendAsync(request);
        }
    }
}
