/*
 * Serves one HTTP GET endpoint that returns a page's blog-detail component links by passing the
 * request to the injected page services manager. Any exception from the manager is logged and
 * turned into a failed GenericResponse, so it does not reach the client as an error.
 */
using System;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.PageServices;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Dashboard.Backend.Controllers
{
    [Route("[controller]/")]
    [ApiController]
    public class PageServicesController : ControllerBase
    {
        private readonly IPageServicesManager _pageServicesManager;
        private readonly ILogger<PageServicesController> _logger;

        public PageServicesController(IPageServicesManager pageServicesManager, ILogger<PageServicesController> logger)
        {
            _pageServicesManager = pageServicesManager;
            _logger = logger;
        }

        /// <summary>
        /// The full path is PageServices/blog-detail-component-links, and pageId binds from the
        /// query string because it has no route segment.
        /// </summary>
        [HttpGet("blog-detail-component-links")]
        public GenericResponse<BlogDetailComponentLinksResponse> GetBlogDetailComponentLinks(int pageId)
        {
            try
            {
                return _pageServicesManager.GetBlogDetailComponentLinks(pageId);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error in PageServices/GetBlogDetailComponentLinks");
                // The exception details go only to the log. The client gets success false, a fixed
                // generic message, and no data.
                return new GenericResponse<BlogDetailComponentLinksResponse> { success = false, message = "Bir hata oluştu" };
            }
        }
    }
}
