/*
 * Clears caches on a list of backend hosts and optional front-end hosts for an authorized caller,
 * then reports overall success. Every URL, token and secret comes from configuration, and each
 * host gets one request on a shared HttpClient, with a Basic-auth retry through BasicAuthHelper
 * when it answers 401. Each host adds one CacheResponseModel to a shared list, whether it answered
 * or threw, so one failing host does not stop the rest. The action returns 200 only when every
 * entry reports success; otherwise it returns 400 with no body.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Dashboard.Backend.BLL.Helpers;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    [Authorize]
    public class PerformanceController : ControllerBase
    {
        private readonly ILogger<PerformanceController> _logger;

        public PerformanceController(IConfiguration configuration, ILogger<PerformanceController> logger)
        {
            Configuration = configuration;
            _logger = logger;
        }

        public IConfiguration Configuration { get; }

        [HttpGet]
        [Route("clearcache")]
        public async Task<IActionResult> clearcache([FromQuery] string env,[FromQuery] bool prod)
        {
            StringBuilder result = new StringBuilder();
            var url = Configuration["BaseConfig:CacheClearUrl"];
            string feCacheClearKey = Configuration["BaseConfig:feCacheClearKey"];
            List<CacheResponseModel> responseList = new List<CacheResponseModel>();
            // Either prod=true or env equal to exactly "prod" selects the production backend list;
            // any other env value keeps the default list.
            if (prod || env == "prod") { 
                url = Configuration["BaseConfig:CacheClearUrlProd"];
            }
            var fecacheURL = Configuration["BaseConfig:CacheClearFEUrl"];
            List<string> urls = url.Split(',').ToList();

            CacheResponseModel response = new CacheResponseModel();
            string token = Configuration["BaseConfig:CacheToken"];
            using (var client = new HttpClient())
            {
                foreach (var item in urls)
                {
                    try
                    {
                        var requestUrl = item + "/cache/clear?token=" + token;
                        HttpResponseMessage msg = await client.GetAsync(requestUrl);
                        if (msg.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // The 401 response is disposed before the retry replaces it, so only
                            // the Basic-auth response is read.
                            msg.Dispose();
                            msg = await BasicAuthHelper.SendWithBasicAuthAsync(Configuration, client, requestUrl);
                        }
                        var jsonText = await msg.Content.ReadAsStringAsync();
                        // Success is taken from the JSON "success" field; a body without that
                        // field gives Status false and fails the whole call.
                        response = System.Text.Json.JsonSerializer.Deserialize<CacheResponseModel>(jsonText);
                        responseList.Add(response);

                    }
                    catch (Exception ex)
                    {
                        result.Append($"[{item}:{ex.Message}]");
                        // A thrown error records an entry with Status false, so the host counts as
                        // failed while the loop moves on to the next host.
                        response = new CacheResponseModel { Message = $"{item} Cache Clear Error: {ex.Message}" };
                        responseList.Add(response);
                    }
                }
                if (!string.IsNullOrEmpty(fecacheURL))
                {
                    var fecacheUrls = fecacheURL
                        .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                        .Select(u => u.TrimEnd('/'));
                    foreach (var item in fecacheUrls)
                    {
                        try
                        {
                            HttpResponseMessage fecacheResponse = await client.PostAsync($"{item}/clear-cache?type=all&secret={feCacheClearKey}", null);
                            var fecacheResult = await fecacheResponse.Content.ReadAsStringAsync();
                            if (fecacheResponse.StatusCode == HttpStatusCode.Unauthorized)
                            {
                                fecacheResponse.Dispose();
                                fecacheResponse = await BasicAuthHelper.SendWithBasicAuthAsync(Configuration, client, $"{item}/clear-cache?type=all&secret={feCacheClearKey}");
                                fecacheResult = await fecacheResponse.Content.ReadAsStringAsync();
                            }
                            // For front-end hosts only the HTTP status counts: 200 is success, and
                            // the body is read but not parsed.
                            responseList.Add(new CacheResponseModel { Status = fecacheResponse.StatusCode == HttpStatusCode.OK });
                        }
                        catch (Exception ex)
                        {
                            result.Append($"[FE Cache Clear Error ({item}): {ex.Message}]");
                            responseList.Add(new CacheResponseModel { Message = $"FE Cache Clear Error: {ex.Message}" });
                        }
                    }
                }
            }

            // The Any check keeps an empty list from passing All.
            if (responseList.Any() && responseList.All(t => t.Status))
            {
                // The body is the last backend response, not a summary; front-end results only
                // decide between 200 and 400.
                return Ok(response);
            }
            else
            {
                return BadRequest();
            }

        }
        /// <summary>
        /// Maps a host's JSON reply, binding the keys success, message and data through
        /// JsonPropertyName.
        /// </summary>
        public class CacheResponseModel
        {
            [JsonPropertyName("success")]
            public bool Status { get; set; }
            [JsonPropertyName("message")]
            public string Message { get; set; }
            [JsonPropertyName("data")]
            public object Data { get; set; }
        }
    }
}
