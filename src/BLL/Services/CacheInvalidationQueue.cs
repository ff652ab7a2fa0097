using System.Threading.Channels;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Queues page cache clears and, as a background service, sends each one to the site: its cache
    /// servers (BaseConfig:CacheClearUrl, by the page slug) and its front ends
    /// (BaseConfig:CacheClearFEUrl, by the full address), as Page/clear-cache does.
    /// </summary>
    public class CacheInvalidationQueue : BackgroundService, ICacheInvalidationQueue
    {
        private readonly Channel<(string Slug, string Url)> _pages = Channel.CreateUnbounded<(string, string)>();
        private readonly IConfiguration _configuration;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<CacheInvalidationQueue> _logger;

        public CacheInvalidationQueue(IConfiguration configuration, IHttpClientFactory httpClientFactory, ILogger<CacheInvalidationQueue> logger)
        {
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        public void EnqueuePageClear(string pageSlug, string fullUrl) => _pages.Writer.TryWrite((pageSlug, fullUrl));

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            await foreach (var (slug, url) in _pages.Reader.ReadAllAsync(stoppingToken))
            {
                try
                {
                    await ClearAsync(slug, url);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Sayfa önbelleği temizlenemedi: {Url}", url);
                }
            }
        }

        private async Task ClearAsync(string slug, string url)
        {
            var client = _httpClientFactory.CreateClient();
            var token = _configuration["BaseConfig:CacheToken"];
            foreach (var server in Servers("BaseConfig:CacheClearUrl"))
            {
                var requestUrl = $"{server}/cache/clear-page-cache?token={token}&url={slug}";
                var answer = await client.GetAsync(requestUrl);
                if (answer.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    await BasicAuthHelper.SendWithBasicAuthAsync(_configuration, client, requestUrl);
                }
            }
            foreach (var frontEnd in Servers("BaseConfig:CacheClearFEUrl"))
            {
                await client.PostAsync($"{frontEnd}/api/clear-cache?type={url}&secret={_configuration["BaseConfig:feCacheClearKey"]}", null);
            }
        }

        private IEnumerable<string> Servers(string key) => (_configuration[key] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => s.TrimEnd('/'));
    }
}
