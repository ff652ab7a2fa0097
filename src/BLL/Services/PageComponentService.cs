/*
 * Reads page components with their component and component type, and gives each one its direct
 * children and its page. Load is the shared path for every read except GetListWithType. It runs
 * one query for the matching rows, one for their children and one for their pages, then joins them
 * in memory.
 */
using System.Linq.Expressions;
using Dashboard.Backend.BLL.DTO.Response;
using Dashboard.Backend.BLL.Interfaces.Services;
using Dashboard.Backend.DAL.Concrete;
using Dashboard.Backend.DAL.Entity;
using Microsoft.EntityFrameworkCore;

namespace Dashboard.Backend.BLL.Services
{
    public class PageComponentService : EfEntityRepository<PageComponent>, IPageComponentService
    {
        private List<PageComponent> Load(Expression<Func<PageComponent, bool>>? predicate)
        {
            var query = Query.Include(p => p.PComponent).ThenInclude(c => c.ComponentType);
            var pcoms = (predicate == null ? query : query.Where(predicate)).ToList();
            // Cast to int? so Contains can be compared with the nullable PCOM_ParentID.
            var ids = pcoms.Select(p => (int?)p.PCOM_ID).ToList();
            // Only one level of children is loaded, and without the component includes.
            var children = Query.Where(p => ids.Contains(p.PCOM_ParentID)).ToList().ToLookup(p => p.PCOM_ParentID);
            var pageIds = pcoms.Select(p => p.PCOM_PageID).Distinct().ToList();
            // Pages are read untracked and keyed by id; a component whose page is missing gets
            // Page null through GetValueOrDefault.
            var pages = Context.Pages.AsNoTracking().Where(page => pageIds.Contains(page.PAG_ID)).ToDictionary(page => page.PAG_ID);
            // A component with no children gets an empty list from the lookup rather than null.
            pcoms.ForEach(p => (p.subPcoms, p.Page) = (children[p.PCOM_ID].ToList(), pages.GetValueOrDefault(p.PCOM_PageID)));
            return pcoms;
        }

        private static ServiceResult<PageComponent> One(PageComponent pcom)
        {
            return pcom == null
                ? new ServiceResult<PageComponent> { Message = "Bileşen bulunamadı" }
                : new ServiceResult<PageComponent> { Success = true, Data = pcom };
        }

        public ServiceResult<PageComponent> Add(PageComponent pageComponent)
        {
            Insert(pageComponent);
            return One(pageComponent);
        }

        public ServiceResult<List<PageComponent>> GetList(Expression<Func<PageComponent, bool>>? predicate = null)
        {
            return new ServiceResult<List<PageComponent>> { Success = true, Data = Load(predicate) };
        }

        public ServiceResult<List<T>> GetListWithType<T>(Expression<Func<PageComponent, bool>> predicate, Expression<Func<PageComponent, T>> selector)
        {
            // Projects inside the query without Load, so no children or pages are attached.
            return new ServiceResult<List<T>> { Success = true, Data = Query.Where(predicate).Select(selector).ToList() };
        }

        public ServiceResult<PageComponent> GetById(int id) => One(Load(p => p.PCOM_ID == id).FirstOrDefault());

        public ServiceResult<List<PageComponent>> GetPageParentPcoms(int pageId)
        {
            // Top-level components of the page, sorted by PCOM_Order after loading.
            return new ServiceResult<List<PageComponent>> { Success = true, Data = Load(p => p.PCOM_PageID == pageId && p.PCOM_ParentID == null).OrderBy(p => p.PCOM_Order).ToList() };
        }

        public ServiceResult<PageComponent> GetByPredicate(Expression<Func<PageComponent, bool>> predicate) => One(Load(predicate).FirstOrDefault());

        /// <summary>
        /// Several components can share a component id; only the first one loaded is returned.
        /// </summary>
        public ServiceResult<PageComponent> GetByPcomComponentId(int componentId) => One(Load(p => p.PCOM_ComponentID == componentId).FirstOrDefault());

        public ServiceResult<PageComponent> Update(PageComponent pageComponent)
        {
            Modify(pageComponent);
            return One(pageComponent);
        }

        public void UpdateRange(List<PageComponent> pageComponents) => ModifyRange(pageComponents);

        public void Delete(PageComponent pageComponent) => Remove(pageComponent);
    }
}
