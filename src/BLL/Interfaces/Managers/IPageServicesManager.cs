/*
 * Answers, for a page id, the component links of a blog detail page inside a GenericResponse.
 */
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.DTO.Response.PageServices;

namespace Dashboard.Backend.BLL.Interfaces.Managers
{
    public interface IPageServicesManager
    {
        GenericResponse<BlogDetailComponentLinksResponse> GetBlogDetailComponentLinks(int pageId);
    }
}
