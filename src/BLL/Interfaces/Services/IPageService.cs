using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Interfaces.Services
{
    public interface IPageService
    {
        /// <summary>The pages that match, each passed through the selector in memory.</summary>
        IEnumerable<T> GetPageListWithPredicateWithSelect<T>(Expression<Func<Page, bool>> predicate, Func<Page, T> selector);
        ServiceResult<List<Page>> GetPageListWithPredicate(Expression<Func<Page, bool>> predicate);
        ServiceResult<List<T>> GetListWithType<T>(Expression<Func<Page, bool>> predicate, Func<Page, T> selector);
        /// <summary>Every page; each true flag narrows the list (open pages, published pages, root pages).</summary>
        ServiceResult<List<Page>> GetList(bool onlyOpen, bool onlyPublished = false, bool onlyRoots = false);
        /// <summary>The pages the caller's "Pages" claims allow (all of them without such claims).</summary>
        List<Page> GetAllowedPages(List<Page> pages, HttpContext httpContext);
        /// <summary>The slugs from the root down to the page: "a/b/c".</summary>
        string GetFullSlug(Page page);
        string GetFullUrlForPage(Page page);
        /// <summary>The page with its full slug in Preview and its child pages in PageSubList.</summary>
        ServiceResult<Page> GetById(int id);
        /// <summary>The page; the flags add its full slug, its child pages, or keep it only while it is open.</summary>
        ServiceResult<Page> GetById(int id, bool withPreview, bool withSubPages, bool onlyOpen);
        /// <summary>The direct child pages of the page.</summary>
        ServiceResult<List<Page>> GetSubPageList(int parentId);
        Page GetPageById(int id);
        /// <summary>The page whose full slug is the path ("a/b/c", or a URL's path), or null.</summary>
        Page GetPageWithUrl(string url);
        /// <summary>The page when it or one of its ancestors is among the allowed ids, else null.</summary>
        Page UserLevelAllowedPageDetail(int pageId, List<string> allowedPageIds);
        void Add(Page page);
        ServiceResult<Page> Update(Page page);
        void UpdateRange(List<Page> pages);
        void Delete(Page page);
    }
}
