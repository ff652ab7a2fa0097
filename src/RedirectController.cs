/*
 * Stores one redirect list, as either a CSV or an XLSX file in a configured directory, and serves
 * it as source/destination pairs. Upload (signed-in users) and Push (callers holding the
 * configured token) both save the file as redirects plus its extension, delete the file of the
 * other format and drop the cached list. GetAll returns the cached list, or resolves the file,
 * picks a parser from the file's first bytes and caches the result for 24 hours. PushProd posts
 * the current file to the Push endpoint of the configured next server, and Download returns the
 * stored file unchanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ClosedXML.Excel;
using Dashboard.Backend.BLL.Caching.Interface;
using Dashboard.Backend.BLL.DTO.Response;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    /// <summary>
    /// One redirect pair read from a row: the first column becomes Source and the second
    /// Destination, both trimmed.
    /// </summary>
    public class RedirectDto
    {
        public string Source { get; set; }
        public string Destination { get; set; }
    }

    [Route("[controller]/")]
    [ApiController]
    public class RedirectController : ControllerBase
    {
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly IMyMemoryCache _cache;
        private readonly ILogger<RedirectController> _logger;
        private readonly IHttpClientFactory _httpClientFactory;
        /// <summary>
        /// Key under which GetAll caches the parsed list; Upload and Push remove it so the next
        /// GetAll rereads the new file.
        /// </summary>
        private const string CacheKey = "redirects_all";

        public RedirectController(
            Microsoft.Extensions.Configuration.IConfiguration configuration,
            IMyMemoryCache cache,
            ILogger<RedirectController> logger,
            IHttpClientFactory httpClientFactory)
        {
            _configuration = configuration;
            _cache = cache;
            _logger = logger;
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Saves the upload under the fixed name redirects.csv or redirects.xlsx, whatever name it
        /// was sent with, and returns the original name and size. Validation failures and
        /// exceptions return success false with a message rather than an error status.
        /// </summary>
        [Authorize]
        [HttpPost("upload")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> Upload([FromForm] IFormFile file)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                if (file == null || file.Length == 0) { response.message = "Dosya bos."; return response; }
                // Lowering the extension makes the check case-insensitive, so "List.XLSX" gives
                // ".xlsx" and is accepted. The content is not inspected here; GetAll later picks
                // the parser from the file's bytes.
                string ext = Path.GetExtension(file.FileName).ToLower();
                if (ext != ".csv" && ext != ".xlsx") { response.message = "Sadece .csv veya .xlsx yuklenebilir."; return response; }

                string dir = _configuration["BaseConfig:RedirectFilePath"];
                if (string.IsNullOrEmpty(dir)) { response.message = "RedirectFilePath appsettings'te tanimli degil."; return response; }
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                // Cakismayi onlemek icin eski diger formattaki dosyayi sil
                string otherExt = ext == ".csv" ? ".xlsx" : ".csv";
                // ResolveFile prefers redirects.xlsx, so an older xlsx left in place would hide a
                // newly uploaded csv; deleting the other format prevents that.
                string otherPath = Path.Combine(dir, "redirects" + otherExt);
                if (System.IO.File.Exists(otherPath)) System.IO.File.Delete(otherPath);

                string filePath = Path.Combine(dir, "redirects" + ext);
                // FileMode.Create truncates an existing file of the same format, so the upload
                // fully replaces it.
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                // Runs after the write finishes, so the next GetAll parses the new file instead of
                // returning a list cached for up to 24 hours.
                _cache.Remove(CacheKey);

                response.success = true;
                response.data = new { fileName = file.FileName, fileSize = file.Length };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Redirect/Upload");
                response.message = "Bir hata olustu.";
            }
            return response;
        }

        /// <summary>
        /// Same save path as Upload, but it allows anonymous callers and is gated by the token
        /// query parameter matching BaseConfig:CacheToken instead. PushProd on another server calls
        /// this endpoint.
        /// </summary>
        [AllowAnonymous]
        [HttpPost("push")]
        [DisableRequestSizeLimit]
        public async Task<GenericResponse<object>> Push([FromForm] IFormFile file, [FromQuery] string token)
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                string cacheToken = _configuration["BaseConfig:CacheToken"];
                // An empty token is refused even when the configured token is missing or empty, so
                // an unset setting does not let every caller in.
                if (string.IsNullOrEmpty(token) || token != cacheToken)
                {
                    // Only this rejection sets a non-200 status; the other failures answer 200
                    // with success false.
                    HttpContext.Response.StatusCode = 401;
                    response.message = "Yetkisiz.";
                    return response;
                }

                if (file == null || file.Length == 0) { response.message = "Dosya bos."; return response; }
                string ext = Path.GetExtension(file.FileName).ToLower();
                if (ext != ".csv" && ext != ".xlsx") { response.message = "Sadece .csv veya .xlsx yuklenebilir."; return response; }

                string dir = _configuration["BaseConfig:RedirectFilePath"];
                if (string.IsNullOrEmpty(dir)) { response.message = "RedirectFilePath appsettings'te tanimli degil."; return response; }
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);

                string otherExt = ext == ".csv" ? ".xlsx" : ".csv";
                string otherPath = Path.Combine(dir, "redirects" + otherExt);
                if (System.IO.File.Exists(otherPath)) System.IO.File.Delete(otherPath);

                string filePath = Path.Combine(dir, "redirects" + ext);
                using (var stream = new FileStream(filePath, FileMode.Create))
                {
                    await file.CopyToAsync(stream);
                }

                _cache.Remove(CacheKey);

                response.success = true;
                response.data = new { fileName = file.FileName, fileSize = file.Length };
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Redirect/Push");
                response.message = "Bir hata olustu.";
            }
            return response;
        }

        /// <summary>
        /// Anonymous read of the parsed list, served from the cache when present.
        /// </summary>
        [AllowAnonymous]
        [HttpGet("getall")]
        public GenericResponse<List<RedirectDto>> GetAll()
        {
            GenericResponse<List<RedirectDto>> response = new GenericResponse<List<RedirectDto>>();
            try
            {
                if (_cache.TryGet<List<RedirectDto>>(CacheKey, out var cached))
                {
                    response.success = true;
                    response.data = cached;
                    return response;
                }

                string filePath = ResolveFile(_configuration["BaseConfig:RedirectFilePath"]);
                // A missing file or an unset directory is reported as an empty list with success
                // true. This result is not cached, so a later upload is seen at once.
                if (filePath == null)
                {
                    response.success = true;
                    response.data = new List<RedirectDto>();
                    return response;
                }

                // The parser is chosen by content, not by name: a redirects.xlsx that does not
                // start with the ZIP signature is parsed as CSV.
                var items = IsXlsxContent(filePath) ? ParseXlsx(filePath) : ParseCsv(filePath);

                // Absolute 24-hour expiry. Files written into the directory other than through
                // Upload or Push show up only after this expiry.
                _cache.Set(CacheKey, items, new MemoryCacheEntryOptions
                {
                    AbsoluteExpirationRelativeToNow = TimeSpan.FromHours(24)
                });

                response.success = true;
                response.data = items;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Redirect/GetAll");
                response.message = "Bir hata olustu.";
            }
            return response;
        }

        /// <summary>
        /// Returns whichever file ResolveFile finds, checking xlsx first, with a content type taken
        /// from its extension, or 404 if there is none.
        /// </summary>
        [Authorize]
        [HttpGet("download")]
        public IActionResult Download()
        {
            string filePath = ResolveFile(_configuration["BaseConfig:RedirectFilePath"]);
            if (filePath == null) return NotFound();
            string contentType = Path.GetExtension(filePath).ToLower() == ".xlsx"
                ? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"
                : "text/csv";
            return PhysicalFile(filePath, contentType, Path.GetFileName(filePath));
        }

        /// <summary>
        /// Sends the local file to the next server's push endpoint using this server's own
        /// CacheToken, so both servers need the same token value to succeed.
        /// </summary>
        [Authorize]
        [HttpPost("pushprod")]
        public async Task<GenericResponse<object>> PushProd()
        {
            GenericResponse<object> response = new GenericResponse<object>();
            try
            {
                string dir = _configuration["BaseConfig:RedirectFilePath"];
                string filePath = ResolveFile(dir);
                if (filePath == null)
                {
                    response.message = "Gonderilebilecek redirect dosyasi bulunamadi. Once yukleyin.";
                    return response;
                }

                string nextUrl = _configuration["BaseConfig:NextServer"];
                if (string.IsNullOrEmpty(nextUrl))
                {
                    response.message = "NextServer appsettings'te tanimli degil.";
                    return response;
                }

                string cacheToken = _configuration["BaseConfig:CacheToken"];
                string ext = Path.GetExtension(filePath).ToLower();

                using (var client = _httpClientFactory.CreateClient())
                {
                    await using (var fileStream = System.IO.File.OpenRead(filePath))
                    using (var content = new MultipartFormDataContent())
                    {
                        // The part is named "file" to bind to Push's IFormFile parameter. The name
                        // keeps the extension so Push accepts it and stores it in the same format.
                        content.Add(new StreamContent(fileStream), "file", "redirects" + ext);
                        string url = nextUrl.TrimEnd('/') + "/Redirect/push?token=" + cacheToken;
                        var result = await client.PostAsync(url, content);
                        if (result.IsSuccessStatusCode)
                        {
                            response.success = true;
                        }
                        else
                        {
                            // Only the numeric status is reported; the response body is not read.
                            response.message = $"Prod CMS hatasi: {(int)result.StatusCode}";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Redirect/PushProd");
                response.message = "Bir hata olustu.";
            }
            return response;
        }

        // ---- Yardimcilar ----

        private static string ResolveFile(string dir)
        {
            // Returns the xlsx path if it exists, otherwise the csv path, otherwise null, which
            // callers treat as "no file".
            if (string.IsNullOrEmpty(dir)) return null;
            string xlsx = Path.Combine(dir, "redirects.xlsx");
            if (System.IO.File.Exists(xlsx)) return xlsx;
            string csv = Path.Combine(dir, "redirects.csv");
            if (System.IO.File.Exists(csv)) return csv;
            return null;
        }

        private static bool IsXlsxContent(string path)
        {
            var header = new byte[4];
            using var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            // Compares the first four bytes with the ZIP local file header signature that xlsx
            // packages start with. A file shorter than four bytes counts as not xlsx.
            return fs.Read(header, 0, 4) == 4 && header[0] == 0x50 && header[1] == 0x4B && header[2] == 0x03 && header[3] == 0x04;
        }

        // Source `/`, `http://` veya `https://` ile baslamiyorsa, header satiri olarak atlanmali.
        private static bool IsHeaderRow(string firstCell)
        {
            return !firstCell.StartsWith("/") && !firstCell.StartsWith("http://") && !firstCell.StartsWith("https://");
        }

        private static List<RedirectDto> ParseCsv(string path)
        {
            var items = new List<RedirectDto>();
            var lines = System.IO.File.ReadAllLines(path);
            if (lines.Length == 0) return items;
            // For a first line "Source,Destination", startAt is 1 and that line is skipped; for
            // "/a,/b", startAt is 0 and it is kept as data.
            int startAt = IsHeaderRow(lines[0].Split(',')[0].Trim()) ? 1 : 0;
            foreach (var line in lines.Skip(startAt))
            {
                if (string.IsNullOrWhiteSpace(line)) continue;
                // A plain comma split with no quoting: extra columns are ignored, and
                // "/a,/b?x=1,2" gives Destination "/b?x=1". Lines with fewer than two parts or an
                // empty source are skipped.
                var parts = line.Split(',');
                if (parts.Length < 2 || string.IsNullOrWhiteSpace(parts[0])) continue;
                items.Add(new RedirectDto { Source = parts[0].Trim(), Destination = parts[1].Trim() });
            }
            return items;
        }

        private static List<RedirectDto> ParseXlsx(string path)
        {
            var items = new List<RedirectDto>();
            using var wb = new XLWorkbook(path);
            // Only the first worksheet is read. RowsUsed skips empty rows, so the header test
            // applies to the first non-empty row.
            var ws = wb.Worksheets.First();
            var rows = ws.RowsUsed().ToList();
            if (rows.Count == 0) return items;
            int startRow = IsHeaderRow(rows[0].Cell(1).GetString().Trim()) ? 1 : 0;
            foreach (var row in rows.Skip(startRow))
            {
                var source = row.Cell(1).GetString().Trim();
                // Unlike the CSV path, a row with an empty destination is kept, with Destination
                // set to "".
                var dest = row.Cell(2).GetString().Trim();
                if (string.IsNullOrEmpty(source)) continue;
                items.Add(new RedirectDto { Source = source, Destination = dest });
            }
            return items;
        }
    }
}
