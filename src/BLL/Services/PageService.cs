/*
 * Reads and writes pages and works with the page tree formed by PAG_ParentID. A full slug is built
 * by walking up the parents in a dictionary of all pages. Both URL lookup and claim-based access
 * rely on a walk of that kind. Each walk stops at a page it has already seen, so a parent cycle
 * cannot loop forever.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;

namespace Dashboard.Backend.BLL.Services
{
    public class PageService : EfEntityRepository<Page>, IPageService
    {
        /// <summary>
        /// selector is a Func, so it runs in memory over the list that Where returns.
        /// </summary>
        public IEnumerable<T> GetPageListWithPredicateWithSelect<T>(Expression<Func<Page, bool>> predicate, Func<Page, T> selector)
        {
            return Where(predicate).Select(selector).ToList();
        }

        public ServiceResult<List<Page>> GetPageListWithPredicate(Expression<Func<Page, bool>> predicate)
        {
            return new ServiceResult<List<Page>> { Success = true, Data = Where(predicate) };
        }

        public ServiceResult<List<T>> GetListWithType<T>(Expression<Func<Page, bool>> predicate, Func<Page, T> selector)
        {
            return new ServiceResult<List<T>> { Success = true, Data = Where(predicate).Select(selector).ToList() };
        }

        public ServiceResult<List<Page>> GetList(bool onlyOpen, bool onlyPublished = false, bool onlyRoots = false)
        {
            // A flag left false applies no filter; e.g. onlyOpen true with the others false keeps
            // pages with PAG_Status 1 at any depth.
            var pages = Query.Where(p => (!onlyOpen || p.PAG_Status == 1) && (!onlyPublished || p.PAG_PublishStatus == 1) && (!onlyRoots || p.PAG_ParentID == null));
            return new ServiceResult<List<Page>> { Success = true, Data = pages.ToList() };
        }

        public List<Page> GetAllowedPages(List<Page> pages, HttpContext httpContext)
        {
            // A user with no Pages claims sees every page; otherwise a page stays if it or any
            // ancestor is named in the claims.
            var allowed = httpContext.User.Claims.Where(c => c.Type == "Pages").Select(c => c.Value).ToList();
            return allowed.Count == 0 ? pages : pages.Where(p => UserLevelAllowedPageDetail(p.PAG_ID, allowed) != null).ToList();
        }

        public string GetFullSlug(Page page)
        {
            // One query loads id, parent and slug for all pages, so the walk needs no more
            // queries.
            var parents = Query.Select(p => new { p.PAG_ID, p.PAG_ParentID, p.PAG_Slug }).ToDictionary(p => p.PAG_ID);
            var slugs = new List<string> { page.PAG_Slug };
            var parentId = page.PAG_ParentID;
            var visited = new HashSet<int> { page.PAG_ID };
            // Stops at a root, at a parent id no page has, or at a page already visited; e.g. for
            // page c under b under a, this gives "a/b/c".
            while (parentId.HasValue && parents.TryGetValue(parentId.Value, out var parent) && visited.Add(parent.PAG_ID))
            {
                // Inserted at the front, so the root's slug comes first.
                slugs.Insert(0, parent.PAG_Slug);
                parentId = parent.PAG_ParentID;
            }
            return string.Join("/", slugs);
        }

        public string GetFullUrlForPage(Page page) => GetFullSlug(page);

        public ServiceResult<Page> GetById(int id) => GetById(id, true, true, false);

        public ServiceResult<Page> GetById(int id, bool withPreview, bool withSubPages, bool onlyOpen)
        {
            var page = GetPageById(id);
            // A missing page, and a closed page when onlyOpen is set, both give the same not-found
            // result.
            if (page == null || (onlyOpen && page.PAG_Status != 1))
            {
                return new ServiceResult<Page> { Message = "Sayfa bulunamadı" };
            }

            if (withPreview) page.Preview = GetFullSlug(page);
            if (withSubPages) page.PageSubList = GetSubPageList(id).Data;
            return new ServiceResult<Page> { Success = true, Data = page };
        }

        public ServiceResult<List<Page>> GetSubPageList(int parentId)
        {
            return new ServiceResult<List<Page>> { Success = true, Data = Query.Where(p => p.PAG_ParentID == parentId).OrderBy(p => p.PAG_Order).ToList() };
        }

        public Page GetPageById(int id) => Query.FirstOrDefault(p => p.PAG_ID == id);

        public Page GetPageWithUrl(string url)
        {
            // An absolute URL is cut to its path, and any other input is taken as is. Query text
            // is dropped and outer slashes trimmed, e.g. "/a/b/?x=1" becomes "a/b". A null url
            // gives an empty path.
            var path = (Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.AbsolutePath : url ?? "").Split('?')[0].Trim('/');
            var slug = path.Split('/').Last();
            // Pages are first narrowed in SQL by the last segment and status other than -1, then
            // compared on full slug in memory, so "a/b" matches only a page b whose parent is a.
            return Query.Where(p => p.PAG_Slug == slug && p.PAG_Status != -1).AsEnumerable().FirstOrDefault(p => GetFullSlug(p) == path);
        }

        public Page UserLevelAllowedPageDetail(int pageId, List<string> allowedPageIds)
        {
            // Parent ids of all pages, loaded once for the walk below.
            var parents = Query.Select(p => new { p.PAG_ID, p.PAG_ParentID }).ToDictionary(p => p.PAG_ID, p => p.PAG_ParentID);
            int? current = pageId;
            var visited = new HashSet<int>();
            // Walks from the page up to the root; it ends at a root, at an id no page has, or at
            // an id seen before.
            while (current.HasValue && visited.Add(current.Value) && parents.ContainsKey(current.Value))
            {
                // Claim values are compared as text, so the claim "12" matches page 12.
                if (allowedPageIds.Contains(current.Value.ToString()))
                {
                    // Returns the requested page even when the match was on one of its ancestors.
                    return GetPageById(pageId);
                }
                current = parents[current.Value];
            }
            return null;
        }

        public void Add(Page page) => Insert(page);

        public ServiceResult<Page> Update(Page page)
        {
            Modify(page);
            return new ServiceResult<Page> { Success = true, Data = page };
        }

        public void UpdateRange(List<Page> pages) => ModifyRange(pages);

        public void Delete(Page page) => Remove(page);
    }
}
