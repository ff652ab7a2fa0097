/*
 * Serves form data by downloading a form list from a remote API whose base URL is read from
 * appsettings.json, and checks whether a path resolves under a folder. Data turns the query's
 * SearchValue into a search object and builds the request URL from it and the TypeId. It
 * deserializes the JSON reply and wraps it in a GenericResponse. Any exception is logged and
 * answered with a generic message.
 */
using Dashboard.Backend.BLL.DTO.Dashboard.ViewModel;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.Form;
using Dashboard.Backend.BLL.DTO.Response.Site;
using Dashboard.Backend.BLL.Helpers;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Entity;
using Dashboard.Backend.DAL.Enums;
using static Dashboard.Backend.DAL.Enums.Enums;
using Ionic.Zip;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Mime;
using System.Text;
using System.Text.Json;

namespace Dashboard.Backend.Controllers
{
    public partial class FormController : ControllerBase
    {
        /// <summary>
        /// Callers must satisfy the "Permissions:300" policy.
        /// </summary>
        [Authorize(Policy = "Permissions:300")]
        [HttpGet("data")]
        public GenericResponse<FormResponseDto<FormData>> Data([FromQuery] SearchOptions so)
        {
            // success stays at its default unless the download block completes, so the catch block
            // only sets the message.
            GenericResponse<FormResponseDto<FormData>> response = new GenericResponse<FormResponseDto<FormData>>();
            try
            {
                var builder = new ConfigurationBuilder().AddJsonFile("appsettings.json");
                IConfiguration ic = builder.Build();
                var url = ic.GetSection("AppSettings")["AppSettings"];
                SearchObjectDto objSearch = new SearchObjectDto();
                // A SearchValue of two characters or fewer, such as "{}", counts as no search and
                // keeps the empty SearchObjectDto.
                if (so.SearchValue != null && so.SearchValue.Length>2)
                {
                    objSearch = System.Text.Json.JsonSerializer.Deserialize<SearchObjectDto>(so.SearchValue);
                }
                var fro = new FormResponseDto<FormData>();
            
                using (var wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    string data = wc.DownloadString($"{url}" + "/api/form/list?typeid=" + so.TypeId.ToString() + "&search="+objSearch);
                    // An empty body keeps the blank FormResponseDto created above instead of
                    // deserializing nothing.
                    if (!string.IsNullOrEmpty(data))
                    {
                        fro =System.Text.Json.JsonSerializer.Deserialize<FormResponseDto<FormData>>(data);
                    }


                    // The request URL is appended to whatever message the remote API returned.
                    fro.Message += $"{url}" + "/api/form/list?typeid=" + so.TypeId.ToString() + "&search="+objSearch;
                    response.success = true;
                    response.data = fro;
                }



            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in Form/Data");
                // Callers get this fixed text, while the exception details go to the log.
                response.message = "Bir hata oluştu";
            }
            return response;
        }
        
        private static bool IsInsideFolder(string path, string? folder)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // A null or empty folder means the current working directory.
            var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!Path.EndsInDirectorySeparator(root))
            {
                // The trailing separator stops "/data/app" from matching "/data/app2/x".
                root += Path.DirectorySeparatorChar;
            }

            // Paths compare case-insensitively on Windows and exactly elsewhere.
            return Path.GetFullPath(path).StartsWith(root,
                OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }
}
