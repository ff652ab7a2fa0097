/*
 * Sends cache-clear requests to every cache server and front end listed in configuration.
 * ClearAllAsync runs a full clear at once. EnqueuePageClear only writes a slug and URL to an
 * in-memory channel. ExecuteAsync then drains that channel one item at a time, so page clears run
 * in order on the background loop and never hold up the caller. Both paths end in ClearAsync,
 * which first calls each cache server with the token and then posts to each front end with its
 * secret.
 */
using System.Threading.Channels;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Services;

namespace Dashboard.Backend.BLL.Services
{
    /// <summary>
    /// Clears the public site's caches: its cache servers (BaseConfig:CacheClearUrl) and front ends
    /// (BaseConfig:CacheClearFEUrl), as Page/clear-cache and Performance/clearcache do. Page clears
    /// are queued and sent by this class as a background service.
    /// </summary>
    public class CacheInvalidationService : BackgroundService, ICacheInvalidationQueue, ICacheInvalidationService
    {
        /// <summary>
        /// Unbounded, so a write is not turned away for lack of room; entries wait here until
        /// ExecuteAsync reads them.
        /// </summary>
        private readonly Channel<(string Slug, string Url)> _pages = Channel.CreateUnbounded<(string, string)>();
        private readonly IConfiguration _configuration;
        private readonly IHttpClientFactory _httpClientFactory;
        private readonly ILogger<CacheInvalidationService> _logger;

        public CacheInvalidationService(IConfiguration configuration, IHttpClientFactory httpClientFactory, ILogger<CacheInvalidationService> logger)
        {
            _configuration = configuration;
            _httpClientFactory = httpClientFactory;
            _logger = logger;
        }

        /// <summary>
        /// The bool from TryWrite is dropped, and the clear itself happens later on the background
        /// loop, not before this returns.
        /// </summary>
        public void EnqueuePageClear(string pageSlug, string fullUrl) => _pages.Writer.TryWrite((pageSlug, fullUrl));

        public Task ClearAllAsync() => ClearAsync("/cache/clear?token={0}", "/clear-cache?type=all");

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Waits for the next queued page; cancelling stoppingToken ends the wait when the host
            // shuts down.
            await foreach (var (slug, url) in _pages.Reader.ReadAllAsync(stoppingToken))
            {
                try
                {
                    // The slug is appended after the token; e.g. slug "about" gives
                    // "/cache/clear-page-cache?token=T&url=about" before the server prefix.
                    await ClearAsync("/cache/clear-page-cache?token={0}&url=" + slug, $"/api/clear-cache?type={url}");
                }
                catch (Exception ex)
                {
                    // Catching here keeps one failed page from ending the loop and stranding the
                    // pages still queued behind it.
                    _logger.LogError(ex, "Sayfa önbelleği temizlenemedi: {Url}", url);
                }
            }
        }

        /// <summary>cacheServerPath holds {0} where the cache token goes.</summary>
        private async Task ClearAsync(string cacheServerPath, string frontEndPath)
        {
            var client = _httpClientFactory.CreateClient();
            foreach (var server in Servers("BaseConfig:CacheClearUrl"))
            {
                // string.Format puts the token into {0}; e.g. server "s" and path
                // "/cache/clear?token={0}" give "s/cache/clear?token=T".
                var requestUrl = server + string.Format(cacheServerPath, _configuration["BaseConfig:CacheToken"]);
                var answer = await client.GetAsync(requestUrl);
                // A 401 makes the same URL be retried through BasicAuthHelper; any other status is
                // not checked.
                if (answer.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    await BasicAuthHelper.SendWithBasicAuthAsync(_configuration, client, requestUrl);
                }
            }
            foreach (var frontEnd in Servers("BaseConfig:CacheClearFEUrl"))
            {
                // frontEndPath already carries a query string, which is why the secret is joined
                // with & rather than ?.
                await client.PostAsync($"{frontEnd}{frontEndPath}&secret={_configuration["BaseConfig:feCacheClearKey"]}", null);
            }
        }

        /// <summary>
        /// Splits a comma list, dropping blank entries, surrounding spaces and trailing slashes;
        /// e.g. " a/, ,b " yields "a" and "b", and a missing key yields nothing, so that loop is
        /// skipped.
        /// </summary>
        private IEnumerable<string> Servers(string key) => (_configuration[key] ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Select(s => s.TrimEnd('/'));
    }
}
