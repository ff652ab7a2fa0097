/*
 * Finds the blog-detail pages directly beneath a given page and returns their page ids, page
 * component ids, titles and site addresses.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.PageServices;
using Dashboard.Backend.BLL.Interfaces.Managers;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Data.Services;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Managers
{
    public class PageServicesManager : IPageServicesManager
    {
        /// <summary>COM_Slug of the component that makes a page a blog detail page.</summary>
        public const string BlogDetailComponentSlug = "blog-detail";

        private readonly DashboardContext _context;
        private readonly IPageService _pageService;

        public PageServicesManager(DashboardContext context, IPageService pageService)
        {
            _context = context;
            _pageService = pageService;
        }

        /// <summary>The open sub-pages of the page that hold a blog-detail component, with their addresses.</summary>
        public GenericResponse<BlogDetailComponentLinksResponse> GetBlogDetailComponentLinks(int pageId)
        {
            // Only direct children with status 1 count, ordered by PAG_Order with PAG_ID breaking
            // ties. A page that holds the blog-detail component more than once appears once per
            // such component. Rows are loaded with ToList first, and each address is then built in
            // memory and prefixed with "/".
            var links = (from page in _context.Pages.AsNoTracking()
                         join pcom in _context.PageComponents on page.PAG_ID equals pcom.PCOM_PageID
                         join component in _context.Components on pcom.PCOM_ComponentID equals component.COM_ID
                         where page.PAG_ParentID == pageId && page.PAG_Status == 1 && component.COM_Slug == BlogDetailComponentSlug
                         orderby page.PAG_Order, page.PAG_ID
                         select new { page, pcom.PCOM_ID }).ToList()
                .Select(l => new BlogDetailComponentLink { PageId = l.page.PAG_ID, PcomId = l.PCOM_ID, Title = l.page.PAG_Title, Url = "/" + _pageService.GetFullUrlForPage(l.page) })
                .ToList();

            // When nothing matches, the call still succeeds, with an empty list and totalCount 0.
            return new GenericResponse<BlogDetailComponentLinksResponse>
            {
                success = true,
                data = new BlogDetailComponentLinksResponse { PageId = pageId, Links = links },
                totalCount = links.Count
            };
        }
    }
}
