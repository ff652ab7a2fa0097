using Dashboard.Backend.BLL.DTO.Config;
using Dashboard.Backend.BLL.Utilities;

namespace Dashboard.Backend.BLL.Helpers
{
    public static class FileDownloader
    {
        /// <summary>
        /// Fetches a published file ("uploads/...") that this server lacks from the server it
        /// receives publications from (BaseConfig.PrevCMSUrl), through the proxy if one is set,
        /// into every upload root.
        /// </summary>
        public static async Task FileDownloadForPublishAsync(string link, BaseConfig baseConfig, ProxyConfig proxyConfig, RemoteServerSettings servers)
        {
            var targets = PublishFileTransfer.PhysicalPaths(link, baseConfig).Where(path => !System.IO.File.Exists(path)).ToList();
            if (targets.Count == 0)
            {
                return;
            }
            if (string.IsNullOrWhiteSpace(baseConfig.PrevCMSUrl))
            {
                throw new InvalidOperationException("Dosyanın indirileceği sunucu (BaseConfig:PrevCMSUrl) tanımlı değil");
            }

            var handler = new HttpClientHandler();
            if (!string.IsNullOrWhiteSpace(proxyConfig?.Url))
            {
                handler.Proxy = new System.Net.WebProxy(proxyConfig.Url);
            }
            using var client = new HttpClient(handler);
            var bytes = await client.GetByteArrayAsync(baseConfig.PrevCMSUrl.TrimEnd('/') + "/" + link.TrimStart('/'));
            foreach (var path in targets)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                await System.IO.File.WriteAllBytesAsync(path, bytes);
            }
        }
    }
}
